using System;
using System.Linq;

namespace FenneNix.Master
{
    /// <summary>
    /// Counts and loads TenantLogin rows from the table named in the base constructor. Each method
    /// builds SQL text from integer arguments and the table name. Each method closes or disposes
    /// its connection after running one query.
    /// </summary>
    public class TenantLoginService : DataServiceNonFields<TenantLogin>
    {

        public TenantLoginService() : base(null, "TenantLogin", "Id", true) { }


        internal int GetActiveUsers(int tenantId)
        {
               // The counted user types are listed in this array; adding another RecordTypeEnum
               // member widens the IN clause.
               RecordTypeEnum[] userTypes = { RecordTypeEnum.User };

            // The enum values are cast to int and joined with commas, so a single member with
            // value n yields "in (n)".
            string sql = " select count(*) from " + this.TableName +
                " where IsActive =1 and TenantId = " + tenantId + 
                " and UserTypeId in (" + string.Join(",", userTypes.Cast<int>().ToArray())   + ")";

 
             int count = 0;
             DBConn db = GetDBConn();
             // Disposing db.Connection ends the connection even if ExecScalar throws; count then
             // stays unreturned because the exception propagates.
             using (db.Connection)
             {
                 count = Convert.ToInt32(db.ExecScalar(sql)); 
             }
            
             return count; 
        }

        public TenantLogin Load(int tentantId, int userId, RecordTypeEnum userType)
        {
            DBConn db = GetDBConn();
            try
            {
                // Format index {3} places the bracketed table name, while {0} to {2} fill the
                // filters; the userType enum is cast to int first.
                return Load<TenantLogin>(db, string.Format("select * from [{3}] WHERE TenantId = {0} and UniqueId = {1} and UserTypeID = {2}", tentantId ,userId, (int) userType, TableName));
            }
            finally { DBFunc.HandleCloseConnection(db); }
           
        }

        public TenantLogin Load(int tentantId, int loginid)
        {
            DBConn db = GetDBConn();
            try
            {
                // Filters by tenant and LoginId rather than UniqueId and user type.
                return Load<TenantLogin>(db, string.Format("select * from [{2}] WHERE TenantId = {0} and LoginId = {1}", tentantId, loginid, TableName));
            }
            finally { DBFunc.HandleCloseConnection(db); }

        }

        


    }
}
