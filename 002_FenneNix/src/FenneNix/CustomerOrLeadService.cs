/*
 * Wraps the shared data service for the customer/lead table, passing the table name, key column
 * and record type that IsLead uses to build its query. Save and Delete run the base operation
 * first. Each then starts alert processing on a background task, using a session copy made before
 * the task starts.
 */
using FenneNix.Services;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace FenneNix
{
    /// <summary>
    /// Create, Read, Update and Delete records of customer or lead table.
    /// </summary>
    public class CustomerOrLeadService : DataServiceAttributes<CustomerBase>
    {
        public CustomerOrLeadService(SessionInfo session) : base(session, "Customer", "NCCustomerID", RecordTypeEnum.Customer, true) {
        }
        /// <summary>
        /// Validate if record is a customer or a lead.
        /// </summary>
        /// <param name="id">Primary key for query the document type from customer/lead table</param>
        public bool IsLead(int id) {
            DBConn cn = this.AppSession.GetDBContext();
            using (cn.Connection) {
                var rec=cn.ExecScalar(string.Concat("select top 1 islead from ",TableName," where ", IdCol,"=",id));
                if (rec == null) {
                    // A missing row gives a null scalar, which is raised as an error rather than
                    // returned as false.
                    throw new Exception(string.Format(Resources.ValidationErrors.RecordCannotBeFound, id, TableName));
                }
                // Any nonzero islead value means a lead: 1 gives true, 0 gives false.
                return Convert.ToInt16(rec) != 0;
            }
        }
        public override CustomerBase Save(CustomerBase data) {
            // Captured before the base save, so the alert type reflects whether the record arrived
            // without an id.
            var isCreate = data.Id == 0;
            data = base.Save(data);
            // The alert task gets its own session copy instead of sharing AppSession.
            var cs = ReflectionHelper.CopyCommonProperties(AppSession, new SessionInfo());
            Task.Factory.StartNew(() => {
                var svc = new AlertService(cs);
                RunAlertAfterEnum alertAfter = isCreate ? RunAlertAfterEnum.Create : RunAlertAfterEnum.Modify;
                svc.ProcessAlert(data, RecordType, alertAfter);
            });
            return data;
        }
        public override bool Delete(int id) {
            // Loaded before deletion so the alert still receives the record's data once the row is
            // gone.
            var cus = Load(id);
            bool ret = base.Delete(id);
            var cs = ReflectionHelper.CopyCommonProperties(AppSession, new SessionInfo());
            Task.Factory.StartNew(() => {
                var svc = new AlertService(cs);
                svc.ProcessAlert(cus, RecordType, RunAlertAfterEnum.Delete);
            });

            return ret;
        }

    }
}
