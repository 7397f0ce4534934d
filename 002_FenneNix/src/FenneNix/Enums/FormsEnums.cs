/*
 * Defines the sections of a form and the finer subsections within them, both with explicit values
 * so stored numbers stay fixed.
 */
namespace FenneNix
{
    /// <summary>
    /// Four sections numbered 1 to 4; a default 0 names no member.
    /// </summary>
    public enum FormSectionEnum
    {
        Header = 1,
        Items = 2,
        Footer = 3,
        Primary = 4
    }

    /// <summary>
    /// Subsections run from 1 to 46 in order. ShipTo (43) and Shipto (44) are distinct members
    /// whose names differ only in case.
    /// </summary>
    public enum FormSubSectionEnum
    {
        Company = 1,
        DocBasic = 2,
        Address1 = 3,
        Address2 = 4,
        Contact = 5,
        DocDetail = 6,
        Summary = 7,
        DocFinal = 8,
        CustomMessage = 9,
        ItemSubSection = 10,
        BillFooter = 11,
        BottomLeft = 12,
        BottomRight = 13,
        CenterLeft = 14,
        CenterRight = 15,
        CustomFields = 16,
        Empty = 17,
        Footer = 18,
        FooterLeft = 19,
        FooterRight = 20,
        InstructionsHeader = 21,
        Invoice = 22,
        MasterLeft = 23,
        MasterRight = 24,
        OnTheBill = 25,
        Orderer = 26,
        Payment = 27,
        PropertyFooter = 28,
        PropertyHeader = 29,
        SalesDetails = 30,
        ShipDoc = 31,
        ShipFooter = 32,
        ShipWhere = 33,
        Shipment = 34,
        TabLabel = 35,
        Tax = 36,
        Transaction = 37,
        Transfer = 38,
        UserDefinedHeader = 39,
        BillAddress = 40,
        BillTo = 41,
        ShipAddress = 42,
        ShipTo = 43,
        Shipto = 44,
        ItemList = 45,
        ItemGrid = 46,
        /// <summary>
        /// LineItems is an alias of ItemList, so both names share the value 45. Converting 45 back
        /// to text may give either name, and a switch cannot have separate cases for them.
        /// </summary>
        LineItems = ItemList // the printed form's line list (TemplateProcessorModel) is the designer's item list
    }
}
