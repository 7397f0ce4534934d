/*
 * Prepares and saves an item group entry under a price level detail. Add asks
 * PriceLevelDetailItemGroupService whether the group is already used for the given parent and
 * detail and throws a validation error if it is; otherwise it loads the group and fills Data with
 * the group's id and name. Save builds a new Data from posted form fields and passes it to the
 * service resolved for the PriceLevelDetailItemGroup record type. GetPriceLevelDetailId looks up
 * the detail row that links an item to a price level.
 */
using System;
using System.Linq;
using System.Web;
using FenneNix;
 
 

namespace ELVODEX
{
    public class AddPriceLevelDetailItemGroup : AppPageModel
    {
        #region

        public int ParentId { get; set; }

        #endregion

        public FenneNix.PriceLevelDetailItemGroup Data { get; set; }

        public int ItemGroupId { get; set; }

        public void Add(int id, int parentId, int priceLevelDetailId)
        {
            var service = new ItemGroupService(AppSession);
            var pldigServ = new PriceLevelDetailItemGroupService(AppSession);
            // The duplicate check runs before the group is loaded, so Data is not replaced when
            // the group is already present.
            if (pldigServ.IsGroupUsed(id, parentId, priceLevelDetailId))
            { 
                throw new Exception(FenneNix.Resources.ValidationErrors.GroupAlreadyAdded);
            }

            var group = service.Load(id);
            Data = new PriceLevelDetailItemGroup();
            Data.ItemGroupRef = new EntityRef { Id = id, Name = group.Name };
        }

        /// <summary>
        /// Returns 0 when no row matches, since a null scalar converts to 0. It also returns 0 when
        /// the query fails, because the error is logged and not rethrown. The finally block closes
        /// the connection on every path, including the early return.
        /// </summary>
        public int GetPriceLevelDetailId(int itemId, int priceLevelId)
        {
            string sql = "";
            var conn = AppSession.GetDBContext();
            int priceLevelDetailId = 0;
            try
            {
                sql = string.Format(
                   "select PriceLevelDetailID from [tblPriceLevelDetail] where PriceLevelID = {0} and DetailID = {1}",
                   priceLevelId.ToString(),
                   itemId.ToString()
                   );
                priceLevelDetailId = Convert.ToInt32(conn.ExecScalar(sql));

                if (priceLevelDetailId == 0)
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                var msg = string.Format("Error for query - {0}: {1}", sql, ex.Message);
                Loggers.ApplicationLogger.Error(ex, msg);
            }
            finally
            {
                DBFunc.HandleCloseConnection(conn);
            }

            return priceLevelDetailId;
        }

        public PriceLevelDetail Save(System.Web.Mvc.FormCollection formCollection)
        {
            Data = new PriceLevelDetailItemGroup();
            // These locals hide the ParentId and ItemGroupId properties, so the properties keep
            // their earlier values after Save.
            var ParentId = Convert.ToInt32(formCollection["ParentId"]);
            var ItemGroupId = Convert.ToInt32(formCollection["ItemGroupId"]);
            FormParsingHelper.ParseFormsCollection(Data, formCollection);
            // Set after parsing so that it replaces any reference the parser filled in. It carries
            // only the Id, with no group name.
            Data.ItemGroupRef = new EntityRef { Id = ItemGroupId };
           
            Data.PriceLevelRef = new EntityRef { Id = ParentId };
            
            // The service is dynamic, so the Save call is bound at run time.
            dynamic serv = DataServiceHelper.GetService(RecordTypeEnum.PriceLevelDetailItemGroup, AppSession);
            serv.Save(Data);

            return Data;
        }
    }
}
