/*
 * Item kinds with fixed, non-contiguous values, from Part at 10 to TradedAsset at 165.
 */
namespace FenneNix
{
    public enum ItemTypeEnum
    {
        Part = 10,
        Service= 20,
        Job = 25,
        NonInventoryPart = 30,
        OtherCharge = 40,
        Assembly = 45,
        Kit = 70,
        Bullion = 100,
        Cash = 105,
        CashPayment = 110,
        Coin = 115,
        CreditCard = 120,
        GoodsItem = 125,
        GoodsItemMatrix = 130,
        Group = 135,
        Item = 140,
        MasterItemOptions = 145,
        Serialized = 150,
        StoredMoney = 155,
        Style = 160,
        TradedAsset = 165,
        /// <summary>
        /// Declared last but valued 50, between Assembly (45) and Kit (70), so declaration order
        /// does not follow value order.
        /// </summary>
        Discount = 50
    }
}
