/*
 * Saves a record type's document statuses from a posted form inside one database transaction.
 * SaveStatuses opens the connection, deserializes the JSON selections and saves them through a
 * service on that connection. ManageAlternative then optionally moves a removed status onto an
 * alternative and deletes it, and finally statuses missing from the saved list are removed. The DB
 * property carries the open connection so every service joins the same transaction. Any exception
 * rolls the transaction back and is rethrown, and the connection is closed in every case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using FenneNix;
using Newtonsoft.Json;
using System.Web.Mvc;

namespace ELVODEX
{
    public class DocStatusEditModel : AppPageModel
    {
        public DBConn DB { get; set; }

        public List<DocStatus> SaveStatuses(FormCollection formCollection)
        {
            int intRecordType = Convert.ToInt32(formCollection["RecordType"]);
            RecordTypeEnum status = EnumHelper<RecordTypeEnum>.ParseInt(intRecordType);

            DB = this.AppSession.GetDBContext();
            DB.OpenConnection();
            DB.StartTransaction();
            
            List<DocStatus> statuses = new List<DocStatus>();

            try
            {
                // The list is replaced by the service's result below, so later steps see the saved
                // entries rather than the raw posted ones.
                statuses = JsonConvert.DeserializeObject<List<DocStatus>>(formCollection["SelectionsJson"]);

                var service = new DocStatusService(this.AppSession);
                service.ShareConnection(DB);

                statuses = service.SaveStatuses(statuses, status);
                // Runs after saving so an alternative picked by name can be found with the id it
                // received from the save.
                ManageAlternative(formCollection, statuses);
                // Any status of this record type whose id is not in the saved list is removed, so
                // the order of these steps matters.
                service.RemoveStatusesByExclusion(statuses.Select(i => i.Id).ToList(), intRecordType);

                DB.CommitTransaction();
            }
            catch
            {
                if (DB.HasTransaction) DB.RollBackTransaction();
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }

            return statuses;
        }

        private DocStatus GetAlternative(FormCollection formCollection, List<DocStatus> statuses)
        {
            DocStatus alternative = null;
            
            var strAlternativeStatusId = formCollection["AlternativeStatusId"];
            // A null or empty field becomes 0, which switches the lookup to the alternative's
            // name; a non-numeric value throws.
            int intAlternativeStatusId = strAlternativeStatusId != null && !strAlternativeStatusId.Equals(string.Empty)
                ? Convert.ToInt32(strAlternativeStatusId)
                : 0;

            if (intAlternativeStatusId == 0)
            {
                var strAlternativeStatusName = formCollection["AlternativeStatusName"] != null
                    ? formCollection["AlternativeStatusName"]
                    : string.Empty;

                if (!string.IsNullOrEmpty(strAlternativeStatusName))
                {
                    // The name match uses string.Equals, so it is exact and case-sensitive.
                    alternative = statuses.FirstOrDefault(i => i.Name.Equals(strAlternativeStatusName));
                }
            }
            else
            {
                alternative = statuses.FirstOrDefault(i => i.Id == intAlternativeStatusId);
            }
            
            return alternative;
        }

        private int GetRemovedStatusId(FormCollection formCollection)
        {
            var strRemoveStatusId = formCollection["RemoveStatusId"];
            
            // A missing or empty field yields 0, which ManageAlternative treats as nothing to
            // remove.
            if (strRemoveStatusId == null || strRemoveStatusId.Equals(string.Empty))
            {
                return 0;
            }
            return Convert.ToInt32(strRemoveStatusId);
        }

        private void ManageAlternative(FormCollection formCollection, List<DocStatus> statuses)
        {
            int intRemoveStatusId = GetRemovedStatusId(formCollection);

            if (intRemoveStatusId > 0)
            {
                var service = new DocStatusService(this.AppSession);
                service.ShareConnection(DB);

                DocStatus alternativeStatus = GetAlternative(formCollection, statuses);
                // An alternative must match and have a positive id; otherwise the exception rolls
                // back the whole save.
                if (alternativeStatus != null && alternativeStatus.Id > 0)
                {
                    // The alternative's record type is passed along, and references are moved
                    // before the removed status is deleted.
                    service.UpdateWithAlternative(intRemoveStatusId, alternativeStatus.Id, (int)alternativeStatus.RecordType);
                    service.Delete(intRemoveStatusId);
                }
                else
                {
                    throw new InvalidOperationException();
                }
            }
        }
    }
}
