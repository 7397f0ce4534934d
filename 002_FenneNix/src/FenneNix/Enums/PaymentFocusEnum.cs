namespace FenneNix
{
    public enum PaymentFocusEnum
    {
        OrderLinks = 0,
        SalesDocs,
        CreditMemo = 1,
        Customer = 2,
        SalesReturn = 3,
        Transaction = 4,
        Payments = 5
    }
}
