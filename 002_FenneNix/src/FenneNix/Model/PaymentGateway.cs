/*
 * Holds a configured payment gateway account: a nickname, the gateway type, connection fields, and
 * flags for emailed receipts, default choice and foreign-currency amounts. The gateway type is a
 * left join to the Gateway table on GatewayID. GatewayType reads that reference's Id back as an
 * enum value.
 */
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    [NCDisplayHint(TextProperty = "Name", ValueProperty = "Id")]
    public class PaymentGateway : AOEntity
    {
        #region Properties

        [NCColumn(Name = "ID")]
        public override int Id { get => base.Id; set => base.Id = value; }

        [NCExcludeFromLoad, NCExcludeFromSave]
        public override RecordInfoDetail RecordInfo { get => base.RecordInfo; set => base.RecordInfo = value; }

        /// <summary>
        /// The name is stored in the Nickname column and must not be null, empty or whitespace.
        /// </summary>
        [NCColumn(Name = "Nickname")]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(Resources.ValidationErrors), ErrorMessageResourceName = "Required")]
        public string Name { get; set; }

        [NCJoinField(TableName = "Gateway", ForeignKey = "GatewayID", PrimaryKey = "ID", PrimaryName = "Gateway", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Gateway)]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceType = typeof(Resources.ValidationErrors), ErrorMessageResourceName = "Required")]

        public EntityRef GatewayTypeRef { get; set; }

        public string APIKey { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string EmulatorURL { get; set; }

        public string Hash { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public bool EmailReceipts { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public bool IsDefault { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public bool UseForeignCurrencyAmount { get; set; }

        /// <summary>
        /// Read-only and computed. A null reference or an Id of 0 gives None; otherwise the Id is
        /// cast straight to the enum, so a reference with Id 3 yields the enum value 3.
        /// </summary>
        [NCExcludeFromLoad, NCExcludeFromSave, NCExcludeFromLayout]
        public PaymentGatewayTypeEnum GatewayType
        {
            get
            {
                return GatewayTypeRef != null && GatewayTypeRef.Id != 0 ? (PaymentGatewayTypeEnum)GatewayTypeRef.Id : PaymentGatewayTypeEnum.None;
            }
        }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public GatewayTranTypeEnum DefaultTranType { get; set; }

        #endregion
    }
}
