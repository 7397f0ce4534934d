/*
 * Provides data access to the SavedLabelSize table with the base service, and overrides only
 * Delete. Delete reads IsSystem for the Id and throws CannotDeleteSystemRecord when it is set.
 * Otherwise it calls base.Delete, then closes the connection in finally.
 */
using FenneNix.Resources;
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;
using System.Web.Mvc;

namespace FenneNix
{
    public class SavedLabelSizeService : DataServiceAttributes<SavedLabelSize>
    {
        public SavedLabelSizeService(SessionInfo session)
            : base(session, "SavedLabelSize", "Id", RecordTypeEnum.LabelSize, true)
        {

        }

        public override bool Delete(int id)
        {
            if (DB == null)
            {
                DB = this.AppSession.GetDBContext();
            }
            try
            {
                // The flag is read before base.Delete, so a system size stays in place and the
                // exception reaches the caller.
                bool isSys = Convert.ToBoolean(DB.ExecScalar("SELECT IsSystem FROM [" + TableName + "] WHERE " + IdCol + " = " + id));
                if (isSys)
                {
                    throw new Exception(ValidationErrors.CannotDeleteSystemRecord);
                }
                base.Delete(id);
            }
            catch
            {
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
            return true;
        }
    }
}
