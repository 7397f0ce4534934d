namespace FenneNix
{
    public enum PaymentFocusEnum
    {
        OrderLinks = 0,
        SalesDocs,
        Payments = 2
    }
}
