/*
 * Editor model for custom field definitions that clears the current tenant's cache entries for
 * every record type and layout type before it saves or deletes, so nothing cached before the
 * change remains.
 */
using FenneNix;
using System.Web.Mvc;

namespace ELVODEX
{
    public class CustomFieldModel : GenericEditorModel<CustomFieldDefinition> 
    {
        public CustomFieldModel()
            : base(RecordTypeEnum.CustomField_Def, false)
        {
            MenuId = MenuConst.CUSTFLDS;
            Messages.Add(new Notification()
                             {
                                     Title = "ConfirmDeletion",
                                     Message = Resources.UIMsgs.ConfirmDeletion
                             });
        }

        public override int SaveData(FormCollection formCollection)
        {
            // The cache is cleared before the base save runs, so it is emptied even if saving then
            // fails.
            RemoveAllFromSystemCache();

            return base.SaveData(formCollection);
        }

        public void Delete(int id)
        {
            // The cache is cleared here too, before the data service delete runs.
            RemoveAllFromSystemCache();

            var svc = new CustomFieldDataService(AppSession);
            svc.Delete(id);
        }

        private void RemoveAllFromSystemCache()
        {
            var tenId = AppSession.TenantId;

            // One key is removed for each pair of record type and layout type, so 3 record types
            // and 2 layout types give 6 removals.
            foreach (var type in EnumHelper<RecordTypeEnum>.GetValues())
            {
                foreach (var layoutType in EnumHelper<LayoutTypeEnum>.GetValues())
                {
                    CacheManager.RemoveCache(CacheManager.ConstructKey(tenId, type, layoutType));    
                }
            }
        }

    }
}
