/*
 * Stores group membership rows in ItemSalesTaxGroup, keyed by Id. Save only delegates to the base
 * save, and ItemSalesTaxService drives these calls.
 */
namespace FenneNix
{
    public class ItemSalesTaxGroupMemberService : DataServiceAttributes<ItemSalesTaxGroupMember>
    {
        #region Constructors
        public ItemSalesTaxGroupMemberService(SessionInfo session) : base(session, "ItemSalesTaxGroup", "Id", RecordTypeEnum.ItemSalesTaxGroupMember, true) { }
        #endregion
        #region Methods
        public override ItemSalesTaxGroupMember Save(ItemSalesTaxGroupMember data)
        {
            return base.Save(data);
        }
        #endregion
    }
}
