/*
 * Binds ItemRelation records to the ItemRelation table, keyed by IdentID, with base behavior only.
 */
namespace FenneNix
{
    public class ItemRelationService : DataServiceAttributes<ItemRelation>
    {
        #region Constructors
        public ItemRelationService(SessionInfo session) : base(session, "ItemRelation", "IdentID", RecordTypeEnum.ItemRelation, true) { }
        #endregion
    }
}
