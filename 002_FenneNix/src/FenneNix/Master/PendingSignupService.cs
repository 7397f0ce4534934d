/*
 * Reads PendingSignup rows from the table named in the base constructor, by email, by signup Guid
 * or by tenant id. The lookups build SQL text, quoting strings through DBFunc.FixString. The Guid
 * and tenant lookups close their connection in a finally block.
 */
using System;
using System.Linq;

namespace FenneNix.Master
{
    public class PendingSignupService : DataServiceNonFields<PendingSignup>
    {
        public PendingSignupService() : base(null, "PendingSignup", "Id", true) { }




        public PendingSignup Load(string email )
        {
            // The email is assigned to an nvarchar(max) variable in the batch, and the query then
            // compares Email with that variable.
            return Load<PendingSignup>(GetDBConn(), "declare @email nvarchar(max) "  + Environment.NewLine +
                " SET @email = " + DBFunc.FixString(email, false) + Environment.NewLine + 
                   "   select * from " + TableName + " where Email  = @email");
        }


        public PendingSignup Load(Guid id)
        {
            DBConn db = GetDBConn();
            try
            {
                // The Guid is turned into its text form and quoted, so the column is compared with
                // a string literal.
                return Load<PendingSignup>(db, "select * from " + TableName + " where SignupGuid = " + DBFunc.FixString(id.ToString(), false));
            }
            finally { DBFunc.HandleCloseConnection(db); }
            
        }

        public PendingSignup LoadByTenant(int id)
        {
            DBConn db = GetDBConn();
            try
            {
                // The int id goes straight into the SQL because it can only format as digits.
                return Load<PendingSignup>(db, "select * from " + TableName + " where [TenantId] = " + id);
            }
            finally { DBFunc.HandleCloseConnection(db); }
        }


    }
}
