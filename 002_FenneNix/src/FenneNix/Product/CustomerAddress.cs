/*
 * Customer address model: it extends SavedAddress with the owning customer, a website and three
 * lookup references. Its attributes map the properties onto tblAddresses columns and joins for the
 * attribute-driven data service. When an address is saved as primary, the sales tax references are
 * also copied onto the customer row.
 */
using FenneNix.Resources;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc.Html;
using System;

namespace FenneNix
{
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "Name", ChildOfProperty = "CustomerRef")]
    public class CustomerAddress : SavedAddress
    {
        /// <summary>
        /// CustomerRef is created up front because the address services read CustomerRef.Id before
        /// saving.
        /// </summary>
        public CustomerAddress() : base()
        {
            CustomerRef = new EntityRef();
        }

        /// <summary>
        /// Overridden only to attach attributes. AddSeqNo is numbered within each customer, so the
        /// Id is unique only together with CustomerRef.
        /// </summary>
        [NCColumn(Name = "AddSeqNo")]
        [NCExcludeFromParentRendering]
        [NCReadOnly]
        [NCExcludeFromImport(Exceptions = new RecordTypeEnum[] { RecordTypeEnum.VendorAddress, RecordTypeEnum.CustomerAddress })]
        public override int Id // overriden to take on custom attributes
        {
            get { return base.Id; }
            set { base.Id = value; }
        }

        /// <summary>
        /// Links AddSourceID to Customer.NCCustomerID and shows the customer's FullName. It is
        /// required because numbering, filtering and uniqueness checks all use its Id.
        /// </summary>
        [NCExcludeFromParentRendering]
        [Display(ResourceType = typeof(PropertyNames))]
        [NCExcludeFromImport(Exceptions = new RecordTypeEnum[] { RecordTypeEnum.VendorAddress, RecordTypeEnum.CustomerAddress })]
        [NCReportField(Include = false)]
        [NCJoinField(TableName = "Customer", ForeignKey = "AddSourceID", PrimaryKey = "NCCustomerID", PrimaryName = "FullName", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Customer)]
        [Required(ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Required")]
        public EntityRef CustomerRef { get; set; }

        [NCColumn(Name = "AddWebsite")]
        [NCDisplayOrder(Order = 14)]
        [Display(ResourceType = typeof(PropertyNames))]
        [UIHint("Url")]
        [Url(ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Url")]
        public string Website { get; set; }

        /// <summary>
        /// Left joins here and on the two tax references mean these lookups are optional. A null or
        /// zero tax reference is written to the customer as NULL when the address is primary.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCExcludeFromParentRendering]
        [NCExcludeFromImport(Exceptions = new RecordTypeEnum[] { RecordTypeEnum.VendorAddress, RecordTypeEnum.CustomerAddress })]
        [NCJoinField(TableName = "tblLocations", ForeignKey = "AddLocID", PrimaryKey = "LocID", PrimaryName = "LocLocation", Type = JoinTypeEnum.Left)]
        public EntityRef LocationRef { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCExcludeFromParentRendering]
        [NCExcludeFromImport(Exceptions = new RecordTypeEnum[] { RecordTypeEnum.VendorAddress, RecordTypeEnum.CustomerAddress })]
        [NCJoinField(TableName = "ItemSalesTax", ForeignKey = "AddItemSalesTaxRef", PrimaryKey = "NCItemSalesTaxID", PrimaryName = "Name", Type = JoinTypeEnum.Left)]
        public EntityRef ItemSalesTaxRef { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCExcludeFromParentRendering]
        [NCExcludeFromImport(Exceptions = new RecordTypeEnum[] { RecordTypeEnum.VendorAddress, RecordTypeEnum.CustomerAddress })]
        [NCJoinField(TableName = "SalesTaxCode", ForeignKey = "AddSalesTaxCodeRef", PrimaryKey = "NCSalesTaxCodeID", PrimaryName = "Name", Type = JoinTypeEnum.Left)]
        public EntityRef SalesTaxCodeRef { get; set; }
    }
}
