/*
 * Provides data access to the SavedTemplate table for label templates, adding two rules to the
 * base service. Delete refuses rows whose IsCustom is false. Save keeps exactly one default per
 * record type: it reads the stored IsDefault first, then either clears the flag on the other label
 * templates or promotes an alternative found by GetAltDefault. Those updates and base.Save share
 * one transaction, which is rolled back on any exception, and the connection is closed on every
 * path.
 */
using FenneNix.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace FenneNix
{
    public class LabelTemplateService : DataServiceAttributes<LabelTemplate>
    {
        public LabelTemplateService(SessionInfo session)
            : base(session, "SavedTemplate", "Id", RecordTypeEnum.LabelTemplate, true)
        {
            DefaultFilters = new List<FilterField>();
            // A hidden filter compares TemplateType with the label value as a string, because
            // SavedTemplate rows are told apart by that column.
            DefaultFilters.Add(new FilterField { FilterValueArray = ((int)TemplateTypeEnum.label).ToString(), PropertyName = "TemplateType", IsHidden = true });
        }

        public override bool Delete(int id)
        {
            if (DB == null)
            {
                DB = this.AppSession.GetDBContext();
            }
            try
            {
                // A false IsCustom aborts with a validation message before base.Delete runs, so
                // the row is left untouched.
                bool isCust = Convert.ToBoolean(DB.ExecScalar("SELECT IsCustom FROM [" + TableName + "] WHERE " + IdCol + " = " + id));
                if (!isCust)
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

        /// <summary>
        /// Returns the Id of any other active template with the same record and template type, or 0
        /// when none exists. DB must already be set by the caller.
        /// </summary>
        private int GetAltDefault(int id, RecordTypeEnum rType, TemplateTypeEnum tType)
        {
            int altInt = 0;
            object obj = DB.ExecScalar(String.Format("select  top 1 Id from [" + TableName + "] where RecordType = {0} and TemplateType = {1} and IsActive = 1 and {2}<>{3}", (int)rType, (int)tType, IdCol, id));
            if (obj != null)
            {
                altInt = Convert.ToInt32(obj);
            }
            return altInt;
        }

        public override LabelTemplate Save(LabelTemplate data)
        {
            // This is rejected before any database work, because an inactive record cannot be the
            // default.
            if (data.IsDefault && !data.IsActive)
            {
                throw new Exception(ValidationErrors.DefaultCannotbeInActive);
            }
            DB = AppSession.GetDBContext();
            try
            {
                //getting current 'IsDefault' direclty from the database
                object obj = DB.ExecScalar(String.Format("select  top 1 IsDefault from [" + TableName + "] where Id = " + data.Id));
                bool currentIsDefault = false;
                // A null result, as for an Id with no stored row, counts as not currently default.
                if (obj != null)
                {
                    currentIsDefault = Convert.ToBoolean(obj);
                }

                //checking for atleast one default exists
                int altIntDefault = 0;
                // Unsetting the current default needs a replacement. For example, if template 5 is
                // saved with IsDefault false, GetAltDefault may return 8, which is promoted below.
                // If it returns 0, MustHaveOneDefault is thrown before anything is written.
                if (currentIsDefault && !data.IsDefault)
                {
                    altIntDefault = GetAltDefault(data.Id, data.RecordType, data.TemplateType);
                    if (altIntDefault == 0)
                    {
                        throw new Exception(ValidationErrors.MustHaveOneDefault);
                    }
                }

                //starting  DB transaction
                DB.OpenConnection();
                DB.StartTransaction(); 

                //if the record being save is default
                if (data.IsDefault)
                {
                    // Clears IsDefault on every other label template of this record type. The
                    // saved record's own flag is written by base.Save.
                    string query = string.Format("UPDATE [{0}] SET IsDefault = 0 WHERE TemplateType = {1} AND RecordType = {2} and {3}<>{4}", TableName, (int)TemplateTypeEnum.label, (int)data.RecordType, IdCol, data.Id);
                    DB.ExecNonQuery(query);
                }
                //if not default, an alternate default must be set instead
                else if (altIntDefault != 0)
                {
                    string query2 = string.Format("UPDATE [{0}] SET IsDefault = 1 WHERE  {1}={2}", TableName, IdCol, altIntDefault);
                    DB.ExecNonQuery(query2);
                }
                // This runs inside the open transaction, so a failure here also undoes the flag
                // updates above.
                data = base.Save(data);
                if (DB.HasTransaction)
                {
                    DB.CommitTransaction();
                }
                return data;
            }
            catch
            {
                if (DB.HasTransaction)
                {
                    DB.RollBackTransaction();
                }
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
        }
    }
}
