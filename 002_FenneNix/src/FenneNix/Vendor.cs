/*
 * Describes a vendor record mapped to the Vendor table, with attributes telling the data layer
 * which columns to load, save, join, validate and show. Reference fields such as type, terms,
 * proxy vendor, payables account and currency are stored as foreign keys and resolved by left
 * joins to their tables for display names. The contact name fields of PrimaryContact go through a
 * separate UPDATE that GetSupplemenaryUpdateSQL builds from _table and _idCol, keyed by the
 * current Id, so it only affects a row once Id matches a stored vendor.
 */
namespace FenneNix
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using FenneNix.Resources;
    using System.Text;

    [NCDisplayHint(ValueProperty = "Id", TextProperty = "Name")]
    public class Vendor : AOSimpleSyncedEntity
    {
        /// <summary>
        /// Table and key column used only to build the supplementary UPDATE; the key matches the
        /// NCVendorID column mapped on Id.
        /// </summary>
        private string _table = "Vendor";
        private string _idCol = "NCVendorID";

        /// <summary>
        /// These start non-null, so GetSupplemenaryUpdateSQL can read PrimaryContact fields on a
        /// fresh vendor without a null check.
        /// </summary>
        public Vendor()
        {
            this.BillAddresses = new List<VendorAddress>();
            this.PrimaryBillAddress = new Address();
            this.PrimaryContact = new Person();
        }

        #region Properties
        /// <summary>
        /// Overridden only to attach the column mapping; the value is still stored in the base
        /// class.
        /// </summary>
        [NCColumn(Name = "NCVendorID")]
        [NCReadOnly]
        public override int Id
        {
            get { return base.Id; }
            set { base.Id = value; }
        }

        /// <summary>
        /// Excluded from save, load and layout, so the data layer leaves this list as the
        /// constructor created it unless other code fills it.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        public List<VendorAddress> BillAddresses { get; set; }

        [NCAddressColumns(PrefixPhysical = "", PrefixContact = "", ExcludeContact = true)]
        [Display(ResourceType = typeof(PropertyNames))]
        public Address PrimaryBillAddress { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public Person PrimaryContact { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [StringLength(41, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(ValidationErrors))]
        public string CompanyName { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [StringLength(41, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(ValidationErrors))]
        public string NameOnCheck { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [StringLength(99, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(ValidationErrors))]
        public string AccountNumber { get; set; }

        [NCColumn(Name = "Notes")]
        [UIHint("TextArea")]
        [Display(ResourceType = typeof(PropertyNames))]
        [StringLength(4000, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(ValidationErrors))]
        public string Note { get; set; }

        /// <summary>
        /// A left join keeps vendors whose Type key has no matching VendorType row; FullName
        /// supplies the display text.
        /// </summary>
        [NCJoinField(TableName = "VendorType", PrimaryKey = "NCVendorTypeID", ForeignKey = "Type", PrimaryName = "FullName", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.VendorType)]
        [Display(ResourceType = typeof(PropertyNames))]
        public EntityRef TypeRef { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "Term", PrimaryKey = "NCTermID", ForeignKey = "TermsRef", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Term)]
        public EntityRef TermRef { get; set; }

        /// <summary>
        /// Range accepts any non-negative amount, and a null value passes because the Range
        /// attribute treats null as valid.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [Range(0, Double.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
        public decimal? CreditLimit { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [StringLength(25, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(ValidationErrors))]
        public string TaxID { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public bool TenNineNineEligible { get; set; }

        /// <summary>
        /// A self-join: the proxy is another Vendor row referenced through the ProxyID column.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "Vendor", PrimaryKey = "NCVendorID", ForeignKey = "ProxyID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Vendor)]
        public EntityRef ProxyRef { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "Account", PrimaryKey = "NCAccountID", ForeignKey = "AccountPayable", PrimaryName = "FullName", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Account)]
        public EntityRef APAccountRef { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "Currency", PrimaryKey = "NCCurrencyID", ForeignKey = "Currency", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Currency)]
        public EntityRef CurrencyRef { get; set; }

        public List<CustomFieldData> CustomFields { get; set; }

        [NCExcludeFromRole]
        [NCReadOnly]
        [NCRecordInfoColumns(CreatedDate = "TimeCreated", ModifiedDate = "TimeModified", CreatedBy = "UserCreated", ModifiedBy = "UserLastModified")]
        public override RecordInfoDetail RecordInfo { get => base.RecordInfo; set => base.RecordInfo = value; }

        [NCExcludeFromRole]
        [NCReadOnly]
        public override ExternalRef IntegrationRef { get => base.IntegrationRef; set => base.IntegrationRef = value; }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromImport]
        [NCExcludeFromLayout]
        [Display(ResourceType = typeof(PropertyNames))]
        public bool HasProxy
        {
            get
            {
                // True only for a set reference with a non-zero Id; for example, a ProxyRef whose
                // Id is 0 counts as no proxy.
                return (ProxyRef != null && ProxyRef.Id != 0);
            }
            // Assignments are ignored; the value is always derived from ProxyRef.
            set
            {
                
            }
        }

        #endregion

        

        #region Public Methods
        /// <summary>
        /// Builds the UPDATE text only; the caller must execute it. Each name passes through
        /// DBFunc.FixString, and the leading commas on the later lines keep the SET list well
        /// formed. For a vendor with Id 42, the last line reads WHERE NCVendorID = 42.
        /// </summary>
        public string GetSupplemenaryUpdateSQL()
        {
            StringBuilder s = new StringBuilder();

            s.AppendLine(string.Format("UPDATE {0} SET ", _table));
            s.AppendLine(string.Format("Salutation={0}", DBFunc.FixString(PrimaryContact.Salutation)));
            s.AppendLine(string.Format(",FirstName={0}", DBFunc.FixString(PrimaryContact.FirstName)));
            s.AppendLine(string.Format(",MiddleName={0}", DBFunc.FixString(PrimaryContact.MiddleName)));
            s.AppendLine(string.Format(",LastName={0}", DBFunc.FixString(PrimaryContact.LastName)));
            s.AppendLine(string.Format(" WHERE {0} = {1}", _idCol, Id));

            return s.ToString();
        }
        #endregion
    }
}
