/*
 * Turns an entity of type T into SQL UPDATE and INSERT statements by reading its properties and
 * column attributes through reflection, then runs them against the session's database context.
 * buildUpdateSnippet renders one "column=value" assignment and buildUpdateFilterSnippet renders
 * the matching where clause. Update runs only after a concurrency check passes, and Insert writes
 * any auto-numbered key back onto the entity. Both methods close the connection and convert the
 * entity's record-info and sync dates to display values in a finally block, then raise alerts only
 * when the statement did not throw.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace FenneNix
{
    public partial class DataServiceAttributes<T> where T : new()
    {
        private string buildUpdateSnippet(dynamic value, string propertyName, T data, SQLParameterInfo parameter = null)
        {
            string tmp = "";
            string nestedPropertyName = "";

            //split the property name if using . notation
            if (DataServiceHelper.IsNestedProperty(propertyName))
            {
                // Only the first two segments are used. For example, "RecordInfo.ModifiedDate"
                // gives property "RecordInfo" and nested name "ModifiedDate".
                string[] itm = propertyName.Split(new char[] { '.' });
                propertyName = itm[0];
                nestedPropertyName = itm[1];
            }

            string colName = propertyName;
            PropertyInfo column = data.GetType().GetProperty(propertyName);

            // The EntityRef check runs first, so an NCColumn attribute on an EntityRef property is
            // never consulted. column keeps the EntityRef type, so the value is formatted by
            // FixNonString.
            if (column.PropertyType == typeof(EntityRef))
            {
                NCJoinField joinCol = (NCJoinField)column.GetCustomAttributes(typeof(NCJoinField), true).FirstOrDefault();
                colName = joinCol.ForeignKey;
            }
            else if (column.GetCustomAttributes(typeof(NCColumn), true).Count() != 0)
            {
                NCColumn attribCol = (NCColumn)column.GetCustomAttributes(typeof(NCColumn), true).FirstOrDefault();
                colName = attribCol.Name;
            }
            else if (column.PropertyType == typeof(RecordInfoDetail))
            {
                // For RecordInfoDetail, column is swapped for the nested property on
                // RecordInfoDetail so that the type test below follows that property's type.
                // Without the attribute, colName and column stay unchanged and the value falls
                // through to FixNonString.
                object[] attributeCol = column.GetCustomAttributes(typeof(NCRecordInfoColumns), true);

                if (attributeCol != null && attributeCol.Count() > 0)
                {
                    RecordInfoDetail ri = new RecordInfoDetail();

                    NCRecordInfoColumns recordInfoCols = (NCRecordInfoColumns)attributeCol.First();
                    ri.ModifiedBy = AppSession.UserName;

                    // For ModifiedDate, the caller's value is replaced with the server time. Any
                    // other nested name is written to the ModifiedBy column with the caller's
                    // value.
                    if (nestedPropertyName == "ModifiedDate")
                    {
                        colName = recordInfoCols.ModifiedDate;
                        column = ri.GetType().GetProperty("ModifiedDate");
                        value = AppSession.GetServerDateTime();
                    }
                    else
                    {
                        colName = recordInfoCols.ModifiedBy;
                        column = ri.GetType().GetProperty("ModifiedBy");
                    }
                }
            }
            else if (column.PropertyType == typeof(ExternalRef))
            {
                // The column names are fixed here. Any nested name other than Id or EditSequence,
                // including an empty one, maps to SyncQB through the IsSynced property.
                ExternalRef externalRef = new ExternalRef();
                if (nestedPropertyName == "Id")
                {
                    colName = "ListID";
                    column = externalRef.GetType().GetProperty("Id");
                }
                else if (nestedPropertyName == "EditSequence")
                {
                    colName = "EditSequence";
                    column = externalRef.GetType().GetProperty("EditSequence");
                }
                else
                {
                    colName = "SyncQB";
                    column = externalRef.GetType().GetProperty("IsSynced");
                }
            }
            /*DocExternalRef use for other software records. */
            else if (column.PropertyType == typeof(DocExternalRef))
            {
                // The current value is read from data. When it is null or the property has no
                // NCDocExternalRefColumns attribute, the column name stays the property name.
                DocExternalRef externalRef = (DocExternalRef)column.GetValue(data, null);

                if (externalRef != null)
                {
                    object[] attributeCol = column.GetCustomAttributes(typeof(NCDocExternalRefColumns), true);

                    if (attributeCol.Count() != 0)
                    {
                        NCDocExternalRefColumns externalRefColumns = (NCDocExternalRefColumns)column.GetCustomAttributes(typeof(NCDocExternalRefColumns), true).FirstOrDefault();
                        if (nestedPropertyName == "Id")
                        {
                            colName = externalRefColumns.IdCol;
                            column = externalRef.GetType().GetProperty("Id");
                        }
                        else if (nestedPropertyName == "RefNo")
                        {
                            colName = externalRefColumns.RefNoCol;
                            column = externalRef.GetType().GetProperty("RefNo");
                        }
                        else if (nestedPropertyName == "PreventSync")
                        {
                            colName = externalRefColumns.SyncQBCol;
                            column = externalRef.GetType().GetProperty("PreventSync");
                        }
                        else if (nestedPropertyName == "JEId")
                        {
                            colName = externalRefColumns.JETxnIdCol;
                            column = externalRef.GetType().GetProperty("JEId");
                        }
                        else if (nestedPropertyName == "SyncDateTime")
                        {
                            colName = externalRefColumns.SyncDateTimeCol;
                            column = externalRef.GetType().GetProperty("SyncDateTime");
                        }
                        else
                        {
                            colName = externalRefColumns.EditSeqCol;
                            column = externalRef.GetType().GetProperty("EditSequence");
                        }
                    }
                }
            }
            tmp += colName + "=";

            if (column.PropertyType == typeof(string) || column.PropertyType == typeof(string))
            {
                // In parameter mode, the value is fixed into the parameter and only its name is
                // embedded. For example, colName "Notes" yields "Notes=@Notes" with type
                // nvarchar(max).
                if (parameter != null)
                {
                    parameter.ParameterName = "@" + colName;
                    parameter.ParameterType = "nvarchar(max)";
                    parameter.ParameterValue = DBFunc.FixString(value);
                    tmp += parameter.ParameterName;
                }
                else
                {
                    tmp += DBFunc.FixString(value);
                }
            }
            else if (column.PropertyType == typeof(DateTime) || column.PropertyType == typeof(DateTime?))
            {
                // A null date is written as the SQL literal null rather than passed to FixDate.
                if (value == null)
                {
                    tmp += "null";
                }
                else
                {
                    tmp += DBFunc.FixDate(value);
                }
            }
            else if (column.PropertyType == typeof(bool) || column.PropertyType == typeof(bool?))
            {
                tmp += DBFunc.FixBool(value);
            }
            else
            {
                tmp += DBFunc.FixNonString(value);
            }
            return tmp;
        }

        /// <summary>
        /// Builds the where clause for an update. For example, _IdCol "Id" with id 5 gives " where
        /// Id =5". For IDoc entities, each default filter is appended with AND.
        /// </summary>
        private string buildUpdateFilterSnippet(int id, T data)
        {
            var sql = " where " + _IdCol + " =" + id;

            //this is only for documents being updated
            if (data is IDoc && DefaultFilters != null)
            {
                //make sure the filter fields know the property name
                PopulateFilterFieldNames(DefaultFilters, data);

                foreach (FilterField filter in DefaultFilters)
                {
                    sql += " AND ";
                    sql += filter.BuildFilter(false, AppSession);
                }
            }
            return sql;
        }

        /// <summary>
        /// When CheckConcurrency returns false, the entity is returned unchanged and no SQL runs
        /// and no alert fires. The DB context is fetched lazily and kept for later calls.
        /// </summary>
        internal virtual T Update(T data)
        {
            bool canUpdate = CheckConcurrency(data);

            if (canUpdate)
            {
                if (DB == null) DB = AppSession.GetDBContext();
                string sqlUpdate = BuildUpdateSQL(data);

                try
                {
                    // Child names are updated on the same context before the main statement
                    // executes.
                    if (data is AOComplexSyncedEntity)
                    {
                        AOComplexSyncedEntity entity = (AOComplexSyncedEntity)(object)data;
                        UpdateChildrenNames(entity.Id, entity.FullName, DB);
                    }

                    DB.ExecNonQuery(sqlUpdate);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    DBFunc.HandleCloseConnection(DB);
                    SetRecordInfoDisplay(data);
                }
                // Reached only when the update did not throw.
                if (ProcessAlerts) new AlertService(AppSession).ProcessAlert(data, RecordType, RunAlertAfterEnum.Modify);
            }
            return data;
        }

        /// <summary>
        /// Builds the SQL before acquiring a context. With auto-numbering, the scalar returned by
        /// the insert is written back as the new key. IAORecordBig is tested first and gets a long
        /// Id, IDoc gets an int DocNo, and everything else gets an int Id.
        /// </summary>
        internal virtual T Insert(T data)
        {
            string sqlInsert = BuildInsertSQL(data);
            if (DB == null) DB = AppSession.GetDBContext();

            try
            {
                if (_isAutoNumber)
                {
                    object scalar = DB.ExecScalar(sqlInsert);

                    if (data is IAORecordBig)
                    {
                        dynamic aoId = (IAORecordBig)(object)data;

                        aoId.Id = Convert.ToInt64(scalar);
                    }
                    else if (data is IDoc)
                        ((IDoc)(object)data).DocNo = Convert.ToInt32(scalar);
                    else
                    {
                        dynamic aoId = (IAORecord)(object)data;

                        aoId.Id = Convert.ToInt32(scalar);
                    }
                }
                else
                {
                    // Without auto-numbering, the key is already part of the insert, so nothing is
                    // read back.
                    DB.ExecNonQuery(sqlInsert);
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
                SetRecordInfoDisplay(data);
            }
            // The Create alert runs only after a successful insert.
            if (ProcessAlerts) new AlertService(AppSession).ProcessAlert(data, RecordType, RunAlertAfterEnum.Create);
            return data;
        }

        /// <summary>
        /// Converts stored dates on the entity into display values once it has been saved. The
        /// property is found by the exact name "RecordInfo" and cast to RecordInfoDetail.
        /// </summary>
        private void SetRecordInfoDisplay(T data)
        {
            PropertyInfo col = data.GetType().GetProperties().Where(p => p.Name == "RecordInfo").FirstOrDefault();
            if (col != null)
            {
                RecordInfoDetail ri = (RecordInfoDetail)col.GetValue(data, null);
                DateIntervalInfo dateFuncs = new DateIntervalInfo(AppSession);
                dateFuncs.SetDisplayDates(ri);
            }

            if (data is ISyncedDoc)
            {
                ISyncedDoc doc = (ISyncedDoc)(object)data;
                if (doc.IntegrationRef != null)
                {
                    // A sync time is converted only when one is set, so a null value stays null.
                    if (doc.IntegrationRef.SyncDateTime.HasValue)
                    {
                        doc.IntegrationRef.SyncDateTime = AppSession.GetDisplayDateTime(doc.IntegrationRef.SyncDateTime.Value);
                    }
                }
            }
        }
    }
}
