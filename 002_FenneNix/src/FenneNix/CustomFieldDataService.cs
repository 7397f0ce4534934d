/*
 * Manages user-defined fields that live as pre-created columns on record tables. Each column has
 * one row in refCustomFields, and that row's QBField value serves as the caption; a row without a
 * caption is a free slot. LoadCustomFieldSchema reads every definition once per tenant into a
 * shared cache, and the schema, SQL and copy helpers filter that cached list by table, so Save,
 * Delete and Add patch the cache after their database work. The SQL helpers turn field values into
 * comma-led fragments that callers splice after their own column lists. Delete also strips the
 * field from the saved editor and details layouts of the owning record type.
 */
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace FenneNix
{
    /// <summary>
    /// Definitions are CustomFieldDefinition records handled through the base data service; Load,
    /// Save and Delete are overridden so that cache, column type and selection lists change
    /// together.
    /// </summary>
    public class CustomFieldDataService : DataServiceAttributes<CustomFieldDefinition>
    {
        /// <summary>
        /// The base service is handed the refCustomFields table and its TableID key column.
        /// </summary>
        public CustomFieldDataService(SessionInfo session) : base(session, "refCustomFields", "TableID", RecordTypeEnum.CustomField, true)
        {

          
        }

        /// <summary>
        /// Builds name, caption and value entries for one record from an open reader. The reader's
        /// current row must carry a column named after every captioned field of the table, because
        /// each is read by fld.Name. Fields without a caption are skipped. Passing cachedFields
        /// avoids a schema lookup for each row when many rows are read.
        /// </summary>
        public List<CustomFieldData> PopulateCustomField(SqlDataReader sr, string tableName, List<CustomFieldDefinition> cachedFields = null)
        {

            var ret = new List<CustomFieldData>();
            List<CustomFieldDefinition> fields;
            if (cachedFields == null)
            {
                // With getAll false, caption-less fields are already dropped here; the caption
                // test below repeats it for a cachedFields list, which may hold any entries.
                fields = LoadCustomFieldSchema(false, tableName);

            }
            else
            {
                fields = cachedFields;
            }
            foreach (CustomFieldDefinition fld in fields)

            {

                if (fld.TableName == tableName && fld.Caption != null && fld.Caption.Length > 0)
                {
                    var rec = new CustomFieldData();

                    rec.Name = fld.Name;

                    rec.Value = DBFunc.Nlz(sr[fld.Name]);

                    rec.Caption = fld.Caption;

                    ret.Add(rec);
                }
            }

            return ret;

        }
        /// <summary>
        /// Produces the empty field set for a new record, with the same field selection as
        /// PopulateCustomField but every Value null. With getAll, fields with an empty caption are
        /// kept, though a null caption still excludes a field.
        /// </summary>
        public List<CustomFieldData> SetupCustomFields(string tableName, List<CustomFieldDefinition> cachedFields = null, bool getAll = false)
        {

            var ret = new List<CustomFieldData>();
            List<CustomFieldDefinition> fields;
            if (cachedFields == null)
            {
                fields = LoadCustomFieldSchema(getAll, tableName);

            }
            else
            {
                fields = cachedFields;
            }
            foreach (CustomFieldDefinition fld in fields)

            {

                if (fld.TableName == tableName && fld.Caption != null)
                {
                    if (getAll || fld.Caption.Length > 0)
                    {
                        var rec = new CustomFieldData();

                        rec.Name = fld.Name;

                        rec.Value = null;

                        rec.Caption = fld.Caption;

                        ret.Add(rec);
                    }
                }
            }

            return ret;

        }
        /// <summary>
        /// Emits one line per field of tableName, each starting with a comma, so the text can
        /// follow a fixed column list or SET list. For statements other than ncUPDATE, every field
        /// yields a value or NULL, which keeps positions aligned with BuildSQLFieldNamesNonUpdate
        /// built from the same schema. For ncUPDATE, only fields present in customFields produce
        /// "table.name=value" lines, and missing ones are left untouched.
        /// </summary>
        public StringBuilder BuildSQL(List<CustomFieldData> customFields, string tableName, SQLStmtTypeEnum sqlType, bool getAll = false, string[] excludeProperties = null, List<SQLParameterInfo> parameters = null)
        {
            var ret = new StringBuilder();

            // There is no cachedFields parameter here, so the cached list's order decides the
            // order of the emitted values.
            foreach (CustomFieldDefinition fld in LoadCustomFieldSchema(getAll, tableName))
            {

                if (fld.TableName == tableName)
                {
                    if (customFields == null)
                    {
                        if (sqlType != SQLStmtTypeEnum.ncUPDATE)
                            ret.AppendLine(",NULL");
                    }
                    else
                    {
                        // Entries are matched by column name; if customFields holds a name twice,
                        // only the first entry is used.
                        var fieldLookup = customFields.Where(f => f.Name == fld.Name);
                        if (fieldLookup == null || fieldLookup.Count() == 0)
                        {
                            if (sqlType != SQLStmtTypeEnum.ncUPDATE)
                                ret.AppendLine(",NULL");
                        }
                        else
                        {
                            var data = fieldLookup.FirstOrDefault();

                            var fieldValue = string.Empty;

                            // A null Value becomes the literal NULL whatever the data type.
                            if (data.Value == null)
                            {
                                fieldValue = "NULL";
                            }
                            else if (fld.DataType == DataTypeEnum.ncYesNo)
                            {
                                fieldValue = DBFunc.FixBool(Convert.ToBoolean(data.Value));
                            }
                            else if (fld.DataType == DataTypeEnum.ncDate || fld.DataType == DataTypeEnum.ncDatetime)
                            {
                                fieldValue = DBFunc.FixDate(Convert.ToDateTime(data.Value));
                            }
                            else if (fld.DataType == DataTypeEnum.ncSelect || fld.DataType == DataTypeEnum.ncString || fld.DataType == DataTypeEnum.ncMemo)
                            {
                                // Select, string and memo values go through FixString with false;
                                // when a parameters list is supplied, the value is bound instead
                                // of inlined. Example: field Custom3 holding "abc" yields the line
                                // ",@Custom3" (or ",tbl.Custom3=@Custom3" on update) and adds
                                // @Custom3 to parameters.
                                var strVal = DBFunc.FixString(data.Value.ToString(), false);
                                if (parameters != null)
                                {

                                    var param = new SQLParameterInfo() { ParameterName = "@" + data.Name, ParameterValue = strVal };
                                    fieldValue = param.ParameterName;
                                    parameters.Add(param);
                                }
                                else
                                {
                                    fieldValue = strVal;
                                }

                            }
                            else
                            {
                                // Every other data type is formatted by FixNonString.
                                fieldValue = DBFunc.FixNonString(data.Value);
                            }
                            if (sqlType != SQLStmtTypeEnum.ncUPDATE)
                                ret.AppendLine("," + fieldValue);
                            else
                            {

                                // excludeProperties entries are matched as "tableName.fieldName",
                                // and a listed field is left out of the SET list. For statements
                                // other than ncUPDATE the list is ignored, so value positions stay
                                // aligned.
                                if ((excludeProperties == null) || (excludeProperties != null && !excludeProperties.Contains(tableName + "." + data.Name)))
                                {
                                    ret.AppendLine("," + tableName + "." + data.Name + "=" + fieldValue);
                                }

                            }

                        }
                    }
                }
            }

            return ret;

        }

        /// <summary>
        /// Emits the matching column list as one ",[table].name" line per field, with tableAlias
        /// replacing the bracketed table name when it is non-empty. Given the same table, getAll
        /// and schema, the lines come in the same order as BuildSQL's values, so the two can be
        /// paired.
        /// </summary>
        public StringBuilder BuildSQLFieldNamesNonUpdate(string tableName, List<CustomFieldDefinition> cachedFields = null, bool getAll = false, string tableAlias = "")
        {
            var ret = new StringBuilder();
            List<CustomFieldDefinition> fields;
            if (cachedFields == null)
            {
                fields = LoadCustomFieldSchema(getAll, tableName);

            }
            else
            {
                fields = cachedFields;
            }


            foreach (CustomFieldDefinition fld in fields)
            {

                if (fld.TableName == tableName)
                {

                    ret.AppendLine(",[" + ((tableAlias.Length == 0) ? fld.TableName : tableAlias) + "]." + fld.Name);

                }
            }

            return ret;

        }
        /// <summary>
        /// Maps values from an object of the source table onto the target table's fields by
        /// caption. For each captioned source field, the first target field with the same caption
        /// supplies Name and Caption, and the value comes from calling GetCustomFieldValue with the
        /// source field's name. That call is bound at run time through dynamic, so source must
        /// offer the method or a RuntimeBinderException is thrown. Example: source Custom2
        /// captioned "Color" and target Custom7 captioned "Color" give an entry named Custom7
        /// holding source's Custom2 value.
        /// </summary>
        internal List<CustomFieldData> ObjectCopyOldCustomFieldToCustomFieldData(object source, string sourceTable, string targetTable, bool getAll = false)
        {
            var ret = new List<CustomFieldData>();


            // One schema call covers both tables; the inner loop picks the target-table fields out
            // of the same list.
            var sourceFlds = LoadCustomFieldSchema(getAll, sourceTable, targetTable);



            foreach (CustomFieldDefinition sourceFld in sourceFlds)
            {

                if (sourceFld.TableName == sourceTable && sourceFld.Caption.Length != 0)
                {


                    foreach (CustomFieldDefinition targetFld in sourceFlds)
                    {
                        if (targetFld.TableName == targetTable)
                        {
                            if (targetFld.TableName == targetTable && sourceFld.Caption == targetFld.Caption)
                            {
                                var rec = new CustomFieldData();

                          

                                rec.Name = targetFld.Name;

                                rec.Value = ((dynamic)source).GetCustomFieldValue(sourceFld.Name);

                                rec.Caption = targetFld.Caption;

                                ret.Add(rec);

                                // Stops at the first caption match, so duplicate captions on the
                                // target table map only to the earliest one in list order.
                                break;
                            }

                        }
                    }

                 


                }
            }

            return ret;
        }




        /// <summary>
        /// Reads the whole definition table once into the cache under a per-tenant key, with no
        /// table filter in the SQL, and answers later calls from that list. Only entries whose
        /// TableName is among tableNames are returned, so a call with no names returns an empty
        /// list. Without getAll, entries with a null or empty caption are also dropped.
        /// </summary>
        public List<CustomFieldDefinition> LoadCustomFieldSchema(bool getAll = false, params string[] tableNames)
        {

            string cacheKey = CacheManager.ConstructKey(AppSession.TenantId, RecordTypeEnum.None, "CustomFields");

            var allOnFile = (List<CustomFieldDefinition>)CacheManager.GetCache(cacheKey);
            if (allOnFile == null)
            {
                allOnFile = new List<CustomFieldDefinition>();
                // getAll reaches cfSQL, but with no table names passed no WHERE clause is added,
                // so the cache holds every field of every table regardless of the first caller's
                // flags.
                var sql = cfSQL(false, getAll);
                // The connection is closed afterwards only when this method took a new context
                // itself; a DB already set on the service is left open for its owner.
                var dbcreated = false;
                if (this.DB == null)
                {
                    this.DB = AppSession.GetDBContext();
                }
                else
                {
                    dbcreated = true;
                }

                try
                {
                    using (var sr = DB.ExecReader(sql))
                    {
                        while (sr.Read())
                        {
                            // Name is the record-table column (NCField), Caption comes from
                            // QBField, and FieldSize is read with 50 passed as its default.
                            var rec = new CustomFieldDefinition()
                            {
                                Id = DBFunc.DBInt32Value(sr, "TableID"),
                                Name = DBFunc.DBStringValue(sr, "NCField"),
                                Caption = DBFunc.DBStringValue(sr, "QBField"),
                                TableName = DBFunc.DBStringValue(sr, "TableName"),
                                DataType = (DataTypeEnum)DBFunc.DBInt16Value(sr, "NCFieldTypeID"),
                                IsRequired = DBFunc.DBBoolValue(sr, "IsRequired"),
                                FieldSize = DBFunc.DBInt16Value(sr, "FieldSize", 50)
                            };
                            allOnFile.Add(rec);
                        }
                    }
                }
                finally
                {
                    if (!dbcreated)
                    {
                        DBFunc.HandleCloseConnection(DB);
                    }
                }



                // Stored with 240 as its lifetime argument; Save, Delete and Add patch this same
                // list instead of discarding it.
                CacheManager.SetCache(cacheKey, allOnFile, 240);

            }

            // Example: with getAll false and the single name "Customer", a Customer entry
            // captioned "Color" is returned, while an uncaptioned Customer slot and every Invoice
            // entry are not.
            return allOnFile.Where(x => tableNames.Contains(x.TableName) && (getAll || !string.IsNullOrEmpty(x.Caption))).ToList();





        }

        /// <summary>
        /// Builds the definition query. With loadSelections it also left-joins each field's
        /// selection rows, which turns a select field into one row per choice. Table names, when
        /// given, are quoted through FixString into an IN list, and without getAll only rows with a
        /// QBField are kept. Example: cfSQL(false, false, "Customer") ends with a WHERE on a
        /// non-null QBField and NCTable IN the quoted name, followed by ORDER BY
        /// refCustomFields.NCTable, refCustomFields.TableId.
        /// </summary>
        private string cfSQL(bool loadSelections, bool getAll = false, params string[] tableName)
        {
            var ret = " SELECT refCustomFieldTables.*, refCustomFields.*, ";
            if (loadSelections)
            {
                ret += "refCustomFieldSelection.*,";
            }
            ret += " refNCFieldType.SQLType FROM refCustomFields INNER JOIN " +
                " refCustomFieldTables ON refCustomFields.NCTable = refCustomFieldTables.TableName INNER JOIN " +
                " refNCFieldType ON refCustomFields.NCFieldTypeID = refNCFieldType.TypeID ";
            if (loadSelections)
            {

                ret += " LEFT OUTER JOIN " +
                 " refCustomFieldSelection ON refCustomFields.NCField = refCustomFieldSelection.FieldName ";
            }

            if (tableName.Length > 0)
            {
                if (!getAll)
                {
                    ret += "  WHERE not QBField is null and   NCTable IN (";
                }
                else
                {
                    ret += " where  NCTable IN (";
                }

                var whereTable = string.Empty;

                foreach (string tbl in tableName)
                {
                    if (whereTable.Length > 0)
                    {
                        whereTable += ",";
                    }
                    whereTable += DBFunc.FixString(tbl);
                }
                ret += whereTable + ")";
            }

            ret += " ORDER BY refCustomFields.NCTable, ";
          
            if (loadSelections)
            {
                 ret += " refCustomFieldSelection.DisplayOrder,  ";
                }
            ret +=" refCustomFields.TableId";




            return ret;

        }
        /// <summary>
        /// Returns the choice names of one select field, sorted by DisplayOrder; an unknown field
        /// name gives an empty list. On a cache miss, LoadSelections reads the whole selection
        /// table, and nothing here stores that result under the key.
        /// </summary>
        public List<string> GetSelections(string fieldName)
        {

            var ret = new List<string>();

            string cacheKey = CacheManager.ConstructKey(AppSession.TenantId, RecordTypeEnum.None, "CustomFieldSelections");

            var sel = (List<CustomFieldSelection>)CacheManager.GetCache(cacheKey);
            if (sel == null)
            {
                sel = LoadSelections();
            }
            return sel.Where(x => x.FieldName == fieldName).OrderBy(z => z.DisplayOrder).Select(x => x.SelectionName).ToList();






        }

        /// <summary>
        /// Reads every row of refCustomFieldSelection through a fresh context that replaces the
        /// service's DB; the using block disposes that connection once the rows are read.
        /// </summary>
        private List<CustomFieldSelection> LoadSelections()
        {
            List<CustomFieldSelection> ret = new List<CustomFieldSelection>();
            this.DB = AppSession.GetDBContext();
            var sql = " select * from refCustomFieldSelection";
            using (DB.Connection)
            {
                using (var sr = DB.ExecReader(sql))
                {
                    while (sr.Read())
                    {
                        var rec = new CustomFieldSelection()
                        {
                            Id = DBFunc.DBInt32Value(sr, "CFSID"),
                            FieldName = DBFunc.DBStringValue(sr, "FieldName"),
                            DisplayOrder = DBFunc.DBInt32Value(sr, "DisplayOrder"),
                            IsDefault = DBFunc.DBBoolValue(sr, "IsDefault"),
                            SelectionName = DBFunc.DBStringValue(sr, "SelectionName")


                        };
                        ret.Add(rec);
                    }
                }

                return ret;
            }
        }

        /// <summary>
        /// Copies values between two in-memory field lists whose fields may belong to different
        /// tables, matching on caption. For each captioned field of targetTable, the first source
        /// entry with that caption supplies the value, and the target entry with that caption is
        /// updated, or appended, with the target field's Name. A null or empty source returns
        /// target unchanged, and a null target stays null unless at least one caption matches.
        /// Example: source [Caption "Color", Value "Red"] and target field Custom7 captioned
        /// "Color" give a target entry Custom7 = "Red".
        /// </summary>
        public List<CustomFieldData> ObjectCopyCustomFields(List<CustomFieldData> source, List<CustomFieldData> target, string sourceTable, string targetTable, bool getAll = false)
        {

            if (source == null || source.Count == 0)
            {
                return target;
            }


            // Only targetTable fields are used below; source entries are matched by caption, not
            // against sourceTable's schema.
            foreach (CustomFieldDefinition fld in LoadCustomFieldSchema(getAll, sourceTable, targetTable))
            {
                if (fld.TableName == targetTable && fld.Caption.Length != 0)
                {
                 var fieldLookup = source.Where(c => c.Caption == fld.Caption);

                    if (fieldLookup.Count() > 0)
                    {
                        if(target == null)
                        {
                            target = new List<CustomFieldData>();
                        }
                        var data = fieldLookup.FirstOrDefault();


                        var targetData = target.Where(c => c.Caption == fld.Caption).FirstOrDefault();
                        if(targetData == null)
                        {
                            targetData = new CustomFieldData();
                            target.Add(targetData);
                        }

                        targetData.Caption = fld.Caption;
                        targetData.Name = fld.Name;
                        targetData.Value = data.Value;
                    
              


                    }
                }
            }
            return target;
          }


        /// <summary>
        /// Saves a definition in one transaction, in this order: sp_ChangeFieldType when type or
        /// size changes, the row through base.Save, the selection list, then
        /// sp_UpdateRptAndListCustFldTypes. The cache is updated only after the commit, so a
        /// failure leaves cached definitions as they were, and the exception is rethrown after
        /// rollback.
        /// </summary>
        public override CustomFieldDefinition Save(CustomFieldDefinition data)
        {


            // The current definition comes from the cache through Load, before anything is
            // written.
            var orgValue = Load(data.Id);

            var strSQl = string.Empty;
            DB = AppSession.GetDBContext();
            try
            {
                DB.OpenConnection();

                DB.StartTransaction();
                int newFieldType = (int)data.DataType;

                // Url, select, memo and email are collapsed into the one code 1 on both sides, so
                // moving between them is not a type change. Example: changing memo to email with
                // the same FieldSize calls neither sp_ChangeFieldType nor, later,
                // sp_UpdateRptAndListCustFldTypes.
                if (data.DataType == DataTypeEnum.ncUrl || data.DataType == DataTypeEnum.ncSelect  || data.DataType == DataTypeEnum.ncMemo || data.DataType == DataTypeEnum.ncEmail)
                {
                    newFieldType = 1;
                }


                int origFieldType = (int)orgValue.DataType;
                if (orgValue.DataType == DataTypeEnum.ncUrl || orgValue.DataType == DataTypeEnum.ncSelect || orgValue.DataType == DataTypeEnum.ncMemo || orgValue.DataType == DataTypeEnum.ncEmail)
                {
                    origFieldType = 1;
                }

                // A size change alone also calls sp_ChangeFieldType, which is passed the new type
                // code and size.
                if (newFieldType != origFieldType || data.FieldSize != orgValue.FieldSize)
                {
                    strSQl = string.Format("exec sp_ChangeFieldType {0}, {1}, {2}, {3}", DBFunc.FixString(data.TableName), DBFunc.FixString(data.Name), newFieldType, data.FieldSize);
                    DB.ExecNonQuery(strSQl);
                }

                data = base.Save(data);

                // Any type other than select drops all stored choices for this field name; a
                // select field whose Selections is null leaves stored choices alone.
                if (data.DataType != DataTypeEnum.ncSelect)
                {
                    strSQl = "DELETE FROM refCustomFieldSelection WHERE FieldName = " + DBFunc.FixString(data.Name);
                    DB.ExecNonQuery(strSQl);
                }
                else if (data.Selections != null)
                {

                    var ret = new List<CustomFieldSelection>();


                    var existingSelections = new List<CustomFieldSelection>();
                    var deletedSelections = new List<CustomFieldSelection>();



                    var cfSelService = new CustomFieldSelectionService(this.AppSession);


                    // Reads the current choices through Load, which fills Selections from
                    // CustomFieldSelectionService when the cached definition is of select type.
                    var existingFieldDef = Load(data.Id);
                    if (existingFieldDef != null)
                    {
                        existingSelections = existingFieldDef.Selections;
                    }




                    var newS = data.Selections.Where(x => existingSelections.All(a => a.Id != x.Id)).ToList();

                    // Existing choices whose Id no longer appears in data.Selections are marked
                    // with DisplayOrder -1 and merged in, so one pass can delete them and save the
                    // rest.
                    deletedSelections = existingSelections.Where(x => data.Selections.All(a => a.Id != x.Id)).ToList();
                    deletedSelections.ForEach(s => s.DisplayOrder = -1);

                    var fusedSelections = data.Selections.Union(deletedSelections);
                    // The selection service is pointed at this service's context, so its writes go
                    // through the connection that holds the open transaction.
                    cfSelService.DB = this.DB;

                    var order = 0;
                    
                    // Kept choices are renumbered 1, 2, 3 in the order of data.Selections, and
                    // every item is first stamped with data.Name. Any item with DisplayOrder -1 is
                    // deleted, including an incoming one that already carries -1. Example:
                    // existing ids {5, 7} and incoming [5, new] delete 7, save 5 with order 1 and
                    // save the new choice with order 2.
                    foreach (var item in fusedSelections)
                    {
                        item.FieldName = data.Name;
                        if (item.DisplayOrder == -1)
                        {
                            cfSelService.Delete(item.Id);
                            
                        }
                        else
                        {
                            order++;
                            item.DisplayOrder = order;
                            cfSelService.Save(item);
                        }

                    }




                }

                // Runs only when the collapsed type code changed and SystemVariables.IsSaaS is
                // false.
                if (origFieldType != newFieldType && !FenneNix.SystemVariables.IsSaaS)
                {
                    strSQl = string.Format("exec sp_UpdateRptAndListCustFldTypes {0}", DBFunc.FixString(data.Name));
                    DB.ExecNonQuery(strSQl);
                }




                if (DB.HasTransaction)
                {
                    DB.CommitTransaction();
                }

     

                // The saved object replaces the cached entry with the same Id.
                UpdateCache(data);


                return data;

            }
            catch (Exception ex)
            {
                if (DB.HasTransaction)
                {
                    DB.RollBackTransaction();
                }
                throw ex;
            }
            finally
            {
                // Closes the connection whether the save succeeded or not.
                DBFunc.HandleCloseConnection(DB);
            }




        }
        /// <summary>
        /// Mirrors Delete in the cache. The entry keeps its Id, Name and TableName but loses its
        /// caption, required flag and choices, so it reads as a free slot again and
        /// LoadCustomFieldSchema drops it unless getAll is set. Nothing happens if the list is not
        /// cached or holds no entry with that Id.
        /// </summary>
        private void RemoveCache(int id)
        {

            string cacheKey = CacheManager.ConstructKey(AppSession.TenantId, RecordTypeEnum.None, "CustomFields");

            var cache = (List<CustomFieldDefinition>)CacheManager.GetCache(cacheKey);
            if (cache != null)
            {

              
                    var cfld = cache.Where(x => x.Id == id).FirstOrDefault();

                    if (cfld != null)
                    {
                    cfld.Caption = "";
                    cfld.IsRequired = false;
                    cfld.Selections.Clear();

                    CacheManager.SetCache(cacheKey, cache, 0);
                    }

            }



        }



        /// <summary>
        /// Replaces the cached entry that has data's Id with data itself; if none matches, data is
        /// simply appended. The entry moves to the end of the list, which changes where later
        /// schema calls and the SQL builders place it. Nothing is done when the list is not cached.
        /// </summary>
        private void UpdateCache(CustomFieldDefinition data)
        {
            string cacheKey = CacheManager.ConstructKey(AppSession.TenantId, RecordTypeEnum.None, "CustomFields");

            var cache = (List<CustomFieldDefinition>)CacheManager.GetCache(cacheKey);
            if (cache != null)
            {


                var cfld = cache.Where(x => x.Id == data.Id).FirstOrDefault();

                cache.Remove(cfld);
                cache.Add(data);






                CacheManager.SetCache(cacheKey, cache, 0);

            }



        }

        /// <summary>
        /// Serves a definition from the cache, filling the cache first through
        /// LoadCustomFieldSchema when it is absent. For a select field, the choices are fetched by
        /// FieldName on every call and assigned to the returned definition's Selections.
        /// </summary>
        public override CustomFieldDefinition Load(int id)
        {
            var all = (List<CustomFieldDefinition>)CacheManager.GetCache(CacheManager.ConstructKey(AppSession.TenantId, RecordTypeEnum.None, "CustomFields"));
            if (all == null)
            {
                LoadCustomFieldSchema();   // caches every field; it answers only those of the tables it is given
                all = (List<CustomFieldDefinition>)CacheManager.GetCache(CacheManager.ConstructKey(AppSession.TenantId, RecordTypeEnum.None, "CustomFields"));
            }

            var ret = all.Where(x => x.Id == id).FirstOrDefault();

            if (ret.DataType == DataTypeEnum.ncSelect)
            {

                var selSvc = new CustomFieldSelectionService(AppSession);
                var filters = new List<FilterField>();

                filters.Add(new FilterField() { PropertyName = "FieldName", FilterValueArray = ret.Name });

                ret.Selections = selSvc.List(filters);

            }



            return ret;



        }


        /// <summary>
        /// Frees a field slot; the column itself is kept. In one transaction the definition row
        /// loses its caption, mapping and required flag, list-field captions revert to the field
        /// name (outside SaaS), choices are deleted, and the column is blanked on the owning table.
        /// The definition is read with base.Load rather than the cached Load, and the local DB used
        /// here leaves the service's DB field untouched.
        /// </summary>
        public override bool Delete(int id)
        {

            var original = base.Load(id);
            var DB = AppSession.GetDBContext();
            string strSQL = string.Empty;
            try
            {
                DB.OpenConnection();
                DB.StartTransaction();

                strSQL = " update refCustomFields set  IsQBMapped=0, "
                    + "IsRequired=0, "
                    + "QBField=null where NCField=" + DBFunc.FixString(original.Name);

                DB.ExecNonQuery(strSQL);




                if(!FenneNix.SystemVariables.IsSaaS)
                {
                    strSQL = "update refNCListFields set Caption = " + DBFunc.FixString(original.Name) + " where [Name]=" + DBFunc.FixString(original.Name);

                    DB.ExecNonQuery(strSQL);
                }

                strSQL = "DELETE FROM refCustomFieldSelection WHERE FieldName = " + DBFunc.FixString(original.Name);
                DB.ExecNonQuery(strSQL);

                // The update has no WHERE clause, so every record loses its value: yes/no columns
                // get 0 and all other types get NULL.
                strSQL = "update " + original.TableName + " set " + original.Name + "=";


                if (original.DataType == DataTypeEnum.ncYesNo)
                {
                    strSQL += "0";
                }
                else
                {
                    strSQL += "NULL";
                }
                DB.ExecNonQuery(strSQL);

                if (DB.HasTransaction)
                {
                    DB.CommitTransaction();
                }
                // Runs after the commit and in this order because RemoveCache keeps Name and
                // TableName on the cached entry, which RemoveFromLayouts still needs when it loads
                // the field by id.
                RemoveCache(id);
                RemoveFromLayouts(id);



                return true;


            }
            catch (Exception ex)
            {

                if (DB.HasTransaction)
                {
                    DB.RollBackTransaction();
                }
                throw ex;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }


        }

        /// <summary>
        /// Removes the field's "CustomField.&lt;name&gt;" property from the stored editor and
        /// details layouts of the record type that owns its table. A layout whose Id is 0 or less
        /// is treated as not stored and is not saved back.
        /// </summary>
        private void RemoveFromLayouts(int id)
        {
            var savedLayoutService = new SavedLayoutService(AppSession);

            var Parent_Fld = Load(id);
            var HTMLPropertyName = string.Format("CustomField.{0}", Parent_Fld.Name);
            var Parent_TableName= Parent_Fld.TableName;

            var parentRecType = DataServiceHelper.GetRecordTypeForTable(Parent_TableName);



            var editorLayout = savedLayoutService.Load(parentRecType, LayoutTypeEnum.Editor);
            var detailsLayout = savedLayoutService.Load(parentRecType, LayoutTypeEnum.Details);


            if (editorLayout.Id > 0)
            {

                var sv= RemoveCustomFieldFromLayout(HTMLPropertyName, editorLayout);
                savedLayoutService.Save(sv);
            }

            if (detailsLayout.Id > 0)
            {


                var sv = RemoveCustomFieldFromLayout(HTMLPropertyName, detailsLayout);
                savedLayoutService.Save(sv);
            }


        }

        /// <summary>
        /// Deserialises the layout and walks both the top-level properties containers and the
        /// properties containers inside each property tab of a tabs container, removing every
        /// display property whose PropertyName matches. Other container kinds and deeper nesting
        /// are not searched. The result is serialised back into LayoutJson on the same object,
        /// which the caller must save.
        /// </summary>
        private SavedLayout RemoveCustomFieldFromLayout(string targetPropertyName, SavedLayout savedLayout)
        {
            var layout = JsonHelper.ToObjectAuto<List<DisplayContainer>>(savedLayout.LayoutJson);


           

            foreach (var container in layout)
            {
                if (container is PropertiesContainer)
                {
                    var propContainer = container as PropertiesContainer;
                    // The units are copied to an array first, so items can be removed from the
                    // live list while the loop runs over the copy.
                    var DisplayUnits = propContainer.DisplayUnits.ToArray();
                    foreach (DisplayUnit displayItem in DisplayUnits)
                    {
#pragma warning disable CS0184 // 'is' expression's given expression is never of the provided type
                        if (displayItem is DisplayProperty && ((DisplayProperty)displayItem).PropertyName == targetPropertyName)
#pragma warning restore CS0184 // 'is' expression's given expression is never of the provided type
                        {


                            propContainer.DisplayUnits.Remove(displayItem);
                        }
                    }

                }
                else if(container is TabsContainer)
                {

                    var tabContainer = container as TabsContainer;

                    foreach (ITabContainer tab in tabContainer.Tabs)
                    {


#pragma warning disable CS0184 // 'is' expression's given expression is never of the provided type
                        if (tab is FenneNix.PropTabContainer)
#pragma warning restore CS0184 // 'is' expression's given expression is never of the provided type
                        {
                            var pstab = (PropTabContainer)tab;





                            foreach (PropertiesContainer propContainer in (pstab).PropertiesContainers)
                            {
                                var DisplayUnits = propContainer.DisplayUnits.ToArray();
                                foreach (DisplayUnit displayItem in DisplayUnits)
                                {
#pragma warning disable CS0184 // 'is' expression's given expression is never of the provided type
                                    if (displayItem is DisplayProperty && ((DisplayProperty)displayItem).PropertyName == targetPropertyName)
#pragma warning restore CS0184 // 'is' expression's given expression is never of the provided type
                                    {


                                        propContainer.DisplayUnits.Remove(displayItem);
                                    }
                                }

                            }
                        }
                    }







                }
                 
                    
                }
               

            var json = JsonHelper.ToJSONAuto(layout);


          



            savedLayout.LayoutJson = json;
            return savedLayout;
        }







        /// <summary>
        /// Hands out the unused slot with the lowest TableID for the table, where unused means
        /// QBField is null. Nothing is written, so the slot stays free until a Save gives it a
        /// caption. The chosen definition is put back into the cache, and when no slot is left an
        /// exception carries the CustomFieldCountExceeded message.
        /// </summary>
        public CustomFieldDefinition Add(string tableName)
        {
            var DB = AppSession.GetDBContext();
            using (DB.Connection)
            {
                DB.OpenConnection();

                var sql = " select top 1 TableID from " + this.TableName + " WHERE QBField IS NULL AND NCTable = " + DBFunc.FixString(tableName) + " ORDER BY TableID ";

               


                var tableId  = DB.ExecScalar(sql);


                if (tableId != null)
                {

                    var newCf = Load(System.Convert.ToInt32(tableId));
                    UpdateCache(newCf);
                    return newCf;

                }
                else
                {
                    throw new Exception(Resources.ValidationErrors.CustomFieldCountExceeded );
                }

            }
        }
        /// <summary>
        /// Returns a two-element array, [used, unused], counting the table's definition rows with
        /// and without a QBField from one aggregate row. Example: a table with ten slots, three of
        /// them captioned, gives [3, 7].
        /// </summary>
        public int[] GetUsedAndUnsusedFieldCount(string tbl)
        {

            this.DB = AppSession.GetDBContext();
            using (this.DB.Connection)
            {
                var strSQL = string.Format("SELECT sum(case when not QBField is null then 1 else 0 end) as Used, sum(case when not QBField is null then 0 else 1 end) as Unused " +
                    " FROM {0} Where NCTable={1}", this.TableName, DBFunc.FixString(tbl));


                using (var sr = DB.ExecReader(strSQL))
                {
                    int[] counts = new int[2];
                    while (sr.Read())
                    {
                        counts[0] = DBFunc.DBInt32Value(sr, "Used");
                        counts[1] = DBFunc.DBInt32Value(sr, "Unused");


                    }
                    return counts;
                }
            }


        }
    }
}
