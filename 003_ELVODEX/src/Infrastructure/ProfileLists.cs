using System.Linq;
using FenneNix;

namespace ELVODEX
{
    /// <summary>The profile lists: EditNavTypeEnum's, in its order, with the activity types, document statuses and production
    /// centers (MenuConst.ShowProfileListMenu's PRODUCTION_CENTER), as the record types their lists (lists/fl, lists/ProfileList)
    /// and the generic editor (profile/e, saved through profile/s) take.</summary>
    public static class ProfileLists
    {
        public static readonly RecordTypeEnum[] Types = { RecordTypeEnum.Term, RecordTypeEnum.Manufacturer, RecordTypeEnum.UOMSet,
            RecordTypeEnum.UserGroup, RecordTypeEnum.Currency, RecordTypeEnum.UOM, RecordTypeEnum.Account, RecordTypeEnum.Step,
            RecordTypeEnum.EmployeeOrOtherName, RecordTypeEnum.Discount, RecordTypeEnum.FOB, RecordTypeEnum.PaymentMethod,
            RecordTypeEnum.SalesTaxCode, RecordTypeEnum.ShipMethod, RecordTypeEnum.PackageType, RecordTypeEnum.ProblemCode,
            RecordTypeEnum.WarrantyType, RecordTypeEnum.RMAType, RecordTypeEnum.Attributes, RecordTypeEnum.SalesRep,
            RecordTypeEnum.PriceLevel, RecordTypeEnum.VendorType, RecordTypeEnum.Class, RecordTypeEnum.CustomerType,
            RecordTypeEnum.ItemGroup, RecordTypeEnum.LeadStatus, RecordTypeEnum.ItemSalesTax, RecordTypeEnum.Alert,
            RecordTypeEnum.ActivityType, RecordTypeEnum.DocStatus, RecordTypeEnum.ProductionCenter };

        public static bool Has(RecordTypeEnum type)
        {
            return Types.Contains(type);
        }
    }
}
