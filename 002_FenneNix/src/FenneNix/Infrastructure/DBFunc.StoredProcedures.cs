using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace FenneNix
{
    public static partial class DBFunc
    {
        /// <summary>Runs a stored procedure with the filters as parameters (@FieldName = FilterValueArray).</summary>
        public static SqlDataReader GetSP(DBConn db, string sql, List<FilterField> parameters)
        {
            var sb = new StringBuilder(sql);
            if (parameters != null && parameters.Count > 0)
            {
                var args = new List<string>();
                foreach (var f in parameters)
                    args.Add("@" + f.FieldName + "=" + FixString(f.FilterValueArray, false));
                sb.Append(" ").Append(string.Join(",", args));
            }
            return db.ExecReader(sb.ToString());
        }
    }
}
