/*
 * Turns object property paths into SQL table and column names, then uses them to build and run
 * queries that fill instances of T. PopulateFilterFieldNames and PopulateSortFieldNames resolve
 * each FilterField or SortField PropertyName into TableName and FieldName. They do this by
 * reflecting over T and dispatching on the parent type of a nested path. AutoComplete and
 * GetDefaultFilterSQL run that resolution before building filter SQL. Load and List run SQL
 * through the shared DB context, fill objects through PopulateObjectFromDataReader, log and
 * rethrow failures, and close the reader and connection in finally. The custom-field schema is
 * cached in _custFieldSchema after its first load.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Linq;
using System.Linq.Expressions;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    /// <summary>
    /// Provides attributes and helper methods to dataservice classes
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public partial class DataServiceAttributes<T> where T : new()
    {
        /// <summary>
        /// AutoComplete
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="searchTerm"></param>
        /// <param name="numberOfRecords"></param>
        /// <returns></returns>
        /// <example>
        /// DataServiceAttributes.AutoComplete("Number","12");
        /// </example>
        public List<AutoComplete> AutoComplete(string propertyName, string searchTerm, int numberOfRecords = 5)
        {
            // Builds one Like filter on propertyName and returns up to numberOfRecords distinct,
            // non-blank values of that column, each used as both value and label.
            var results = new List<AutoComplete>();
            var filterFields = new List<FilterField>();
            var filterField = new FilterField { PropertyName = propertyName, FilterValueArray = searchTerm, FieldType = DataTypeEnum.ncString, Operator = FilterOpEnum.ncLike };
            filterFields.Add(filterField);
            var data = new T();
            var field = string.Empty;
            // Must run before TableName and FieldName are read below; until then the filter has no
            // column name to select on.
            PopulateFilterFieldNames(filterFields, data);
            // With no resolved table the column stays bare; otherwise it is qualified, e.g. table
            // "Doc" and field "Number" give "Doc.Number".
            if (string.IsNullOrEmpty(filterField.TableName))
            {
                field = filterField.FieldName;
            }
            else
            {
                field = string.Format("{0}.{1}", filterField.TableName, filterField.FieldName);
            }
            // Rows whose column is NULL or an empty string are excluded so no blank suggestion is
            // returned; the Like filter itself comes from BuildFilter.
            var filter = filterField.BuildFilter(false, AppSession, null) + " AND NOT " + field + " IS NULL AND NOT " + field + " = ''";
            var fromSql = BuildFromSQL(data);
            // Placeholder {1} is used three times, so the select list, group by and order by all
            // use the same column. Grouping on the selected column yields distinct values, sorted.
            // With the defaults: "select top 5 Doc.Number <from> where <filter> group by
            // Doc.Number order by Doc.Number".
            var sql = string.Format(" select top {0} {1} {2} where {3} group by {1} order by {1}", numberOfRecords, field, fromSql, filter, field);

            var _DB = AppSession.GetDBContext();

            try
            {
                // The using disposes the context's connection once every row has been read.
                using (_DB.Connection)
                {
                    using (SqlDataReader dr = _DB.ExecReader(sql))
                    {
                        while (dr.Read())
                        {
                            // The column is read by the bare FieldName because a selected
                            // "Table.Field" comes back under the column name alone.
                            var autoComp = new AutoComplete { value = DBFunc.DBStringValue(dr, filterField.FieldName, "") };
                            autoComp.label = autoComp.value;
                            results.Add(autoComp);
                        }
                    }
                }
            }
            catch
            {
                // Rethrows the original exception unchanged; no logging happens on this path,
                // unlike Load and List.
                throw;
            }
            return results;

        }

        /// <summary>
        /// Allows derived Data Service to define a common set of pre-processing routines to call for all record retrievals (based on any query)
        /// </summary>  
        public virtual void RunPreProcessingRoutines()
        {
        }

        /// <summary>
        /// Appends every DefaultFilters entry to existingFilter. The first entry gets " WHERE "
        /// only when existingFilter is empty; every other entry gets " AND ". Example: "" with
        /// defaults A and B gives " WHERE A AND B", while " WHERE X" gives " WHERE X AND A AND B".
        /// A non-empty existingFilter must already contain its WHERE. When DefaultFilters is null,
        /// existingFilter is returned unchanged.
        /// </summary>
        private string GetDefaultFilterSQL(string existingFilter)
        {
            var sql = "";
            if (DefaultFilters != null)
            {
                // Names are resolved against a fresh T on every call, so the defaults always carry
                // columns before BuildFilter runs.
                PopulateFilterFieldNames(DefaultFilters, new T());
                foreach (FilterField f in DefaultFilters)
                {
                    if (existingFilter.Length == 0 && sql.Length == 0)
                    {
                        sql += " WHERE ";
                    }
                    else
                    {
                        sql += " AND ";
                    }
                    sql += f.BuildFilter(false, AppSession, null);
                }
            }
            return existingFilter + sql;
        }

        /// <summary>
        /// Loads the schema once and caches it. Any later call returns the cache whatever data, p
        /// or cfTables it is given. When p is null the CustomFields property is used. If T has no
        /// such property, nothing is loaded and null is returned, and the next call tries again.
        /// </summary>
        internal List<CustomFieldDefinition> GetCustomFieldDefinitions(T data, PropertyInfo p, List<string> cfTables = null)
        {
            if (_custFieldSchema == null)
            {
                if (p == null)
                {
                    //get customfields table
                    p = data.GetType().GetProperty("CustomFields");
                }

                if (p != null)
                {
                    var cfDs = new CustomFieldDataService(AppSession);
                    //process the schema
                    if (cfTables == null)
                    {
                        //get name of custom field table
                        cfTables = GetCustomFieldTables(data, p);
                    }
                    // The table list decides which tables' definitions enter the cache, and so
                    // which ones later lookups can see.
                    _custFieldSchema = cfDs.LoadCustomFieldSchema(false, cfTables.ToArray());
                }
            }
            return _custFieldSchema;
        }

        /// <summary>
        /// Lists the tables whose custom fields belong to property p. Without NCJoinedCustomFields
        /// the list is only this service's TableName. With it, each entry of Properties adds one
        /// table, in order, keeping duplicates. Example: Properties {"this", "Customer"} gives
        /// [TableName, TableName of the NCJoinField on Customer].
        /// </summary>
        internal List<string> GetCustomFieldTables(T data, PropertyInfo p)
        {
            var cfTables = new List<string>();

            //get name of custom field table
            var custJoinAttribute = p.GetCustomAttributes(typeof(NCJoinedCustomFields), true);
            if (custJoinAttribute.Count() == 0)
            {
                cfTables.Add(TableName);
            }
            else
            {
                foreach (var v in ((NCJoinedCustomFields)custJoinAttribute.First()).Properties)
                {
                    if (v == "this")
                    {
                        cfTables.Add(TableName);
                    }
                    else
                    {
                        // Any name other than "this" must be a property of T that carries
                        // NCJoinField; otherwise GetProperty returns null or First throws.
                        var pi = data.GetType().GetProperty(v);
                        var joins = pi.GetCustomAttributes(typeof(NCJoinField), true);
                        var joinlabel = (NCJoinField)joins.First();
                        cfTables.Add(joinlabel.TableName);
                    }
                }
            }
            return cfTables;
        }

        /// <summary>
        /// Load a single object by executing the SQL string passed in
        /// <remarks>
        /// The preferred way to load is to use a FilterField to define the filter or if that doesn't support what you need to do then create an overriden "Load" method in the derived data service
        /// <example>
        /// var obj = ds.Load(new List&lt;FilterField&gt;{ new FilterField {PropertyName = "Description", FilterValue = "Staff"} });
        /// </example>
        /// </remarks>>
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        [Obsolete("Check all uses of this method. Convert them to use filter fields. Set this to private")]
        internal T Load(string filter) { var data = new T(); return Load(filter, data); }

        /// <summary>
        /// List of objects returned by executing the sql string directly on the database
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        [Obsolete("Check all uses of this method. Should avoid using this outside of DataServiceAttributes")]
        internal List<T> List(string sql)
        {
            // Runs sql exactly as given and returns one T per row; the list is empty when no rows
            // match.
            var objects = new List<T>();

            // The DB context is kept on the instance and created only when it is still null, so
            // later calls reuse it.
            if (DB == null)
            {
                DB = AppSession.GetDBContext();
            }

            SqlDataReader dr = null;

            try
            {
                dr = DB.ExecReader(sql);

                List(dr, objects);
            }
            catch (Exception e)
            {
                // The failing SQL text goes into the log message together with the exception
                // before it is rethrown.
                var message = string.Format("Error for query - {0}: {1}", sql, e.Message);

                Loggers.ApplicationLogger.Error(e, message);

                throw e;
            }
            finally
            {
                // The reader is closed in finally whether reading succeeded or threw, and only
                // then is the connection handed to HandleCloseConnection.
                if (dr != null)
                {
                    dr.Close();
                }
                DBFunc.HandleCloseConnection(DB);
            }

            // Post-list processing runs only after a successful read, once, over the complete
            // list, with the reader already closed.
            RunPostListProcedures(objects);

            return objects;
        }

        /// <summary>
        /// Reads all remaining rows, creating a new T for each. It appends to the caller's list and
        /// returns that same list.
        /// </summary>
        private List<T> List(SqlDataReader dr, List<T> list)
        {
            while (dr.Read())
            {
                var obj = new T();
                PopulateObjectFromDataReader(obj, dr);
                list.Add(obj);
            }
            return list;
        }

        /// <summary>
        /// Returns true when T's CustomFields property carries NCJoinedCustomFields. T must have a
        /// CustomFields property, or GetProperty returns null and this throws.
        /// </summary>
        internal bool HasMultipleCustomFieldTables(T data)
        {
            return data.GetType().GetProperty("CustomFields").GetCustomAttributes(typeof(NCJoinedCustomFields), true).Count() > 0;
        }

        /// <summary>
        /// Fills the given object from the first query built by BuildLoadSQL. The filter is
        /// appended with no separator, so it must carry its own leading space and clause keyword,
        /// e.g. " WHERE Id = 5".
        /// </summary>
        internal T Load(string filter, T data)
        {
            if (DB == null)
            {
                DB = AppSession.GetDBContext();
            }

            var fromSql = BuildLoadSQL(data) + filter;

            SqlDataReader dr = null;

            try
            {
                dr = DB.ExecReader(fromSql);

                // Every row is written into the same object, so with several rows the last row's
                // values overwrite earlier ones. With no rows the object comes back as passed in.
                while (dr.Read())
                {
                    PopulateObjectFromDataReader(data, dr);
                }
            }
            catch (Exception e)
            {
                var message = string.Format("Error for query - {0}: {1}", fromSql, e.Message);
                Loggers.ApplicationLogger.Error(e, message);

                throw e;
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
                DBFunc.HandleCloseConnection(DB);
            }
            return data;
        }

        /// <summary>
        /// Populate FilterField's with TableName and FieldName
        /// </summary>
        /// <param name="filters"></param>
        internal void PopulateFilterFieldNames(List<FilterField> filters, T data)
        {
            // Filters with a null or empty PropertyName are skipped and keep whatever TableName
            // and FieldName they had.
            var filterFields = filters.Where(p => p.PropertyName != null && p.PropertyName.Length > 0);
            foreach (var filter in filterFields)
            {
                SQLInfo sqlInfo = null;
                //need to handle the joins
                if (DataServiceHelper.IsNestedProperty(filter.GetPropertyNameOnly()))
                {
                    // Custom-field paths split by whether CustomFields joins several tables.
                    if (DataServiceHelper.IsCustomFieldProperty(filter.GetPropertyNameOnly()))
                    {

                        // The multi-table parser gets the whole filter, the object and
                        // _custFieldSchema. That cache stays null until GetCustomFieldDefinitions
                        // has run, so the schema should be loaded first. The single-table parser
                        // gets only the path and TableName.
                        if (HasMultipleCustomFieldTables(data))
                        {
                            sqlInfo = DataServiceHelper.ParseCustomFieldProperty(filter, data, _custFieldSchema, TableName);
                        }
                        else
                        {
                            sqlInfo = DataServiceHelper.ParseCustomFieldProperty(filter.GetPropertyNameOnly(), TableName);
                        }
                    }
                    else
                    {
                        // The parent type of the nested path drives the switch below when the
                        // first segment has no NCJoinAddressExt.
                        var objType = DataServiceHelper.GetNestedPropertyParentType(filter.GetPropertyNameOnly(), data);
                        // props[0] names a property directly on T; props[1] is the property inside
                        // it.
                        var props = filter.GetPropertyNameOnly().Split('.');
                        var firstProp = props[0];

                        var pi = data.GetType().GetProperty(firstProp);
                        var addrExt = pi.GetCustomAttributes(typeof(NCJoinAddressExt), true);
                        // When the first property carries NCJoinAddressExt, the column is resolved
                        // on addressExt.ObjectType. The table alias comes from the NCJoinField on
                        // the property named by addressExt.PropertyName. Only props[1] is
                        // examined, so any deeper segment has no effect.
                        if (addrExt.Count() > 0)
                        {
                            var addressExt = (NCJoinAddressExt)addrExt.First();
                            var joins = data.GetType().GetProperty(addressExt.PropertyName).GetCustomAttributes(typeof(NCJoinField), true);
                            var joinlabel = (NCJoinField)joins.First();
                            // The instance is created only so its type can be reflected over.
                            var obj = Activator.CreateInstance(addressExt.ObjectType);

                            //check for the propertyname
                            var secondProp = props[1];
                            //validate the 2nd property
                            var ppi = obj.GetType().GetProperty(secondProp);

                            // The column defaults to the property name and is replaced by the
                            // NCColumn Name when present. Example: "Ext.Town" with
                            // [NCColumn(Name="City")] gives FieldName "City" and TableName set to
                            // the join alias.
                            string fieldName = ppi.Name;
                            if (ppi.GetCustomAttributes(typeof(NCColumn), true).Count() > 0)
                            {
                                fieldName = ((NCColumn)ppi.GetCustomAttributes(typeof(NCColumn), true).First()).Name;
                            }
                            sqlInfo = new SQLInfo { FieldName = fieldName, TableName = joinlabel.TableAlias };
                        }
                        else
                        {
                            // Matches on the simple type name without namespace, so any class
                            // named, for example, "Person" takes the same branch.
                            switch (objType.Name)
                            {
                                // Support for generic Address parent type on nested properties
                                case "Address":
                                // Address and CustomerAddress share one parser.
                                case "CustomerAddress":
                                    sqlInfo = DataServiceHelper.ParseAddressProperty(filter.GetPropertyNameOnly(), TableName, data);
                                    break;
                                // Support for PhysicalAddress parent type on nested properties
                                case "PhysicalAddress":
                                    sqlInfo = DataServiceHelper.ParsePhysicalAddressProperty(filter.GetPropertyNameOnly(), TableName, data);
                                    break;
                                // Support for Person parent type on nested properties
                                case "Person":
                                    sqlInfo = DataServiceHelper.ParsePersonProperty(filter.GetPropertyNameOnly(), TableName, data);
                                    break;
                                // Support for RecordInfo parent type on nested properties
                                case "RecordInfoDetail":
                                    sqlInfo = DataServiceHelper.ParseRecordInfoProperty(filter.GetPropertyNameOnly(), TableName, data);
                                    break;
                                // Support for DocExternalRef parent type on nested properties
                                case "DocExternalRef":
                                    sqlInfo = DataServiceHelper.ParseDocExternalRefProperty(filter.GetPropertyNameOnly(), TableName, data);
                                    break;
                                // The ExternalRef and DependencyInfo parsers are not given
                                // TableName, so the table is forced to this service's TableName
                                // afterwards. The returned SQLInfo must not be null.
                                case "ExternalRef":
                                    sqlInfo = DataServiceHelper.ParseExternalRefProperty(filter.GetPropertyNameOnly(), data);
                                    sqlInfo.TableName = TableName;
                                    break;
                                case "DependencyInfo":
                                    sqlInfo = DataServiceHelper.ParseDependencyInfoProperty(filter.GetPropertyNameOnly(), data);
                                    sqlInfo.TableName = TableName;
                                    break;
                                // Any other parent type is treated as an entity reference into one
                                // of the root object's child collections.
                                default:
                                    //this is for entity refs.  These should be a search of one of the ROOT object's child objects
                                    //simple
                                    //DocData.SerialNumbers.SerialNumber
                                    //nested
                                    //DocData.Items.SerialNumbers.SerialNumber

                                    sqlInfo = DataServiceHelper.ParseEntityRefProperty(filter.GetPropertyNameOnly(), data);
                                    break;
                            }
                        }
                    }
                }
                else if (ReflectionHelper.IsProperty(data, filter.GetPropertyNameOnly()))
                {
                    // A plain property of T is resolved against TableName. Only this branch copies
                    // IsCalculatedField onto the filter.
                    sqlInfo = DataServiceHelper.ParseNonNestedProperty(filter.GetPropertyNameOnly(), TableName, data, AppSession);
                    filter.IsCalculatedField = sqlInfo.IsCalculatedField;
                }

                // When no branch produced a result, e.g. a non-nested name that is not a property
                // of T, the filter's existing names are left untouched.
                if (sqlInfo != null)
                {
                    filter.TableName = sqlInfo.TableName;
                    filter.FieldName = sqlInfo.FieldName;
                }

            }
        }

        /// <summary>
        /// Populate SortField's with TableName and FieldName
        /// </summary>
        /// <param name="sorts"></param>
        internal void PopulateSortFieldNames(List<SortField> sorts, T data)
        {
            // Resolves sort columns through the same branches and parsers as
            // PopulateFilterFieldNames. Sorts with an empty PropertyName are skipped.
            var sortFields = sorts.Where(p => p.PropertyName != null && p.PropertyName.Length > 0);
            foreach (var sort in sortFields)
            {
                SQLInfo sqlInfo = null;
                //need to handle the joins
                if (DataServiceHelper.IsNestedProperty(sort.GetPropertyNameOnly()))
                {
                    if (DataServiceHelper.IsCustomFieldProperty(sort.GetPropertyNameOnly()))
                    {
                        // As for filters, the multi-table path depends on _custFieldSchema having
                        // been loaded beforehand.
                        if (HasMultipleCustomFieldTables(data))
                        {
                            sqlInfo = DataServiceHelper.ParseCustomFieldProperty(sort, data, _custFieldSchema, TableName);
                        }
                        else
                        {
                            sqlInfo = DataServiceHelper.ParseCustomFieldProperty(sort.GetPropertyNameOnly(), TableName);
                        }
                    }
                    else
                    {
                        var objType = DataServiceHelper.GetNestedPropertyParentType(sort.GetPropertyNameOnly(), data);

                        var props = sort.GetPropertyNameOnly().Split('.');
                        var firstProp = props[0];

                        var pi = data.GetType().GetProperty(firstProp);
                        var addrExt = pi.GetCustomAttributes(typeof(NCJoinAddressExt), true);
                        // The NCJoinAddressExt path matches the filter version: only the second
                        // path segment is resolved, using its NCColumn name when present and the
                        // join's table alias.
                        if (addrExt.Count() > 0)
                        {
                            var addressExt = (NCJoinAddressExt)addrExt.First();
                            var joins = data.GetType().GetProperty(addressExt.PropertyName).GetCustomAttributes(typeof(NCJoinField), true);
                            var joinlabel = (NCJoinField)joins.First();
                            var obj = Activator.CreateInstance(addressExt.ObjectType);

                            //check for the propertyname
                            var secondProp = props[1];
                            //validate the 2nd property
                            var ppi = obj.GetType().GetProperty(secondProp);

                            string fieldName = ppi.Name;
                            if (ppi.GetCustomAttributes(typeof(NCColumn), true).Count() > 0)
                            {
                                fieldName = ((NCColumn)ppi.GetCustomAttributes(typeof(NCColumn), true).First()).Name;
                            }
                            sqlInfo = new SQLInfo { FieldName = fieldName, TableName = joinlabel.TableAlias };
                        }
                        else
                        {
                            // The type-name dispatch must stay in step with the filter version so
                            // that a path sorts on the same column it filters on.
                            switch (objType.Name)
                            {
                                // Support for generic Address parent type on nested properties
                                case "Address":
                                case "CustomerAddress":
                                    sqlInfo = DataServiceHelper.ParseAddressProperty(sort.GetPropertyNameOnly(), TableName, data);
                                    break;
                                // Support for PhysicalAddress parent type on nested properties
                                case "PhysicalAddress":
                                    sqlInfo = DataServiceHelper.ParsePhysicalAddressProperty(sort.GetPropertyNameOnly(), TableName, data);
                                    break;
                                // Support for Person parent type on nested properties
                                case "Person":
                                    sqlInfo = DataServiceHelper.ParsePersonProperty(sort.GetPropertyNameOnly(), TableName, data);
                                    break;
                                // Support for RecordInfo parent type on nested properties
                                case "RecordInfoDetail":
                                    sqlInfo = DataServiceHelper.ParseRecordInfoProperty(sort.GetPropertyNameOnly(), TableName, data);
                                    break;
                                // Support for DocExternalRef parent type on nested properties
                                case "DocExternalRef":
                                    sqlInfo = DataServiceHelper.ParseDocExternalRefProperty(sort.GetPropertyNameOnly(), TableName, data);
                                    break;
                                // TableName is assigned after parsing because these parsers are
                                // not passed it.
                                case "ExternalRef":
                                    sqlInfo = DataServiceHelper.ParseExternalRefProperty(sort.GetPropertyNameOnly(), data);
                                    sqlInfo.TableName = TableName;
                                    break;
                                case "DependencyInfo":
                                    sqlInfo = DataServiceHelper.ParseDependencyInfoProperty(sort.GetPropertyNameOnly(), data);
                                    sqlInfo.TableName = TableName;
                                    break;
                                default:
                                    //this is for entity refs.  These should be a search of one of the ROOT object's child objects
                                    //simple
                                    //DocData.SerialNumbers.SerialNumber
                                    //nested
                                    //DocData.Items.SerialNumbers.SerialNumber

                                    sqlInfo = DataServiceHelper.ParseEntityRefProperty(sort.GetPropertyNameOnly(), data);
                                    break;
                            }
                        }
                    }

                }
                else if (ReflectionHelper.IsProperty(data, sort.GetPropertyNameOnly()))
                {
                    // Unlike the filter version, no calculated-field flag is copied onto the sort.
                    sqlInfo = DataServiceHelper.ParseNonNestedProperty(sort.GetPropertyNameOnly(), TableName, data, AppSession);
                }

                // Unresolved sorts keep their previous TableName and FieldName.
                if (sqlInfo != null)
                {
                    sort.TableName = sqlInfo.TableName;
                    sort.FieldName = sqlInfo.FieldName;
                }
            }
        }
    }
}
