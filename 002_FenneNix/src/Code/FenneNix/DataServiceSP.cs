/*
 * Loads lists of T by executing a named stored procedure and mapping its result sets onto new T
 * instances by reflection. PagedList and List both build an EXEC statement: BuildFilters turns
 * each filter field whose property carries an NCSPColumn with a FilterParam into a named
 * parameter, and page parameters are appended after it. The procedure's first result set carries
 * TotalRecords and its second carries the rows; PopulateObjectFromDataReader fills each writable
 * property, building EntityRef values from NCSPJoinedColumn id and name columns. Both list methods
 * log and rethrow on failure, close the connection in finally, and pass the filter list to
 * RemoveHiddenFilters only after a successful read.
 */
using static FenneNix.Loggers;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Web.Script.Serialization;

namespace FenneNix
{
    public class DataServiceSP<T> where T : new()
    {
        private RecordTypeEnum _recordType;

        [ScriptIgnore]
        public SessionInfo AppSession { get; set; }
        /// <summary>
        /// Stored procedure name, placed verbatim after EXEC in every statement built here.
        /// </summary>
        private string _spName = string.Empty;

        public DataServiceSP(SessionInfo session, string spName, RecordTypeEnum recordType)
        {
            AppSession = session;
            _spName = spName;
            _recordType = recordType;
        }

        public List<FilterField> DefaultFilters { get; set; }

        public virtual List<T> PagedList(Filter filter, Sort sort, Paging paging)
        {
            List<T> u = new List<T>();
            DBConn dc = AppSession.GetDBContext();
            SqlDataReader dr = null;
            string sql = "EXEC " + _spName + " ";
            try
            {
                string filterParams = BuildFilters(new T(), filter);
                // The comma is added only when filter parameters exist, so the page parameters
                // follow them as further named arguments.
                sql += filterParams + (filterParams.Length != 0 ? "," : "") + "@Page = " + paging.PageNumber + ", @RecsPerPage=" + paging.RecordsPerPage;
                dr = dc.ExecReader(sql);
                while (dr.Read())
                {
                    paging.TotalRecords = DBFunc.DBInt32Value(dr, "TotalRecords", 0);
                }
                // Moves to the second result set; the rows read above come from the first.
                dr.NextResult();
                while (dr.Read())
                {
                    T o = new T();
                    PopulateObjectFromDataReader(o, dr);
                    u.Add(o);
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, string.Format("Exception encountered for sql - {0}: {1}", ex.Message, sql));
                throw ex;
            }
            finally
            {
                // dr stays null if building the filters or executing failed, hence the check
                // before closing.
                if (dr != null)
                    dr.Close();
                DBFunc.HandleCloseConnection(dc);
            }

            // Reached only on success because the catch rethrows. filter.Fields is handed to
            // RemoveHiddenFilters only after the query was built from it.
            DataServiceHelper.RemoveHiddenFilters(filter.Fields);
            return u;
        }

        /// <summary>
        /// Builds a comma-separated parameter list from the filter fields. A field is used only
        /// when its property has an NCSPColumn with a non-empty FilterParam; for a dotted path such
        /// as "ItemRef.Name", that property is the first segment, "ItemRef". Each used field has
        /// its FieldName overwritten with that parameter name before BuildFilter(true, ...) renders
        /// it, and all other fields add nothing.
        /// </summary>
        internal string BuildFilters(T data, Filter filter)
        {
            string filters = string.Empty;
            foreach (FilterField f in filter.Fields)
            {
                string propertyName = string.Empty;
                //Properties with nested props need to be handled differently
                if (DataServiceHelper.IsNestedProperty(f.PropertyName))
                {
                    string[] split = f.PropertyName.Split('.');
                    propertyName = split[0];
                }
                else
                {
                    propertyName = f.PropertyName;
                }
                PropertyInfo p = data.GetType().GetProperty(propertyName);
                if (p.GetCustomAttributes(typeof(NCSPColumn), true).Count() != 0)
                {
                    NCSPColumn att = (NCSPColumn)p.GetCustomAttributes(typeof(NCSPColumn), true).First();
                    if (att.FilterParam.Length != 0)
                    {
                        // Use filter as stored procedure parameter name
                        f.FieldName = att.FilterParam;
                        if (filters.Length != 0)
                            filters += ",";
                        filters += f.BuildFilter(true, AppSession);
                    }
                }
            }
            return filters;
        }

        /// <summary>
        /// Unpaged variant that requests page 1 with 100000000 records per page, so the whole
        /// result comes back as one page. It skips the first result set without reading
        /// TotalRecords and maps only the second. The reader is disposed by using, and the
        /// connection is closed in finally.
        /// </summary>
        public List<T> List(List<FilterField> filters)
        {
            List<T> u = new List<T>();
            DBConn dc = AppSession.GetDBContext();
            string sql = "EXEC " + _spName + " ";
            try
            {
                string filterParams = BuildFilters(new T(), new Filter() { Fields = filters });
                sql += filterParams + (filterParams.Length != 0 ? "," : "") + "@Page = " + 1 + ", @RecsPerPage=" + 100000000;
                using (SqlDataReader dr = dc.ExecReader(sql))
                {
                    dr.NextResult();
                    while (dr.Read())
                    {
                        T o = new T();
                        PopulateObjectFromDataReader(o, dr);
                        u.Add(o);
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, string.Format("Exception encountered for sql - {0}: {1}", ex.Message, sql));
                throw ex;
            }
            finally
            {
                DBFunc.HandleCloseConnection(dc);
            }

            // Runs only when no exception was thrown, after the caller's list has been used to
            // build the parameters.
            DataServiceHelper.RemoveHiddenFilters(filters);
            return u;
        }

        /// <summary>
        /// Fills every writable property of data from the current reader row and returns the same
        /// object. An EntityRef property takes its id and name from the columns named by its
        /// NCSPJoinedColumn attribute, and is set only when the id reads as non-zero; an id of 0
        /// leaves the property unchanged. All other properties are set from
        /// DBFunc.GetPropertyValueFromDataReader.
        /// </summary>
        internal T1 PopulateObjectFromDataReader<T1>(T1 data, SqlDataReader dr)
        {
            PropertyInfo[] props = data.GetType().GetProperties(ReflectionHelper.GetFlags(false));
            foreach (PropertyInfo p in props)
            {
                if (p.CanWrite)
                {
                    if (p.PropertyType == typeof(EntityRef))
                    {
                        NCSPJoinedColumn att = (NCSPJoinedColumn)p.GetCustomAttributes(typeof(NCSPJoinedColumn), true).First();
                        EntityRef o = new EntityRef();
                        o.Id = DBFunc.DBInt32Value(dr, att.IdCol, 0);
                        o.Name = DBFunc.DBStringValue(dr, att.NameCol, "");
                        if (o.Id != 0)
                        {
                            p.SetValue(data, o, null);
                        }
                    }
                    else
                    {
                        dynamic o = DBFunc.GetPropertyValueFromDataReader(data, p, dr);
                        p.SetValue(data, o, null);
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// Returns null rather than an empty list, so callers must check for null.
        /// </summary>
        public List<CustomFieldDefinition> GetCustomFieldDefinitions()
        {
            return null;
        }
    }
}
