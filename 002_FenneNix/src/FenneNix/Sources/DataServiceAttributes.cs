/*
 * Provides shared persistence checks and actions for a generic data service over entity type T:
 * optimistic concurrency checking, deletion of a record with its related rows, parent and proxy
 * usage checks, uniqueness validation, in-memory filtering and paging of a document's line items,
 * and email lookup by id. Most methods create DB from AppSession when it is null and release it
 * through DBFunc.HandleCloseConnection in a finally block, so the connection is state shared
 * across calls. Delete(int) resolves the real key, loads the record, runs HasChildren and IsProxy,
 * then hands off to the internal Delete, which batches several statements into one SQL string. For
 * IDoc records, DefaultFilters are appended to the key condition as extra AND clauses.
 */
using FenneNix.Resources;
using FenneNix.Synchronization;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace FenneNix
{
    /// <summary>
    /// Data service attributes used within other data services
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public partial class DataServiceAttributes<T> where T:new()  
    {
        /// <summary>
        /// Returns true or throws, so a false result never comes back. It queries only when T has a
        /// RecordInfo property marked NCRecordInfoColumns with both CreatedDate and ModifiedDate
        /// column names set; otherwise it returns true at once.
        /// </summary>
        private bool CheckConcurrency(T data)
        {
            if (DB == null)
            {
                DB = AppSession.GetDBContext();
            }
            PropertyInfo pinfo = data.GetType().GetProperty("RecordInfo");


            if (pinfo != null)
            {
                
                RecordInfoDetail  recinfo = (RecordInfoDetail)pinfo.GetValue(data, null);
                object[] mapping = pinfo.GetCustomAttributes(typeof(NCRecordInfoColumns), true);
                if(mapping.Count() != 0)
                {
                    NCRecordInfoColumns colinfo = (NCRecordInfoColumns)mapping.First();
                    if(colinfo.CreatedDate.Length != 0 && colinfo.ModifiedDate.Length != 0) {
                        // The key comes from IAORecord, then IAORecordBig, and otherwise from
                        // IDoc.DocNo; a type that implements none of these throws
                        // InvalidCastException at the IDoc cast.
                        long id = 0;

                        if((data is IAORecord))
                        {
                            id = (data as IAORecord).Id;
                        }else if((data is IAORecordBig))
                        {
                            id = (data as IAORecordBig).Id;
                        }
                        else {
                            id = ((IDoc)(object)data).DocNo;
                        }


                        // Placeholders: {0} modified-date column, {1} text from BuildFromSQL
                        // (placed straight after the column, so it supplies the FROM part), {2}
                        // table, {3} id column, {4} key. With table Orders, IdCol Id, column
                        // ModDate and key 42 this gives "select TOP 1 [Orders].[ModDate] ... where
                        // [Orders].[Id] = 42".
                        string sql = string.Format("select TOP 1 [{2}].[{0}] {1} where [{2}].[{3}] = {4} ", colinfo.ModifiedDate, BuildFromSQL(data) , TableName, IdCol, id);
                        if (data is IDoc)
                        {
                            if(DefaultFilters != null)
                            {
                                // PopulateFilterFieldNames runs on the filters with this record
                                // before each filter is rendered by BuildFilter(false, AppSession)
                                // and joined with AND.
                                PopulateFilterFieldNames(DefaultFilters, data);
                                foreach(var filter in DefaultFilters)
                                {
                                    sql += " AND ";
                                    sql += filter.BuildFilter(false, AppSession);
                                }
                            }
                        }

                        try
                        {
                            object res = DB.ExecScalar(sql);
                            // A null or DBNull result (no row, or no stored date) counts as no
                            // conflict, as does a record with no ModifiedDate of its own.
                            if (res != DBNull.Value && res != null)
                            {
                                if (recinfo.ModifiedDate.HasValue)
                                {
                                    // The stored date goes through GetDisplayDateTime before
                                    // comparison. Only a stored value at least one minute newer
                                    // fails: stored 10:05:30 against 10:04:00 gives 1.5 minutes
                                    // and throws; stored 10:04:40 gives about 0.67 and passes; an
                                    // older stored value is negative and passes.
                                    if ((AppSession.GetDisplayDateTime(Convert.ToDateTime(res)) - recinfo.ModifiedDate.Value).TotalMinutes >= 1)
                                    {
                                        throw new Exception(ValidationErrors.Concurrency);
                                    }

                                }

                            }

                            return true;
                        }
                        catch
                        {
                            throw;
                        }
                        finally
                        {
                            DBFunc.HandleCloseConnection(DB);
                        }
                    }
                }
            }

            return true;
        }



        /// <summary>
        /// Generic delete method to delete entity by Id.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns></returns>
        public virtual bool Delete(int id)
        {

            // realId starts as id. For WorkOrder and Disassembly the id is mapped through
            // WorkOrderHelper.GetDocNo to a DocNo, which is used for loading and for record
            // history, while the unmapped id still drives the SQL delete and the proxy check.
            int realId = id;
            if(_recordType == RecordTypeEnum.WorkOrder || _recordType == RecordTypeEnum.Disassembly)
            {
                var d = WorkOrderHelper.GetDocNo(this.AppSession, id);
                realId = d.DocNo;
                
                
            }
            // Loaded as dynamic, so the later type checks and the call to Delete(data, id, realId)
            // bind to the runtime type.
            dynamic data = this.Load(realId);



            // check if the entity is used as parent by other records
            if(data is AOComplexSyncedEntity)
            {
               
                // Any record whose FullName places it directly under this one blocks the delete.
                if (this.HasChildren(data.FullName))
                {
                    throw new ParentComplexEntityException(ValidationErrors.ParentIsUsedInChildren, RecordType);
                    
                }
            }

            // check if value is a proxy value
            if(IsProxy(id) &&  data is Item && ((Item)data).ItemGroupRef.Id != SystemConsts.StyleItemGroupId)
            {
                // Reached only when some ProxyRef join table references id and the record is an
                // Item outside the style item group; items in that group may still be deleted
                // while referenced.
                throw new ProxyOfARecordException(ValidationErrors.FieldIsProxyForRecord, RecordType);
            }

            return this.Delete(data, id, realId);

        }


        internal bool Delete(dynamic data, int id, int realId)
        {
            // if this is accounting record, check accounting settings before. 
            if (data is AOSyncedEntity)
            {
                // The accounting check applies only when settings exist and the record is already
                // synced; unsynced records and sessions without settings skip it.
                var accParam = this.AppSession.GetAccountingSettings();
                if (accParam != null)
                {
                    if (((AOSyncedEntity)data).IntegrationRef.IsSynced)
                    {
                        if (!accParam.CanDelete(this.RecordType))
                        {
                            throw new Exception(ValidationErrors.CannotDeleteDueToAccountingRestriction);
                        }
                    }
                }

            }


            // The base statement removes the row by id (not realId); for IDoc records
            // DefaultFilters narrow it further with AND.
            string sql = "delete from [" + _tablename + "] where " + _IdCol + " = " + id;
            if (data is IDoc)
            {

                if (this.DefaultFilters != null)
                {
                    PopulateFilterFieldNames(this.DefaultFilters, data);
                    foreach (var filter in this.DefaultFilters)
                    {

                        sql += " AND ";
                        sql += filter.BuildFilter(false, this.AppSession);
                    }
                }

            }

            if (DB == null)
            {
                DB = AppSession.GetDBContext();
            }
            // recordType stays 0 for an AOEntity that is not an AOSyncedEntity, so its attachment
            // delete at the else branch targets TranType 0.
            short recordType = 0;

            if (data is IDoc)
            {
                // Documents link activities through RelatedToDocTypeId/RelatedToDocId, whereas
                // synced entities use RelatedToTypeId/RelatedToId.
                recordType = (short)((IDoc)data).TranType;
                string sqlScript = ";delete from Activity where RelatedToDocTypeId = " + recordType + " and RelatedToDocId=" + id;
                sqlScript += ";delete from Attachment where TranType = " + recordType + " and EntityID=" + id + "";
                sql += sqlScript;
            }
            else if (data is AOEntity)
            {
                if (data is AOSyncedEntity)
                {
                    recordType = (short)this.RecordType;
                    string sqlScript = ";delete from Activity where RelatedToTypeId = " + recordType + " and RelatedToId=" + id;

                    sql += sqlScript;
                }


                if(data is Item)
                {
                    // Item attachments are removed for every TranType from 100 to 119 rather than
                    // a single type.
                    sql += ";delete from Attachment where TranType >=100 and TranType <120 and EntityID=" + id + "";
                }
                else
                {
                    sql += ";delete from Attachment where TranType = " + recordType + " and EntityID=" + id + "";
                }
            }

            try
            {
                // The semicolon-joined statements run in one ExecNonQuery call; history removal
                // and sync queueing follow only if it succeeds.
                DB.ExecNonQuery(sql);
                // The history service shares this.DB so its work runs on the same connection
                // before the finally block closes it.
                RecordHistoryService rs = new RecordHistoryService(this.AppSession) { DB = this.DB };
                rs.Delete(RecordType, realId);
                // Prepare Queue data for this incase it is syncedentity;
                SyncQueueService syncservice  =  new SyncQueueService(this.AppSession);
                syncservice.DB = this.DB;
                // IDoc is tested first, so a document is queued through the IDoc overload even if
                // it is also an AOSyncedEntity.
                if(data is IDoc)
                {
                  IDoc doc = (IDoc)data;
                    syncservice.AddToSyncQForDeletion(doc);
                }
                else if(data is AOSyncedEntity)
                {
                    syncservice.AddToSyncQForDeletion(data, this.RecordType);
                }
                
                return true;
            }
            catch
            {
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }

           
        }

        /// <summary>
        /// Check the parent is used by other records(child).
        /// </summary>
        /// <param name="parentFullName">Full name of the parent.</param>
        /// <returns></returns>
        /// <exception cref="System.Exception"></exception>
        public bool HasChildren(string parentFullName)
        {
            if(DB == null)
            {
                DB = AppSession.GetDBContext();
            }
            try
            {
                DB.OpenConnection();
                // A direct child's FullName is the parent FullName plus ":" plus its Name, so
                // removing Name leaves "Parent:". With parent "Tools", child FullName "Tools:Saw"
                // and Name "Saw", REPLACE yields "Tools:" and matches; a grandchild
                // "Tools:Saw:Blade" yields "Tools:Saw:" and does not.
                string likeParentName = parentFullName + ":";
                string sql = "Select count(*) From " + this.TableName + " WHERE (REPLACE(FullName,[Name],'') = " + DBFunc.FixString(likeParentName, false) +")";
                // Any nonzero count means at least one child exists.
                return Convert.ToInt32(DB.ExecScalar(sql)) != 0;
            }
            catch
            {
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
        }

        /// <summary>
        /// checks if this id is proxy for some other reference.
        /// </summary>
        /// <param name="id">Id of the record to check for any possible use in proxy ref</param>
        /// <returns></returns>
        /// <exception cref="System.Exception"></exception>
        public bool IsProxy(int id)
        {
            // A fresh T is built only to test the runtime type; types that are not
            // AOComplexSyncedEntity, or have no ProxyRef property, return false without a query.
            T data = new T();
            int count = 0;
            if (data is AOComplexSyncedEntity)
            {
                PropertyInfo pinfo = data.GetType().GetProperty("ProxyRef");
                if (pinfo != null)
                {
                    NCJoinField mapping = (NCJoinField)pinfo.GetCustomAttributes(typeof(NCJoinField), true).FirstOrDefault();

                    if (DB == null)
                    {
                        DB = AppSession.GetDBContext();
                    }
                    try
                    {
                        DB.OpenConnection();
                        // Counts rows in the NCJoinField table whose ForeignKey column equals id;
                        // one row is enough to mark the record as a proxy target.
                        string sql = "Select count(*) From [" + mapping.TableName + "] where " + mapping.ForeignKey + " = " + id;
                        count = Convert.ToInt32(DB.ExecScalar(sql));
                    }
                    catch
                    {
                        throw;
                    }
                    finally
                    {
                        DBFunc.HandleCloseConnection(DB);
                    }

                }
            }
            return count > 0;
        }

        /// <summary>
        /// Exists the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        public bool Exists(T data)
        {
            // A nonzero Id means the record is already stored; a T that is not an AOEntity throws
            // InvalidCastException here.
            return ((AOEntity)(object)data).Id != 0;
        }

        /// <summary>
        /// runs based on save mode local to this service.
        /// </summary>
        /// <param name="functionName">The function name.</param>
        /// <returns></returns>
        internal virtual bool RunSaveSubFunc(string functionName = "")
        {
            
            // Only Normal save mode allows sub-functions here; functionName does not affect the
            // result in this base version.
            if (SaveMode == SaveModeEnum.Normal  )
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Loads selections as a JSON string for given entity. 
        /// </summary>
        /// <param name="Data">Document or item</param>
        /// <returns></returns>
        public virtual string LoadSelectionsJson(T Data)
        {

            // The base version has no selections and returns an empty string; derived services
            // return their own JSON.
            return "";
        }

        /// <summary>
        /// Validates entity for unique name
        /// </summary>
        /// <param name="data">Document or line item</param>
        /// <param name="id">Id of the record</param>
        /// <param name="dataText">Option parameter, text of the unique property</param>
        public virtual void Unique(T data, int id, string dataText = "")
        {

            if (data is AOEntity)
            {
                
                // The NCDisplayHint on the type names the property whose text must be unique;
                // without the hint, or without that property, no check is made.
                NCDisplayHint attr = (NCDisplayHint)DataServiceHelper.GetObjectAttribute(data, "", typeof(NCDisplayHint));
                
                if(attr != null)
                {
                    string prop = attr.TextProperty;
                    // propName is the localized label shown in the uniqueness error message.
                    string propName = ReflectionHelper.GetResourceString(prop, typeof(Resources.PropertyNames));
                    PropertyInfo pinfo = data.GetType().GetProperty(prop);
                    if(pinfo != null)
                    {
                        // A non-empty dataText takes precedence over the property's current value.
                        object val = (dataText.Length > 0 ?  dataText : pinfo.GetValue(data, null)) ;
                  
                        if(val != null)
                        {
                            // clientCon marks a connection the caller already had open, so the
                            // finally block leaves it open for the caller.
                            bool clientCon = false;
                            if (DB == null)
                            {
                                DB = AppSession.GetDBContext();
                            }else
                            {
                                if (DB.InternalConnection.State != ConnectionState.Closed)
                                {
                                    clientCon = true;
                                }
                            }
                            // The id column defaults to "Id" and is read from the Id property's
                            // NCColumn only for an existing record (id > 0).
                            string idprop = "Id";
                            if(id > 0)
                            {
                                NCColumn idAttr = (NCColumn)DataServiceHelper.GetObjectAttribute(data, "Id", typeof(NCColumn));
                                if(idAttr != null)
                                {
                                    idprop = idAttr.Name;
                                }
                            }


                            NCColumn attrVal = (NCColumn)DataServiceHelper.GetObjectAttribute(pinfo, "", typeof(NCColumn));
                            if(attrVal != null)
                            {
                                // The SQL uses the mapped column name when the property has an
                                // NCColumn, not the property name.
                                prop = attrVal.Name;
                            }
                            
                            // The parent reference filter limits the uniqueness check to records
                            // under the same parent, as BuildUniqueSql applies it.
                            string filter = DataServiceHelper.GetParentReferenceFilter(data); 
                            int count = 0;
                            try
                            { 
                                count = Convert.ToInt32(DB.ExecScalar(BuildUniqueSql(DBFunc.FixString(val.ToString(), false), prop, idprop, id, filter)));
                            }catch
                            {
                                throw;
                            }
                            finally
                            {
                                if (!clientCon)
                                {
                                    DBFunc.HandleCloseConnection(DB);
                                }
                            }

                            // Any other matching row means the text is already taken.
                            if (count > 0)
                            {
                                throw new UniqueEntityException(string.Format(ValidationErrors.Unique, propName));
                            }
                        }
                        else
                        {
                            // A null value is reported as a uniqueness failure too, so an entity
                            // without text cannot pass.
                            throw new UniqueEntityException(string.Format(ValidationErrors.Unique, propName));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// children data service can override this and have same code
        /// </summary>
        /// <param name="data"></param>
        public virtual void PrepareDataBeforeSaveOnImport(T data, CsvRow csvrow = null, List<CSVColumnMap> csvcolumnmaps = null, List<CsvColumn> csvcolumns = null)
        {

        }
        /// <summary>
        /// children data service can override this and have same code
        /// </summary>
        /// <param name="data"></param>
        public virtual void PrepareDataBeforeImport(T data)
        {

        }
        /// <summary>
        /// children data service can override this and have same code
        /// </summary>
        /// <param name="doc">The doc.</param>
        /// <param name="paging">The paging.</param>
        /// <param name="filter">The filter.</param>
        /// <returns></returns>
        public virtual IEnumerable<LineItem> GetListWithPaging(dynamic doc, Paging paging, Filter filter = null)
        {
            // Lines are copied into a list so each filter field can narrow it in turn.
            List<LineItem> lines = ((IEnumerable<LineItem>)doc.LineItems).ToList();

            Func<dynamic, string, bool> operatorCompare = null;

            // Hidden filter fields are skipped; each visible field narrows the lines left by the
            // previous one.
            foreach (FilterField field in (filter == null ? Enumerable.Empty<FilterField>() : filter.Fields.Where(x => !x.IsHidden)))
            {
                // get appropriate delegate
                operatorCompare = DataServiceHelper.GetFilterOperatorDelegate(field.Operator, field.FieldType);
                // The lambda captures operatorCompare, but ToList runs inside each iteration, so
                // it uses the delegate for the current field. A line is kept when any of its
                // properties matches.
                lines = lines.Where(x => x.GetType().GetProperties().Where(y => {

                    // For a nested name such as "Ref.Name", only the first two segments are used:
                    // the top property is read, then its sub-property is compared.
                    if (DataServiceHelper.IsNestedProperty(field.PropertyName))
                    {
                        var split = field.PropertyName.Split('.');

                        if (y.Name == split[0] && y.PropertyType != null)
                        {
                            var subprop = y.GetValue(x, null);
                            // A null sub-object excludes the line for that field.
                            if (subprop == null)
                                return false;

                            PropertyInfo subpropinfo = y.PropertyType.GetProperty(split[1]);
                            if (subpropinfo != null)
                            {
                                return operatorCompare(subpropinfo.GetValue(subprop, null), field.FilterValueArray);
                            }

                        }

                        return false;
                    }
                    else
                    {
                        return y.Name == field.PropertyName && operatorCompare(y.GetValue(x, null), field.FilterValueArray);
                    }

                }
                ).Count() > 0).ToList();
            }


            // TotalRecords counts the lines left after filtering, not all lines.
            paging.TotalRecords = lines.Count();
            // When the filter has any fields, even hidden ones, paging resets to page 1 with
            // 100000 rows per page so all filtered lines come back together.
            if (filter != null && filter.Fields.Count > 0)
            { // we just apply filter and return single page with filter data.
                paging.PageNumber = 1;
                paging.RecordsPerPage = 100000; // all data.
            }
            // Page 3 at 20 per page skips 40 lines and takes the next 20.
            return lines.Skip((paging.PageNumber - 1) * paging.RecordsPerPage).Take(paging.RecordsPerPage);

        }
        /// <summary>
        /// updates the paging for last line.
        /// </summary>
        /// <param name="doc">The doc.</param>
        /// <param name="paging">The paging.</param>
        /// <param name="filter">The filter.</param>
        public virtual void UpdatePagingForLastLine(dynamic doc, Paging paging, Filter filter = null)
        {
            // TotalRecords is updated from the line count first, then the page moves to the one
            // NumberOfPages reports, so the last line is shown.
            paging.TotalRecords = doc.LineItems.Count;
            paging.PageNumber = paging.NumberOfPages;
        }


        /// <summary>
        /// Gets the custom field definitions.
        /// </summary>
        /// <returns></returns>
        public List<CustomFieldDefinition> GetCustomFieldDefinitions()
        {
            // A new T instance with a null second argument is passed to the overload that reads
            // the definitions.
            T data = new T();
             
            return GetCustomFieldDefinitions(data, null);
        }
        /// <summary>
        /// Gets the custom field tables used for data service.
        /// </summary>
        /// <returns></returns>
        public List<string> GetCustomFieldTables()
        {
            List<string> list = new List<string>();
            T data = new T();
            // The result is an empty list when T has no CustomFields property.
            PropertyInfo pinfo = data.GetType().GetProperty("CustomFields");
            if(pinfo != null)
            {
                list = GetCustomFieldTables(data, pinfo);
            }

            return list;
        }

        /// <summary>
        /// gets the email ids by identifier list.
        /// </summary>
        /// <param name="ids">The ids.</param>
        /// <returns></returns>
        public virtual List<string> GetEmailsByIds(List<int> ids)
        {
            List<string> list = new List<string>();
            if (DB == null)
            {
                DB = AppSession.GetDBContext();

            }

            try
            {
               
                // The ids are joined into the IN list, e.g. [3, 7, 9] becomes "IN (3,7,9)".
                string idList = string.Join(",", ids);
                string sql = string.Format("SELECT Email FROM [{0}] WHERE [{0}].{1} IN ({2})", TableName, IdCol, idList);
                using (SqlDataReader reader = DB.ExecReader(sql))
                {

                    while (reader.Read())
                    {
                        var val = DBFunc.DBStringValue(reader, "Email");
                        // Blank emails are skipped, so the result can be shorter than ids.
                        if(val.Length > 0)
                        {
                            list.Add(val);
                        }
                    }

                    // Returning inside the using block disposes the reader before the finally
                    // block closes the connection.
                    return list;
                }
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
        }
    }
}
