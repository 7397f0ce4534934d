namespace FenneNix
{
    /// <summary>
    /// 0 and 1 each carry several names, and no member is 3.
    /// </summary>
    public enum PaymentFocusEnum
    {
        OrderLinks = 0,
        SalesDocs,
        CreditMemo = OrderLinks,   // a return's credit applied to orders (CustomerReturnAppliedEditContainerModel: its OrderLinks)
        Customer = 2,
        SalesReturn = SalesDocs,   // a return's credit applied to sales docs (its SalesDocLinks)
        Transaction = 4,
        Payments = OrderLinks      // the links kept as OrderLinks (Payment.AppliedAmount, ReturnCreditWrapper.Save)
    }
}
