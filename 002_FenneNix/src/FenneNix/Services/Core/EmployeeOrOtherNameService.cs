/*
 * Data service for employee-or-other-name records in the Employee table, keyed by NCEmployeeID;
 * saving also copies the name into matching SalesRep rows within one transaction.
 */
using System;
using System.Linq;

namespace FenneNix {
    public class EmployeeOrOtherNameService : DataServiceAttributes<EmployeeOrOtherName> {
        public EmployeeOrOtherNameService(SessionInfo session) : base(session, "Employee", "NCEmployeeID", RecordTypeEnum.EmployeeOrOtherName, true) {
        }
      
        /// <summary>
        /// The base save and the SalesRep rename share one transaction. Any exception rolls both
        /// back and is rethrown, and the connection is closed either way.
        /// </summary>
        public override EmployeeOrOtherName Save(EmployeeOrOtherName data) {
            DB = AppSession.GetDBContext();
            try {
                DB.OpenConnection();
                DB.StartTransaction();
                data = base.Save(data);
                DB.ExecNonQuery(string.Format(" UPDATE SalesRep SET Name = {0} where uniqueId = {1} and  listTypeID  = {2}", DBFunc.FixString(data.Name, false), data.Id, (int)ListTypeEnum.SalesRep));
                DB.CommitTransaction();
                return data;
            } catch {
                DB.RollBackTransaction();
                throw;
            } finally {
                DBFunc.HandleCloseConnection(DB);
            }
        }

        /// <summary>
        /// Reads the stored IsEmployee flag for the id; when no row comes back it returns true, the
        /// same default the entity constructor uses.
        /// </summary>
        public bool IsEmployee(int id) {
            DB = AppSession.GetDBContext();
            using(DB.Connection) {
                var response = DB.ExecScalar("select top 1 [IsEmployee] from " + this.TableName + " where [NCEmployeeID]=" + id);
                if(response != null) {
                    return System.Convert.ToBoolean(response);
                }
               
            }
            return true;
        }

    }
      
}
