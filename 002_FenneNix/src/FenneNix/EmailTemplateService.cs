
/*
 * Serves email templates from the SavedTemplate table. The constructor adds a hidden default
 * filter that sets TemplateType to the Email value. Delete refuses any row whose IsCustom flag is
 * false and otherwise passes the call to the base delete.
 */
using FenneNix.Resources;

using System;

using System.Collections.Generic;





namespace FenneNix

{
    public class EmailTemplateService : DataServiceAttributes<EmailTemplate>

    {

        public EmailTemplateService(SessionInfo session) : base(session, "SavedTemplate", "Id", RecordTypeEnum.EmailTemplate, true)

        {

            DefaultFilters = new List<FilterField>();

            DefaultFilters.Add(new FilterField() { PropertyName = "TemplateType", FilterValueArray = ((int)TemplateTypeEnum.Email).ToString(),IsHidden =true });

        }



        /// <summary>

        /// Deletes the record

        /// </summary>

        /// <param name="id">Id of the Record</param>

        /// <returns>Boolean</returns>

        public override bool Delete(int id)

        {

            // An existing DB context is reused if one is set. The finally block closes its
            // connection either way.
            if (DB == null) DB = AppSession.GetDBContext();

            try

            {

                bool IsCustom = Convert.ToBoolean(DB.ExecScalar("SELECT IsCustom FROM [" + TableName + "] WHERE " + IdCol + " = " + id));

                // The custom check runs before base.Delete, so a system record is never passed on
                // for deletion.
                if (!IsCustom)

                    throw new Exception(ValidationErrors.CannotDeleteSystemRecord);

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

            // The result is true on every path that does not throw.
            return true;

        }

    }

}
