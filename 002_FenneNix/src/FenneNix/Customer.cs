/*
 * Defines the customer record that the persistence and UI layers read through its attributes: each
 * property carries display-name resources, validation limits and, where needed, column-name or
 * join metadata. Both constructors run SetDefaults after the base constructor, so every new
 * instance starts with preference-driven partial shipping, no invoice send method and IsLead
 * cleared.
 */
using System;
using System.ComponentModel.DataAnnotations;
using FenneNix.Resources;

namespace FenneNix
{
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "FullName")]
    public class Customer : CustomerBase
    {
        /// <summary>
        /// The parameterless constructor still applies SetDefaults, so deserialized or bound
        /// instances get the same defaults as session-created ones.
        /// </summary>
        public Customer() { SetDefaults(); }
        public Customer(SessionInfo session) : base(session) 
        {  SetDefaults(); }

        #region Database Bound Properties
        /// <summary>
        /// Range validation skips null, so an empty limit is accepted; only a value such as -5
        /// fails the lower bound of 0.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames), Name = "CreditLimit")]
        [Range(0, double.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
        public decimal? CreditLimit { get; set; }

        /// <summary>
        /// The column attribute names IsCreditHold, so the property name and the stored column
        /// differ.
        /// </summary>
        [NCColumn(Name = "IsCreditHold")]
        [Display(ResourceType = typeof(PropertyNames), Name = "OnCreditHold")]
        public bool OnCreditHold { get; set; }

        /// <summary>
        /// A left join from AccountReceivable to Account.NCAccountID keeps customers with no
        /// receivable account, and FullName supplies the shown text.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames), Name = "ARAccountRef")]
        [NCJoinField(TableName = "Account", ForeignKey = "AccountReceivable", PrimaryKey = "NCAccountID",
             PrimaryName = "FullName", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Account)]
        public EntityRef ARAccountRef { get; set; }

        [StringLength(99, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(ValidationErrors))]
        [Display(ResourceType = typeof(PropertyNames), Name = "AccountNumber")]
        public string AccountNumber { get; set; }

        /// <summary>
        /// This is stored under the column named AllowBackOrder, not under the property name.
        /// </summary>
        [NCColumn(Name = "AllowBackOrder")]
        [Display(ResourceType = typeof(PropertyNames), Name = "AllowShipPartial")]
        public AllowShipPartialEnum AllowShipPartial { get; set; }

        [Display(ResourceType = typeof(PropertyNames), Name = "PaymentMethodRef")]
        [NCJoinField(TableName = "PaymentMethod", ForeignKey = "PaymentMethod", PrimaryKey = "NCPaymentMethodID",
             PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.PaymentMethod)]
        public EntityRef PaymentMethodRef { get; set; }

        [StringLength(200, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(ValidationErrors))]
        [Display(ResourceType = typeof(PropertyNames), Name = "CreditCardNo")]
        public string CreditCardNo { get; set; }

        /// <summary>
        /// Month must fall in 1 through 12, so 0 or 13 is rejected, while null passes validation.
        /// </summary>
        [Range(1, 12, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
        [Display(ResourceType = typeof(PropertyNames), Name = "ExpMonth")]
        public short? ExpMonth { get; set; }

        /// <summary>
        /// The upper bound equals the largest short value, 32767, so only negative years are
        /// rejected here.
        /// </summary>
        [Range(0, (double)Int16.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
        [Display(ResourceType = typeof(PropertyNames), Name = "ExpYear")]
        public short? ExpYear { get; set; }

        [StringLength(41, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(ValidationErrors))]
        [Display(ResourceType = typeof(PropertyNames), Name = "CreditCardName")]
        public string CreditCardName { get; set; }
        [StringLength(41, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(ValidationErrors))]
        [Display(ResourceType = typeof(PropertyNames), Name = "CreditCardAddress")]
        public string CreditCardAddress { get; set; }
        [StringLength(13, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(ValidationErrors))]
        [Display(ResourceType = typeof(PropertyNames), Name = "CreditCardZip")]
        public string CreditCardZip { get; set; }

        [Display(ResourceType = typeof(PropertyNames), Name = "InvoiceSendMethod")]
        public SendMethodEnum InvoiceSendMethod { get; set; }

        [Display(ResourceType = typeof(PropertyNames), Name = "ShippingInstructions")]
        [UIHint("TextArea")]
        public string ShippingInstructions { get; set; }

        /// <summary>
        /// The override only forwards to the base property; it exists to attach join metadata that
        /// joins back to the Customer table and names ListID as the external id column.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames), Name = "ProxyRef")]
        [NCJoinField(TableName = "Customer", ForeignKey = "Proxy", PrimaryKey = "NCCustomerID",
                     PrimaryName = "FullName", ExternalIdCol = "ListID", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Customer)]
        public override EntityRef ProxyRef
        {
            get { return base.ProxyRef; }
            set { base.ProxyRef = value; }
        }

        /// <summary>
        /// Marked read-only and excluded from import, so this value is shown but not taken from
        /// user or import input.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames), Name = "LastSaleDate")]
        [UIHint("Date")]
        [NCReadOnly, NCExcludeFromImport]
        public DateTime? LastSaleDate { get; set; }

        #endregion

        /// <summary>
        /// IsLead is set false here, the counterpart of Lead, whose constructors set it true.
        /// </summary>
        private void SetDefaults() {
            AllowShipPartial = AllowShipPartialEnum.UsePreferenceValue;
            InvoiceSendMethod = SendMethodEnum.None;
            IsLead = false;
        }
    }
}
