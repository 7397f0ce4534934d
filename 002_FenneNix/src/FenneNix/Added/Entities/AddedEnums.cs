namespace FenneNix
{
    /// <summary>Unit a label size is given in (SavedLabelSize, PrintNode paper choice).</summary>
    public enum UnitOfMeasurementEnum
    {
        Inch = 0,
        CM = 1,
        Centimeter = CM
    }

    /// <summary>Order labels are filled on a sheet.</summary>
    public enum ColumnDirectionEnum
    {
        AccrossThenDown = 0,
        DownThenAccross = 1,
        Down = DownThenAccross
    }

    /// <summary>Document status values as stored in the status columns; the same numbers as StatusTypeEnum (tblRMAStatus.StatusTypeId).</summary>
    public enum DocStatusTypeEnum
    {
        WaitingForApproval = (int)StatusTypeEnum.Processing,
        Open = (int)StatusTypeEnum.Presented,
        Shipped = (int)StatusTypeEnum.Shipped,
        Returned = (int)StatusTypeEnum.Returned,
        Closed = (int)StatusTypeEnum.Closed
    }

    /// <summary>Status steps of a record, on the StatusTypeEnum scale.</summary>
    public enum RecordStatusEnum
    {
        Completed = (int)StatusTypeEnum.Closed
    }

    /// <summary>Status steps of a quote, on the StatusTypeEnum scale.</summary>
    public enum QuoteStatusTypeEnum
    {
        Expired = (int)StatusTypeEnum.Closed
    }

    /// <summary>listTypeID values of the SalesRep table (the record type of the name): a rep linked to an employee or other
    /// name (EmployeeOrOtherNameService renames it with its person; a vendor's, Vendor.cs, is 130).</summary>
    public enum ListTypeEnum
    {
        SalesRep = (int)RecordTypeEnum.EmployeeOrOtherName
    }

    /// <summary>App types of order sources as stored in AppTypeId (same numbers as AppTypeEnum).</summary>
    public enum EnumAppTypes
    {
        QBShipping = (int)AppTypeEnum.Shipping
    }
}
