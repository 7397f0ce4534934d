/*
 * Price level kinds. The first sixteen step by ten from CompanyWide at 10 to
 * VendorVolumeDiscountByCost at 160.
 */
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public enum PriceLevelTypeEnum
    {
        CompanyWide = 10,
        CustomerDiscount = 20,
        CustomerMarkup = 30,
        CustomerItemPrice = 40,
        ItemMarkup = 50,
        VolumeDiscount = 60,
        AddOnPrices = 70,
        CustomerItemDiscount = 80,
        CurrencyPrice = 90,
        CustomerItemByPercentage = 100,
        CustomerPricingGroup = 110,
        CustomerStackedPercentages = 120,
        VolumeDiscountByPrice = 130,
        VendorDiscount = 140,
        VendorVolumeDiscount = 150,
        VendorVolumeDiscountByCost = 160,
        /// <summary>
        /// From here values step by one, from 161 to WideMarkup at 174, so no number is left free
        /// between 160 and 161.
        /// </summary>
        Cost = 161,
        Customer = 162,
        Discount = 163,
        FixedPrice = 164,
        Item = 165,
        Job = 166,
        Location = 167,
        PercentRate = 168,
        PriceLevel = 169,
        RawPrice = 170,
        StdCost = 171,
        SubPriceGroup = 172,
        Volume = 173,
        WideMarkup = 174
    }
}
