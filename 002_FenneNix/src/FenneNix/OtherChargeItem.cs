/*
 * Defines an other-charge item that is both bought and sold, with defaults set when it is built.
 * It adds an expense account reference. Validation requires that account unless the item group
 * reference is present. For reads, the account is left-joined to the Account table so its full
 * name comes along.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "FullName")]
    public class OtherChargeItem : ItemBuyOrSell
    {
        #region Constructors
        public OtherChargeItem()
        {
            // The only constructor applies defaults, so a new instance starts typed as an other
            // charge and marked active.
            SetDefaults();
        }
        #endregion
        #region properties
        /// <summary>
        /// Expense account for this purchased other charge
        /// </summary>
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [NCRequiredIfRelatedPropertyIsMissing("ItemGroupRef")]
        #region response attribute
        [NCJoinField(TableName = "Account", ForeignKey = "ExpenseAccountRef", PrimaryKey = "NCAccountID", PrimaryName = "FullName", Type = JoinTypeEnum.Left)]
        #endregion
        public EntityRef ExpenseAccountRef { get; set; }
        #endregion

        private void SetDefaults()
        {
            Type = ItemTypeEnum.OtherCharge;
            PurchaseOrSale = true;
            ItemGroupRef = new EntityRef();
            IsActive = true;
        }
    }
}
