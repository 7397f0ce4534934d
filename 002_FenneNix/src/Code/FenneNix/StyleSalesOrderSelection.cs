namespace FenneNix
{
    /// <summary>
    /// An individual item in an multi-item order line
    /// </summary>
    public class StyleSalesOrderSelection : RegularSalesOrderLineItem
    {
        [NCColumn("SOIMatrixID")]
        public int StyleMatrixId { get; set; }

        [NCColumn("StyleSKU")]
        public string Sku { get; set; }

        /// <summary>
        /// IsSingle is stored in the IsPercentage column.
        /// </summary>
        [NCColumn("IsPercentage")]
        public bool IsSingle { get; set; }
    }
}
