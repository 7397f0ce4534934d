/*
 * Holds the input for adding a cost to a document: the document number and type, a positive
 * amount, the account the cost goes to, an optional vendor and vendor reference, a memo and a cost
 * kind. Validation rules are set by data-annotation attributes. The join attributes name the
 * tables and keys that resolve the account and vendor references.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class AddCostsContainer
    {
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public int DocNo { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public RecordTypeEnum TranType { get; set; }

        /// <summary>
        /// Range takes doubles, so the bounds are 0.01 and int.MaxValue. An Amount of 0 or 0.005
        /// fails, and 0.01 passes.
        /// </summary>
        [UIHint("Amount")]
        [Range(0.01000, int.MaxValue, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public decimal Amount { get; set; }

        /// <summary>
        /// Required makes the account mandatory, while VendorRef below carries no Required
        /// attribute and may be left empty.
        /// </summary>
        [NCJoinField(TableName = "Account", ForeignKey = "ValAdjAccountID", PrimaryKey = "NCAccountID", PrimaryName = "FullName", PrimaryDesc = "AccountType", Type = JoinTypeEnum.Left)]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        public EntityRef AccountRef { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [UIHint("TextArea")]
        public string Memo { get; set; }


        [NCJoinField(TableName = "Vendor", ForeignKey = "ValAdjVendorID", PrimaryKey = "NCVendorID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Vendor)]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public EntityRef VendorRef { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [StringLength(50)]
        public string VendorRefNo { get; set; }


        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public AddCostTypeEnum AddCostType { get; set; }
    }
}
