using System.ComponentModel.DataAnnotations;
using FenneNix.Resources;

namespace FenneNix
{
    //Used to render the custom record info component with the richest info I can without reporting issues, since I cannot get reports to work on this table
    [NCDisplayHint(TextProperty = "Name", ValueProperty = "Id")]
    public class PaymentMethod : AOSimpleSyncedEntity
    {
        /// <summary>
        /// Maps Id to NCPaymentMethodID, the same key column PaymentMethodService is built with.
        /// </summary>
        [NCColumn(Name = "NCPaymentMethodID")]
        public override int Id { get => base.Id; set => base.Id = value; }

        //Remap fields on this entity to show the correct info
        [NCRecordInfoColumns(
            ModifiedDate = "TimeModified",
            CreatedDate = "TimeCreated")]
        public override RecordInfoDetail RecordInfo { get => base.RecordInfo; set => base.RecordInfo = value; }

        //requires override to call the constructed metadata
        [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Required")]
        public override string Name { get => base.Name; set => base.Name = value; }

        /// <summary>
        /// The tender type is stored in the PaymentTypeID column and must be set.
        /// </summary>
        [NCColumn(Name = "PaymentTypeID")]
        [Display(ResourceType = typeof(PropertyNames))]
        [Required(ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Required")]
        public TenderTypeEnum TenderType { get; set; }

        /// <summary>
        /// Left join, so a payment method with no AR account still loads, just with an empty
        /// reference. The account's FullName is shown.
        /// </summary>
        [NCJoinField(TableName = "Account", ForeignKey = "ARAccountID", PrimaryKey = "NCAccountID", PrimaryName = "FullName", Type = JoinTypeEnum.Left)]
        [Display(ResourceType = typeof(PropertyNames))]
        public EntityRef ARAccountRef { get; set; }

        /// <summary>
        /// Left join, so a missing deposit account does not drop the payment method row.
        /// </summary>
        [NCJoinField(TableName = "Account", ForeignKey = "DepositAccountID", PrimaryKey = "NCAccountID", PrimaryName = "FullName", Type = JoinTypeEnum.Left)]
        [Display(ResourceType = typeof(PropertyNames))]
        public EntityRef DepositAccountRef { get; set; }
    }
}
