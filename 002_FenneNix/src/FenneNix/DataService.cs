/*
 * Gives generic create, read, update and delete access to one SQL table for an entity type T by
 * building SQL text from T's public properties through reflection. Save picks INSERT or UPDATE
 * from the value of the identity property, and an INSERT appends SELECT @@IDENTITY so the new key
 * can be written back onto the object. Load, Delete and the List overloads build their statements
 * from the table name and id column passed to the constructor, then run them through DBConn and
 * the DBFunc helpers. The DB connection is created lazily by GetDBConn, either from the master
 * connection setting or from the session's context. ScheduleOptions holds scheduling settings and
 * exposes the chosen moment as a compact timestamp string.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Web.Script.Serialization;
using System.Xml.Serialization;
using static FenneNix.Loggers;

namespace FenneNix
{
    internal class SQLInfo
    {
        public SQLInfo()
        {
            // Alias starts as an empty string rather than null, while the other properties keep
            // their defaults until set.
            Alias = string.Empty;
        }

        internal string Property { get; set; }
        internal string SQL { get; set; }
        internal string TableName { get; set; }
        internal string FieldName { get; set; }
        internal string Alias { get; set; }
        internal bool IsCalculatedField { get; set; }
    }

    /// <summary>
    /// Class that is used to provide the central CRUD methods for
    /// data access to the AO database from the data layer objects.
    /// Handles lists loading, record retrieval and save. 
    /// </summary>
    public class DataServiceNonFields<T>
        where T : new()
    {
        /// <summary>
        /// The table name and id column are concatenated straight into every generated statement.
        /// An empty id column makes Save treat every object as new and skip the identity read.
        /// </summary>
        private string _tablename;
        private string _IdCol;
        /// <summary>
        /// Decides in GetDBConn whether the connection comes from the master connection string or
        /// from the session.
        /// </summary>
        private bool _isMaster;

        [ScriptIgnore]
        public SessionInfo AppSession { get; set; }

        public DataServiceNonFields(SessionInfo session, string tableName, string idCol, bool isMaster = false)
        {
            _tablename = tableName;
            _IdCol = idCol;
            AppSession = session;
            _isMaster = isMaster;
        }

        /// <summary>
        /// The connection is shared by all calls on this instance, and each method creates it only
        /// when it is still null.
        /// </summary>
        internal DBConn DB { get; set; }

        /// <summary>
        /// Holds property names to leave out of both INSERT and UPDATE statements. The names are
        /// matched with an exact, case-sensitive Contains.
        /// </summary>
        public string[] ExcludeColumns { private get; set; }

        public bool IsMaster
        {
            get { return _isMaster; }
            set { _isMaster = value; }
        }

        public virtual T Save(T data)
        {
            try
            {
                if (DB == null) { GetDBConn(); }

                var id = 0;

                if (IdCol.Length > 0)
                {
                    // Convert.ToInt32 turns a null key into 0, so objects with a null key also
                    // take the insert path.
                    id = Convert.ToInt32(data.GetType().GetProperty(IdCol).GetValue(data, null));
                }

                var sql = string.Empty;

                try
                {
                    if (id == 0)
                    {
                        sql = BuildInsertStatement<T>(data, _tablename, _IdCol, ExcludeColumns);
                        // Putting SELECT @@IDENTITY in the same batch lets ExecScalar return the
                        // identity value just generated.
                        if (IdCol.Length > 0) { sql += ("\r\nSELECT @@IDENTITY"); }

                        if (IdCol.Length > 0)
                        {
                            id = Convert.ToInt32(DB.ExecScalar(sql));
                            data.GetType().GetProperty(IdCol).SetValue(data, id, null);
                        }
                        else
                        {
                            DB.ExecNonQuery(sql);
                        }
                    }
                    else
                    {
                        sql = BuildUpdateStatement(data, _tablename, _IdCol, ExcludeColumns);
                        DB.ExecNonQuery(sql);
                    }
                }
                catch (Exception ex)
                {
                    string.Format("Error on save for query - {0}: {1}", sql, ex.Message);
                    Loggers.ApplicationLogger.Error(ex, ex.Message);
                    throw;
                }
                finally
                {
                    // Runs on success and on failure, so the connection is handed back before the
                    // logged exception is rethrown.
                    DBFunc.HandleCloseConnection(DB);
                }
                return data;
            }
            catch
            {
                throw;
            }
        }

        public virtual T Load(int id)
        {
            if (DB == null)
            {
                DB = GetDBConn();
            }
            // All rows read are copied onto one new T. When nothing matches, the caller gets a T
            // with default property values rather than null.
            return this.Load<T>(DB, "select * from " + _tablename + " where " + _IdCol + " = " + id);
        }

        /// <summary>
        /// Returns true whenever the command does not throw, even if no row matched the id.
        /// </summary>
        public virtual bool Delete(int id)
        {
            if (DB == null)
            {
                GetDBConn();
            }
            try
            {
                DB.ExecNonQuery("delete from " + _tablename + " where " + _IdCol + " = " + id);
                return true;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
        }

        public virtual List<T> List()
        {
            if (DB == null) { GetDBConn(); }
            // Results come back ordered by the id column.
            return DBFunc.ListBySql<T>(DB, " select * from " + TableName + " ORDER BY " + IdCol);
        }

        /// <summary>
        /// The first filter is prefixed with WHERE and each later one with AND; two filters give
        /// "select * from T WHERE a AND b ORDER BY Id". An empty list adds no WHERE clause, so
        /// every row is returned.
        /// </summary>
        public virtual List<T> List(List<FilterField> filters)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("select * from " + TableName);

            StringBuilder filterBuilder = new StringBuilder();

            foreach (FilterField filter in filters)
            {
                if (filterBuilder.Length == 0)
                {
                    filterBuilder.AppendLine(" WHERE ");
                }
                else
                {
                    filterBuilder.AppendLine(" AND ");
                }
                filterBuilder.AppendLine(filter.BuildFilter(false, AppSession));
            }

            sb.AppendLine(filterBuilder.ToString());
            sb.AppendLine(" ORDER BY " + IdCol);

            if (DB == null) { GetDBConn(); }
            return DBFunc.ListBySql<T>(DB, sb.ToString());
        }

        /// <summary>
        /// The condition text goes in verbatim after WHERE, so the caller must pass a non-empty
        /// condition. This overload adds no ORDER BY.
        /// </summary>
        public virtual List<T> List(string filterstring)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("select * from " + TableName);
            sb.AppendLine(" WHERE ");
            sb.AppendLine(filterstring);

            if (DB == null) { GetDBConn(); }
            return DBFunc.ListBySql<T>(DB, sb.ToString());
        }

        public virtual string TableName
        {
            get { return _tablename; }
        }

        public virtual string IdCol
        {
            get { return _IdCol; }
        }

        /// <summary>
        /// When several rows match, each row overwrites the same object, so the values of the last
        /// row read are the ones kept.
        /// </summary>
        internal T0 Load<T0>(DBConn db, string sql) where T0 : new()
        {
            T0 retVal = new T0();

            SqlDataReader rdr = null;

            try
            {
                rdr = db.ExecReader(sql);
                while (rdr.Read())
                {
                    DBFunc.PopulateObjectFromDataReader<T0>(retVal, rdr);
                }
            }
            finally
            {
                if (rdr != null) { rdr.Close(); }
                DBFunc.HandleCloseConnection(db);
            }
            return retVal;
        }

        private string BuildInsertStatement<T0>(T0 obj, string tablename, string idCol, string[] excludeColumns = null)
        {
            string colStr = string.Empty;
            string valStr = string.Empty;

            // Properties marked NCExcludeFromSave, or marked on an inherited declaration, never
            // reach the statement.
            Func<PropertyInfo, bool> excludePropPredicate = p => (
                 p.GetCustomAttributes(typeof(NCExcludeFromSave), true).Count() == 0
                 );

            IEnumerable<PropertyInfo> propsToSave = obj.GetType().GetProperties(ReflectionHelper.GetFlags(false)).Where(excludePropPredicate);

            var tColl = typeof(ICollection<>);

            foreach (PropertyInfo p in propsToSave)
            {
                var proptype = p.PropertyType;

                // Read-only properties are skipped, so computed values are not written to the
                // table.
                if (!p.CanWrite)
                {
                    continue;
                }

                // Catches properties whose generic definition is assignable to ICollection<>, such
                // as ICollection<T> itself. The check below catches types that implement it.
                if (proptype.IsGenericType && tColl.IsAssignableFrom(proptype.GetGenericTypeDefinition()))
                {
                    continue;
                }

                // Skip collections
                if (proptype.GetInterfaces().Any(x => x.IsGenericType && x.GetGenericTypeDefinition() == tColl))
                {
                    continue;
                }

                // ignore the idcol on an insert
                if (idCol.ToLower() == p.Name.ToLower())
                {
                    continue;
                }

                if (excludeColumns != null && excludeColumns.Contains(p.Name))
                {
                    // skip this column
                    continue;
                }

                // The first column gets a leading space and later ones a comma, so properties Name
                // and Age produce "( Name,Age)", with the values listed in the same order.
                colStr += (colStr.Length > 0 ? "," : " ") + p.Name;
                valStr += (valStr.Length > 0 ? "," : " ") + GetFixedValue(p, p.GetValue(obj, null));
            }

            return " INSERT INTO " + tablename + " ( " + colStr + ")\r\n VALUES (" + valStr + ")";
        }

        private string BuildUpdateStatement(object obj, string tablename, string idCol, string[] excludeColumns = null)
        {
            string colStr = string.Empty;
            string whereStr = string.Empty;

            Func<PropertyInfo, bool> excludePropPredicate = p => (
                p.GetCustomAttributes(typeof(NCExcludeFromSave), true).Count() == 0
                );

            IEnumerable<PropertyInfo> propsToSave = obj.GetType().GetProperties(ReflectionHelper.GetFlags(false)).Where(excludePropPredicate);

            var tColl = typeof(ICollection<>);

            foreach (PropertyInfo p in propsToSave)
            {
                var proptype = p.PropertyType;

                if (!p.CanWrite)
                {
                    continue;
                }

                if (proptype.IsGenericType && tColl.IsAssignableFrom(proptype.GetGenericTypeDefinition()))
                {
                    continue;
                }

                // Skip collections
                if (proptype.GetInterfaces().Any(x => x.IsGenericType && x.GetGenericTypeDefinition() == tColl))
                {
                    continue;
                }

                // The key property goes into the WHERE clause instead of SET. If no property
                // matches IdCol, whereStr stays empty.
                if (idCol.ToLower() == p.Name.ToLower())
                {
                    whereStr += (whereStr.Length > 0 ? " AND " : " ") + p.Name + "=" + GetFixedValue(p, p.GetValue(obj, null));
                    continue;
                }

                if (excludeColumns != null && excludeColumns.Contains(p.Name))
                {
                    // skip this column
                    continue;
                }



                // Every other saved property is written back, so the whole row is overwritten from
                // the object's current values, nulls included.
                colStr += (colStr.Length > 0 ? "," : " ") + p.Name + "=" + GetFixedValue(p, p.GetValue(obj, null));
            }

            return "UPDATE " + tablename + " SET " + colStr + " WHERE " + whereStr;
        }

        /// <summary>
        /// Turns a property value into SQL literal text, and the order of the checks decides the
        /// format. A null becomes NULL before any type test, so a null Guid or a null bool also
        /// ends up as NULL.
        /// </summary>
        private string GetFixedValue(PropertyInfo p, object value)
        {
            if (value == null)
            {
                return "NULL";
            }

            if (p.PropertyType.IsEnum)
            {
                // Unboxing with (short) only succeeds for enums whose underlying type is short.
                return Convert.ToString((short)value);
            }

            if (p.PropertyType == typeof(string) || p.PropertyType == typeof(Nullable<Guid>) || p.PropertyType == typeof(Guid))
            {
                return DBFunc.FixString(value.ToString(), false);
            }
            else if (p.PropertyType == typeof(Nullable<int>)
                || p.PropertyType == typeof(Nullable<short>)
                || p.PropertyType == typeof(Nullable<byte>)
                || p.PropertyType == typeof(Nullable<decimal>))
            {
                return DBFunc.FixNonString(value);
            }
            else if (value.GetType().Name == typeof(DateTime).Name)
            {
                return DBFunc.FixDate(Convert.ToDateTime(value));
            }
            else if (p.PropertyType == typeof(bool) || p.PropertyType == typeof(Nullable<bool>))
            {
                if (Convert.ToString(value) == "1" || Convert.ToString(value) == "0")
                {
                    return Convert.ToString(value);
                }
                else
                {
                    // Boolean values are formatted by FixBool.
                    return DBFunc.FixBool(Convert.ToBoolean(value));
                }
            }
            else
            {
                // Anything not matched above, such as a non-nullable int or decimal, is written
                // with its plain ToString text.
                return value.ToString();
            }
        }

        /// <summary>
        /// Replaces DB on every call, and also returns it so callers can use the result directly.
        /// </summary>
        internal DBConn GetDBConn()
        {
            if (_isMaster)
            {
                this.DB = new DBConn(FenneNix.Properties.Settings.Default.MasterContr);
            }
            else
            {
                this.DB = AppSession.GetDBContext();
            }
            return this.DB;
        }

        public DataSet ExecuteStoredProcedure(string procedureName, List<SqlParameter> parameterCollection)
        {
            try
            {
                DataSet resultSet = new DataSet();

                // Always takes a fresh connection from GetDBConn instead of reusing DB.
                DBConn conn = GetDBConn();

                using (SqlCommand dataCommand = new SqlCommand(procedureName, conn.Connection))
                {
                    dataCommand.CommandType = CommandType.StoredProcedure;

                    if (parameterCollection != null && parameterCollection.Any())
                    {
                        foreach (SqlParameter parameter in parameterCollection)
                        {
                            dataCommand.Parameters.Add(parameter);
                        }
                    }
                    
                    using (SqlDataAdapter SDA = new SqlDataAdapter(dataCommand))
                    {
                        // Fill adds one table to the DataSet for each result set the procedure
                        // returns.
                        SDA.Fill(resultSet);
                    }
                }
                return resultSet;
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                throw;
            }
        }

    }

    public class ScheduleOptions
    {
        public bool EnableScheduling { get; set; }
        public FrequencyTypes FrequencyType { get; set; }
        public int FrequencyHourly { get; set; }
        public int FrequencyDaily { get; set; }
        public bool IncludeWeekends { get; set; }

        /// <summary>
        /// Returns an empty string when no moment is set. Otherwise it returns fourteen digits in
        /// the order year, month, day, 24-hour hour, minute and second, with no separators.
        /// </summary>
        public string ScheduleTime
        {
            get
            {
                if (ScheduleDateTime == null)
                {
                    return "";
                }
                return ScheduleDateTime.Value.ToString("yyyyMMddHHmmss");
            }
        }

        /// <summary>
        /// Excluded from XML serialization.
        /// </summary>
        [XmlIgnore]
        public DateTime? ScheduleDateTime { get; set; }
    }
}
