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
        VendorVolumeDiscountByCost = 160
    }
}
