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
        Discount = 50
    }
}
