/*
 * Defines ServiceItem, a buy-or-sell item of the Service type that adds an expense-account
 * reference. Both constructors run SetDefaults, so an item created with or without a session
 * starts as an active service item with an empty item-group reference.
 */
using System.ComponentModel.DataAnnotations;


namespace FenneNix
{
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "FullName")]
    public class ServiceItem : ItemBuyOrSell
    {
        #region Constructors
        public ServiceItem()
        {
            SetDefaults();
        }

        public ServiceItem(SessionInfo session) : base(session)
        {
            SetDefaults();
        }
        #endregion

        #region Attributes

        /// <summary>
        /// Two checks apply here: the required-if attribute depends on ItemGroupRef, and Required
        /// applies on its own. The account is joined from Account by NCAccountID and shown by
        /// FullName.
        /// </summary>
        [NCRequiredIfRelatedPropertyIsMissing("ItemGroupRef")]
        [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinField(TableName = "Account", ForeignKey = "ExpenseAccountRef", PrimaryKey = "NCAccountID",
            PrimaryName = "FullName", Type = JoinTypeEnum.Left)]
        public EntityRef ExpenseAccountRef { get; set; }

        #endregion
        #region Initializers

        private void SetDefaults()
        {
            Type = ItemTypeEnum.Service;
            PurchaseOrSale = true; //T-1, F-2
            // Creates an empty group reference so ItemGroupRef is never null on a new item.
            ItemGroupRef = new EntityRef();
            IsActive = true;
        }

        #endregion
    }
}
