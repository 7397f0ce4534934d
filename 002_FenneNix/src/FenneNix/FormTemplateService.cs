
/*
 * Manages form templates in the SavedTemplate table while keeping one default per record type.
 * Delete and Save use GetAltDefault on the shared DB context to find another active template with
 * the same record and template type. Deleting the default promotes that alternative. Saving a
 * template as default clears the flag on its siblings inside a transaction. Non-custom rows cannot
 * be deleted, and a default cannot be inactive. GetTemplateDefaultId reads the current default for
 * a record type through its own context.
 */
using FenneNix.Resources;

using System;

using System.Collections.Generic;


using System.Linq;



namespace FenneNix

{
    public class FormTemplateService : DataServiceAttributes<FormTemplate>

    {

        public FormTemplateService(SessionInfo session) : base(session, "SavedTemplate", "Id", RecordTypeEnum.FormTemplate, true)

        {

            DefaultFilters = new List<FilterField>();

            DefaultFilters.Add(new FilterField() { PropertyName = "TemplateType", FilterValueArray = ((int)TemplateTypeEnum.Form).ToString(), IsHidden = true });

        }



        /// <summary>

        /// Deletes the record

        /// </summary>

        /// <param name="id">Id of the Record</param>

        /// <returns>Boolean</returns>

        public override bool Delete(int id)

        {

            if (DB == null) DB = AppSession.GetDBContext();

            try

            {

                // The stored row is loaded first, so its IsDefault, RecordType and TemplateType
                // drive the default handling.
                FormTemplate template = Load(id);

                int altId = 0;                

                if (template.IsDefault)

                {

                    // A default may only be deleted if another active template can take over. For
                    // example, deleting default 5 when active template 8 shares its types gives
                    // altId 8.
                    altId = GetAltDefault(id, template.RecordType, template.TemplateType);

                    if (altId == 0) throw new Exception(ValidationErrors.AttemptToDeleteDefault);

                }

                // This check comes after the default check. A non-custom default with no
                // alternative therefore fails with AttemptToDeleteDefault rather than
                // CannotDeleteSystemRecord.
                bool IsCustom = Convert.ToBoolean(DB.ExecScalar("SELECT IsCustom FROM [" + TableName + "] WHERE " + IdCol + " = " + id));

                string sql = string.Empty;

                if (!IsCustom)

                    throw new Exception(ValidationErrors.CannotDeleteSystemRecord);

                base.Delete(id);

                // The alternative is promoted only after base.Delete returns, so a delete that
                // throws leaves the defaults unchanged.
                if (altId != 0)

                    sql = string.Format("update {0} set IsDefault = 1 where Id = {1}", TableName, altId);

                if (!string.IsNullOrEmpty(sql))

                {

                    DB.ExecNonQuery(sql);

                }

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



        public int GetTemplateDefaultId(int recordType)

        {

            // This method opens its own context and leaves the shared DB field alone.
            DBConn dbc = AppSession.GetDBContext();

            // Ending the using block disposes the connection once the scalar has been read.
            using (dbc.Connection)

            {

                dbc.OpenConnection();

                string sql = string.Format("SELECT TOP 1 Id FROM SAVEDTEMPLATE where recordtype = {0} and IsDefault=1", recordType);

                return Convert.ToInt32(dbc.ExecScalar(sql));

            }

        }



        /// <summary>

        /// Offers customized save method

        /// </summary>

        /// <param name="data">Object containing data being saved</param>

        /// <returns>The saved template object</returns>

        public override FormTemplate Save(FormTemplate data)

        {

            // This is rejected before any database access, so nothing is opened or changed for
            // this input.
            if (data.IsDefault && !data.IsActive)

                throw new Exception(ValidationErrors.DefaultCannotbeInActive);

            // A fresh context is always taken, replacing any DB assigned earlier.
            DB = AppSession.GetDBContext();

            try

            {



                // If no row matches data.Id, res is null and IsOldDefault stays false.
                object res = DB.ExecScalar(string.Format("select  top 1 IsDefault from [" + TableName + "] where Id = " + data.Id));

                bool IsOldDefault = false;

                if (res != null)

                    IsOldDefault = Convert.ToBoolean(res);



                int altDefault = 0;

                // Clearing the flag on the current default needs an active replacement. It is
                // found before the transaction opens, and without one the save fails with
                // MustHaveOneDefault.
                if (IsOldDefault && !data.IsDefault)

                {

                    altDefault = GetAltDefault(data.Id, data.RecordType, data.TemplateType);

                    if (altDefault == 0) throw new Exception(ValidationErrors.MustHaveOneDefault);

                }

                DB.OpenConnection();

                DB.StartTransaction();



                // Making this template the default clears IsDefault on every other form template
                // with the same record type. This row is then the only flagged one once it is
                // saved.
                if (data.IsDefault == true)

                {

                    string strsql = string.Format("UPDATE [{0}] SET IsDefault = 0 WHERE TemplateType = {1} AND RecordType = {2} and {3}<>{4}",

                       TableName, (int)TemplateTypeEnum.Form, (int)data.RecordType, IdCol, data.Id);

                    DB.ExecNonQuery(strsql);

                }

                else if(altDefault!=0)

                {

                    // Otherwise, when the old default is being cleared, the replacement found
                    // earlier is flagged in the same transaction as the save.
                    string strsql = string.Format("UPDATE [{0}] SET IsDefault = 1 WHERE  {1}={2}",

                       TableName,IdCol,altDefault);

                    DB.ExecNonQuery(strsql);

                }

                data = base.Save(data);



                if (DB.HasTransaction)

                    DB.CommitTransaction();



                return data;

            }

            catch

            {

                // Any failure rolls back the flag updates and the save together, then rethrows the
                // original exception.
                if (DB.HasTransaction)

                    DB.RollBackTransaction();

                throw;

            }

            finally

            {

                DBFunc.HandleCloseConnection(DB);

            }

        }



        /// <summary>
        /// The DB field must already be set by the caller. The method returns one active template
        /// Id that shares rType and tType and differs from id, or 0 when none matches. For example,
        /// record type 3 with active templates 5 and 8 and id 5 gives 8.
        /// </summary>
        private int GetAltDefault(int id, RecordTypeEnum rType, TemplateTypeEnum tType)

        {

            int tempId = 0;

            object res = DB.ExecScalar("select  top 1 Id from [" + TableName + @"] where RecordType = " + (int)rType +

             " and TemplateType = " + (int)tType + @" and IsActive = 1 and "+IdCol+"<>" + id);

            if (res != null)

                tempId = Convert.ToInt32(res);

            return tempId;

        }

    }

}
