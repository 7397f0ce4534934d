using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace FenneNix
{
    /// <summary>
    /// SQL Server literals for the statements the services build (Fix*), typed readers of SqlDataReader columns (DB*Value)
    /// and small data helpers.
    /// </summary>
    public static partial class DBFunc
    {
        public const string Null = "NULL";

        #region SQL literals

        /// <summary>A string as an N'...' literal, quotes doubled; null (and empty when emptyAsNull) as NULL.</summary>
        public static string FixString(string value, bool emptyAsNull = true)
        {
            if (value == null || (emptyAsNull && value.Length == 0))
                return Null;
            return "N'" + value.Replace("'", "''") + "'";
        }

        /// <summary>A date as an ISO 8601 literal that SQL Server reads the same under every language setting.</summary>
        public static string FixDate(DateTime value)
        {
            return "'" + value.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture) + "'";
        }

        public static string FixDateN(DateTime? value)
        {
            return value.HasValue ? FixDate(value.Value) : Null;
        }

        public static string FixBool(bool value)
        {
            return value ? "1" : "0";
        }

        /// <summary>A number (or any non-string value) in invariant culture; null as NULL.</summary>
        public static string FixNonString(object value)
        {
            if (value == null || value is DBNull)
                return Null;
            if (value is bool)
                return FixBool((bool)value);
            if (value is Enum)
                return Convert.ToInt64(value).ToString(CultureInfo.InvariantCulture);
            var formattable = value as IFormattable;
            return formattable != null ? formattable.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
        }

        /// <summary>The id of an entity reference; NULL when there is none.</summary>
        public static string FixEntityRef(EntityRef value)
        {
            return value == null || value.Id == 0 ? Null : value.Id.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>A null or DBNull value as the replacement (empty string by default).</summary>
        public static object Nlz(object value, object replacement = null)
        {
            return value == null || value is DBNull ? (replacement ?? string.Empty) : value;
        }

        #endregion

        #region Readers

        private static object ColumnValue(IDataRecord dr, string column)
        {
            int ordinal;
            try
            {
                ordinal = dr.GetOrdinal(column);
            }
            catch (IndexOutOfRangeException)
            {
                return null;
            }
            object value = dr.GetValue(ordinal);
            return value is DBNull ? null : value;
        }

        public static bool HasColumn(this IDataRecord dr, string column)
        {
            for (int i = 0; i < dr.FieldCount; i++)
                if (string.Equals(dr.GetName(i), column, StringComparison.OrdinalIgnoreCase))
                    return true;
            return false;
        }

        public static int DBInt32Value(this SqlDataReader dr, string column, int defaultValue = 0)
        {
            object v = ColumnValue(dr, column);
            return v == null ? defaultValue : Convert.ToInt32(v, CultureInfo.InvariantCulture);
        }

        public static int DBInt32Value(string value)
        {
            int i;
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : 0;
        }

        public static int? DBInt32ValueN(this SqlDataReader dr, string column, int? defaultValue = null)
        {
            object v = ColumnValue(dr, column);
            return v == null ? defaultValue : Convert.ToInt32(v, CultureInfo.InvariantCulture);
        }

        public static short DBInt16Value(this SqlDataReader dr, string column, int defaultValue = 0)
        {
            object v = ColumnValue(dr, column);
            return v == null ? (short)defaultValue : Convert.ToInt16(v, CultureInfo.InvariantCulture);
        }

        public static decimal DBDecimalValue(this SqlDataReader dr, string column, decimal defaultValue = 0m)
        {
            object v = ColumnValue(dr, column);
            return v == null ? defaultValue : Convert.ToDecimal(v, CultureInfo.InvariantCulture);
        }

        public static decimal? DBDecimalValueN(this SqlDataReader dr, string column)
        {
            object v = ColumnValue(dr, column);
            return v == null ? (decimal?)null : Convert.ToDecimal(v, CultureInfo.InvariantCulture);
        }

        public static bool DBBoolValue(this SqlDataReader dr, string column, bool defaultValue = false)
        {
            object v = ColumnValue(dr, column);
            return v == null ? defaultValue : Convert.ToBoolean(v, CultureInfo.InvariantCulture);
        }

        public static string DBStringValue(this SqlDataReader dr, string column, string defaultValue = null)
        {
            object v = ColumnValue(dr, column);
            return v == null ? defaultValue : Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        public static string DBStringValue(string value)
        {
            return value ?? string.Empty;
        }

        public static DateTime DBDateValue(this SqlDataReader dr, string column, DateTime defaultValue)
        {
            object v = ColumnValue(dr, column);
            return v == null ? defaultValue : Convert.ToDateTime(v, CultureInfo.InvariantCulture);
        }

        public static DateTime DBDateValue(string value, DateTime defaultValue)
        {
            DateTime d;
            return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out d) ? d : defaultValue;
        }

        /// <summary>An entity reference from an id column and a name column; null when the id is empty.</summary>
        public static EntityRef DBEntityRefValue(this SqlDataReader dr, string idColumn, string nameColumn, string descriptionColumn, string externalIdColumn)
        {
            int id = DBInt32Value(dr, idColumn, 0);
            if (id == 0)
                return null;
            return new EntityRef
            {
                Id = id,
                Name = DBStringValue(dr, nameColumn),
                Description = string.IsNullOrEmpty(descriptionColumn) ? null : DBStringValue(dr, descriptionColumn),
                ExternalId = string.IsNullOrEmpty(externalIdColumn) ? null : DBStringValue(dr, externalIdColumn)
            };
        }

        /// <summary>The column named like the property, converted to the property's type (enums, nullables); the property's current value when the column is absent or NULL.</summary>
        public static object GetPropertyValueFromDataReader<T>(T data, PropertyInfo p, SqlDataReader dr)
        {
            object[] joins = p.GetCustomAttributes(typeof(NCJoinField), true);
            var join = joins.Length > 0 ? (NCJoinField)joins[0] : null;
            if (join != null && p.PropertyType == typeof(EntityRef))
                return DBEntityRefValue(dr, join.AsOrdinalPrimary, join.AsOrdinalName, join.AsOrdinalDesc, join.AsOrdinalExternalId) ?? (p.CanRead ? p.GetValue(data, null) : null);
            object[] docRefs = p.GetCustomAttributes(typeof(NCDocRef), true);
            if (docRefs.Length > 0 && typeof(LinkedDocInfo).IsAssignableFrom(p.PropertyType))
                return DocRefValue(dr, (NCDocRef)docRefs[0], p.PropertyType);
            object[] taxCols = p.GetCustomAttributes(typeof(NCSalesTaxInfoFields), true);
            if (taxCols.Length > 0 && p.PropertyType == typeof(SalesTaxInfo))
                return new SalesTaxInfo { TaxableAmount = DBDecimalValue(dr, ((NCSalesTaxInfoFields)taxCols[0]).TaxableAmountField), TaxAmount = DBDecimalValue(dr, ((NCSalesTaxInfoFields)taxCols[0]).TaxAmountField) };
            object v = ColumnValue(dr, ColumnName(p));
            if (v == null)
                return p.CanRead ? p.GetValue(data, null) : null;
            Type t = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
            if (t.IsEnum)
                return Enum.ToObject(t, Convert.ToInt64(v, CultureInfo.InvariantCulture));
            if (t == typeof(Guid))
                return v is Guid ? v : new Guid(v.ToString());
            if (t.IsInstanceOfType(v))
                return v;
            if (v is IConvertible && typeof(IConvertible).IsAssignableFrom(t))
                return Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
            return p.CanRead ? p.GetValue(data, null) : null;
        }

        /// <summary>The column a simple property is read from: the one its join extension or NCColumn names, else the one of its name.</summary>
        private static string ColumnName(PropertyInfo p)
        {
            object[] cols = p.GetCustomAttributes(typeof(NCColumn), true), exts = p.GetCustomAttributes(typeof(NCJoinFieldExtension), true);
            var col = cols.Length > 0 ? (NCColumn)cols[0] : null;
            return exts.Length > 0 ? p.Name + "_" + ((NCJoinFieldExtension)exts[0]).FieldName : col != null && !string.IsNullOrEmpty(col.Name) ? col.Name : p.Name;
        }

        /// <summary>A linked document (or document line) from the columns its NCDocRef / NCDocLineItemRef names.</summary>
        private static object DocRefValue(SqlDataReader dr, NCDocRef cols, Type type)
        {
            var info = (LinkedDocInfo)Activator.CreateInstance(type);
            info.DocNo = DBInt32Value(dr, cols.DocNo ?? "", 0);
            info.TranType = (RecordTypeEnum)DBInt32Value(dr, cols.TranType ?? "", 0);
            var lineCols = cols as NCDocLineItemRef;
            var line = info as LinkedLineItemInfo;
            if (lineCols != null && line != null)
            {
                line.LineNo = DBInt16Value(dr, lineCols.LineNo ?? "");
                line.PromiseDate = DBDateValue(dr, lineCols.PromiseDate ?? "", DateTime.MinValue);
                line.ShipToId = DBInt32Value(dr, lineCols.ShipToId ?? "", 0);
            }
            return info;
        }

        /// <summary>Sets every writable simple property of data from its column (the one its NCColumn or join extension names, else the one of its name).</summary>
        public static T PopulateObjectFromDataReader<T>(T data, SqlDataReader dr)
        {
            foreach (PropertyInfo p in data.GetType().GetProperties(ReflectionHelper.GetFlags()))
            {
                if (!p.CanWrite || p.GetIndexParameters().Length > 0 || !IsSimpleType(p.PropertyType) || !dr.HasColumn(ColumnName(p)))
                    continue;
                p.SetValue(data, GetPropertyValueFromDataReader(data, p, dr), null);
            }
            return data;
        }

        private static bool IsSimpleType(Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(Guid);
        }

        #endregion

        #region Queries

        /// <summary>Closes the connection unless a transaction is still running on it.</summary>
        public static void HandleCloseConnection(this DBConn db)
        {
            if (db != null && !db.HasTransaction)
                db.CloseConnection();
        }

        /// <summary>Rows of a query as objects (columns matched to properties by name).</summary>
        public static List<T> ListBySql<T>(DBConn db, string sql) where T : new()
        {
            var list = new List<T>();
            SqlDataReader dr = null;
            try
            {
                dr = db.ExecReader(sql);
                while (dr != null && dr.Read())
                    list.Add(PopulateObjectFromDataReader(new T(), dr));
            }
            finally
            {
                if (dr != null) dr.Close();
                db.HandleCloseConnection();
            }
            return list;
        }

        /// <summary>
        /// The id of the row of table whose nameColumn equals value (within the parent row when a foreign key is given); 0 when none.
        /// </summary>
        public static int GetNCID(SessionInfo session, string table, string idColumn, string nameColumn, object value, string foreignKey = null, int foreignKeyValue = 0)
        {
            if (value == null || Convert.ToString(value, CultureInfo.InvariantCulture).Length == 0)
                return 0;
            string sql = string.Format("SELECT TOP 1 [{0}] FROM [{1}] WHERE [{2}] = {3}", idColumn, table, nameColumn,
                FixString(Convert.ToString(value, CultureInfo.InvariantCulture), false));
            if (!string.IsNullOrEmpty(foreignKey))
                sql += string.Format(" AND [{0}] = {1}", foreignKey, foreignKeyValue);
            DBConn db = session.GetDBContext();
            try
            {
                object o = db.ExecScalar(sql);
                return o == null || o is DBNull ? 0 : Convert.ToInt32(o, CultureInfo.InvariantCulture);
            }
            finally
            {
                db.HandleCloseConnection();
            }
        }

        #endregion
    }
}
