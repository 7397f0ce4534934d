using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Newtonsoft.Json;

namespace FenneNix
{
    /// <summary>
    /// A report as the report designer builds it and SavedReport.RptJson stores it: the data sources of its report
    /// grouping it uses (the first one, the others joined to one used before), its columns (shown, summed, grouped
    /// by a date interval, pivoted), filters and sorts. RunReport turns it into one SELECT over the sources' tables
    /// (joins as the grouping's data sources give them) and returns the reader; a pivot report spreads the data
    /// column over the values of its pivot column (PivotCols).
    /// </summary>
    public class NCReport
    {
        private SessionInfo _session;
        private ReportGrouping _grouping;

        public NCReport()
        {
            Identifier = new[] { "0", "0", string.Empty };
            RenderType = ReportRenderTypeEnum.Tabular;
            DataSources = new List<ReportDataSourceRef>();
            Columns = new List<ReportColumn>();
            Filters = new Filter();
            Sorts = new Sort();
            PivotCols = new List<string>();
        }

        /// <summary>A new report on a report grouping.</summary>
        public NCReport(SessionInfo session, ReportGrouping grouping) : this()
        {
            Identifier[0] = grouping.Id.ToString();
            EnableProcessing(session, grouping);
        }

        /// <summary>A saved report: its definition from RptJson, its grouping and id.</summary>
        public NCReport(SessionInfo session, SavedReport report) : this()
        {
            if (!string.IsNullOrEmpty(report.RptJson))
                JsonConvert.PopulateObject(report.RptJson, this);
            if (report.GroupingRef != null && report.GroupingRef.Id != 0)
                Identifier[0] = report.GroupingRef.Id.ToString();
            Identifier[1] = report.Id.ToString();
            RenderType = report.RenderType;
            EnableProcessing(session, null);
        }

        /// <summary>Grouping id, saved report id, and the key of the last edit.</summary>
        public string[] Identifier { get; set; }

        public ReportRenderTypeEnum RenderType { get; set; }

        public List<ReportDataSourceRef> DataSources { get; set; }

        public List<ReportColumn> Columns { get; set; }

        public Filter Filters { get; set; }

        public Sort Sorts { get; set; }

        /// <summary>The values of the pivot column, in order, after a pivot report ran.</summary>
        public List<string> PivotCols { get; set; }

        /// <summary>Binds a report read from JSON to the session (and grouping) it runs in.</summary>
        public void EnableProcessing(SessionInfo session, ReportGrouping grouping)
        {
            _session = session;
            _grouping = grouping;
        }

        /// <summary>The report grouping with its data sources and their columns.</summary>
        public ReportGrouping GetGrouping()
        {
            if (_grouping == null)
                _grouping = new ReportGroupingService(_session).BuildDataSources(Convert.ToInt32(Identifier[0]));
            return _grouping;
        }

        public SqlDataReader RunReport(DBConn db)
        {
            if (RenderType == ReportRenderTypeEnum.Pivot)
                LoadPivotValues(db);
            return db.ExecReader(BuildSql());
        }

        #region SQL

        private class Query
        {
            public readonly List<string> Joins = new List<string>();
            public readonly HashSet<string> JoinAliases = new HashSet<string>();
            public readonly Dictionary<string, ReportDataSourceRef> Refs = new Dictionary<string, ReportDataSourceRef>();
            public readonly Dictionary<string, ReportDataSource> Sources = new Dictionary<string, ReportDataSource>();
            public string From;
        }

        internal string BuildSql()
        {
            var q = BuildFrom();
            var shown = Columns.Where(c => c.Show).ToList();
            bool summarize = RenderType != ReportRenderTypeEnum.Tabular && shown.Any(c => c.SummaryType != ColumnSummaryTypeEnum.None);

            var select = new List<string>();
            var groupBy = new List<string>();
            for (int i = 0; i < shown.Count; i++)
            {
                var col = shown[i];
                string expr = ColumnExpression(q, col.ReportDataSourceKey, col.PropertyName, col.Formula);
                if (col.DateDisplayInterval != DisplayDateIntervalEnum.day && IsDate(q, col))
                    expr = DateBucket(expr, col.DateDisplayInterval);
                // a column added in the designer has no alias yet: it keeps the name its result column gets, which the viewer reads
                if (string.IsNullOrEmpty(col.Alias))
                    col.Alias = "C" + i;
                string alias = col.Alias;
                if (summarize && col.SummaryType != ColumnSummaryTypeEnum.None)
                    select.Add(Aggregate(col.SummaryType, expr) + " AS [" + alias + "]");
                else
                {
                    select.Add(expr + " AS [" + alias + "]");
                    groupBy.Add(expr);
                }
            }
            if (select.Count == 0)
                throw new UIException("The report has no columns");

            string where = BuildWhere(q);
            var order = Sorts.Fields.Select(s => ColumnExpression(q, s.ReportDataSourceKey, s.PropertyName, null) + (s.Direction == SortDirEnum.Desc ? " DESC" : " ASC")).ToList();
            string sql = "SELECT " + string.Join(", ", select) + " FROM " + q.From + " " + string.Join(" ", q.Joins) + where;
            if (summarize && groupBy.Count > 0)
                sql += " GROUP BY " + string.Join(", ", groupBy);

            if (RenderType == ReportRenderTypeEnum.Pivot)
                return PivotSql(q, sql, where);

            if (order.Count > 0 && !summarize)
                sql += " ORDER BY " + string.Join(", ", order);
            return sql;
        }

        /// <summary>The first data source is the base table; every other one joins to the source its join key names.</summary>
        private Query BuildFrom()
        {
            if (DataSources.Count == 0)
                throw new UIException("The report has no data source");
            var grouping = GetGrouping();
            var q = new Query();
            foreach (var dRef in DataSources)
            {
                var source = grouping.DataSources.FirstOrDefault(d => d.Key == dRef.SourceKey);
                if (source == null)
                    throw new UIException("Unknown report data source " + dRef.SourceKey);
                dRef.TableAlias = source.GetTableAlias(dRef);
                q.Refs[dRef.Key] = dRef;
                q.Sources[dRef.Key] = source;
                if (q.From == null)
                {
                    q.From = "[" + source.TableName + "] AS " + dRef.TableAlias;
                    continue;
                }
                string joinedToKey = dRef.JoinKey.Split('|').Last();
                var joinedTo = DataSources.FirstOrDefault(d => d.SourceKey == joinedToKey && d.TableAlias != null) ?? DataSources[0];
                q.Joins.Add(source.GetJoinSQL(joinedTo.TableAlias, dRef));
            }
            return q;
        }

        /// <summary>
        /// The SQL of a data source column: a formula ({TA} = the table), an entity reference's name or id through
        /// a join to the referenced table, or the stored column.
        /// </summary>
        private string ColumnExpression(Query q, string dataSourceKey, string propertyName, string formula)
        {
            var dRef = FindRef(q, dataSourceKey);
            string alias = dRef.TableAlias;
            if (!string.IsNullOrEmpty(formula))
                return "(" + formula.Replace("{TA}", alias) + ")";

            var source = q.Sources[dRef.Key];
            var column = source.Columns.FirstOrDefault(c => c.Key == propertyName)
                         ?? source.Columns.FirstOrDefault(c => c.ParentProperty == propertyName);
            if (column == null)
                return alias + ".[" + propertyName + "]";
            if (!string.IsNullOrEmpty(column.Formula))
                return "(" + column.Formula.Replace("{TA}", alias) + ")";

            var join = column.NCJoin as NCJoinField;
            if (join != null)
            {
                if (column.ChildProperty == "Id")
                    return alias + "." + join.ForeignKey;
                string joinAlias = alias + "_" + join.ForeignKey;
                if (q.JoinAliases.Add(joinAlias))
                {
                    string pk = string.IsNullOrEmpty(join.PrimaryJoinColumn) ? join.PrimaryKey : join.PrimaryJoinColumn;
                    q.Joins.Add(" LEFT OUTER JOIN [" + join.TableName + "] AS " + joinAlias + " ON " + alias + "." + join.ForeignKey + " = " + joinAlias + "." + pk);
                }
                string field = column.ChildProperty == "Description" && !string.IsNullOrEmpty(join.PrimaryDesc) ? join.PrimaryDesc : join.PrimaryName;
                return joinAlias + "." + field;
            }
            return alias + "." + (string.IsNullOrEmpty(column.DBValueField) ? column.ParentProperty : column.DBValueField);
        }

        private static ReportDataSourceRef FindRef(Query q, string dataSourceKey)
        {
            ReportDataSourceRef dRef;
            if (!string.IsNullOrEmpty(dataSourceKey) && q.Refs.TryGetValue(dataSourceKey, out dRef))
                return dRef;
            string sourceKey = (dataSourceKey ?? string.Empty).Split('?')[0];
            return q.Refs.Values.FirstOrDefault(r => r.SourceKey == sourceKey) ?? q.Refs.Values.First();
        }

        private static bool IsDate(Query q, ReportColumn col)
        {
            var dRef = FindRef(q, col.ReportDataSourceKey);
            var column = q.Sources[dRef.Key].Columns.FirstOrDefault(c => c.Key == col.PropertyName);
            return column != null && ((column.DataType ?? "").IndexOf("Date", StringComparison.OrdinalIgnoreCase) >= 0
                                      || (column.UIHint ?? "").IndexOf("Date", StringComparison.OrdinalIgnoreCase) >= 0);
        }

        private static string DateBucket(string expr, DisplayDateIntervalEnum interval)
        {
            string part = interval == DisplayDateIntervalEnum.week ? "week"
                        : interval == DisplayDateIntervalEnum.quarter ? "quarter"
                        : interval == DisplayDateIntervalEnum.year ? "year" : "month";
            // the period's last day, as charts (DateIntervalInfo) and the details drill-down (from its beginning to it) read it
            return "DATEADD(day, -1, DATEADD(" + part + ", DATEDIFF(" + part + ", 0, " + expr + ") + 1, 0))";
        }

        private static string Aggregate(ColumnSummaryTypeEnum type, string expr)
        {
            switch (type)
            {
                case ColumnSummaryTypeEnum.Count: return "COUNT(" + expr + ")";
                case ColumnSummaryTypeEnum.Avg: return "AVG(" + expr + ")";
                case ColumnSummaryTypeEnum.Min: return "MIN(" + expr + ")";
                case ColumnSummaryTypeEnum.Max: return "MAX(" + expr + ")";
                default: return "SUM(" + expr + ")";
            }
        }

        /// <summary>The filters on their data sources' tables, joined as the report's filter logic says (AND when none).</summary>
        private string BuildWhere(Query q)
        {
            if (Filters == null || Filters.Fields.Count == 0)
                return string.Empty;
            var clauses = new List<string>();
            foreach (var f in Filters.Fields)
            {
                string expr = ColumnExpression(q, f.ReportDataSourceKey, f.PropertyName, null);
                int dot = expr.LastIndexOf('.');
                f.TableName = dot > 0 ? expr.Substring(0, dot) : string.Empty;
                f.FieldName = dot > 0 ? expr.Substring(dot + 1) : expr;
                clauses.Add("(" + f.BuildFilter(false, _session) + ")");
            }
            string logic = Filters.FilterLogic;
            if (string.IsNullOrWhiteSpace(logic))
                return " WHERE " + string.Join(" AND ", clauses);
            string where = System.Text.RegularExpressions.Regex.Replace(logic, @"\d+", m =>
            {
                int n = int.Parse(m.Value);
                return n >= 1 && n <= clauses.Count ? clauses[n - 1] : m.Value;
            });
            return " WHERE " + where;
        }

        /// <summary>A pivot report: the rows by the row columns, one column per value of the pivot column, the data column summed.</summary>
        private string PivotSql(Query q, string baseSql, string where)
        {
            var pivot = Columns.FirstOrDefault(c => c.PivotColumn == PivotColumnEnum.Pivot);
            var data = Columns.FirstOrDefault(c => c.PivotColumn == PivotColumnEnum.Data) ?? Columns.LastOrDefault(c => c.SummaryType != ColumnSummaryTypeEnum.None);
            if (pivot == null || data == null || PivotCols.Count == 0)
                return baseSql;
            var rows = Columns.Where(c => c != pivot && c != data && c.Show).ToList();
            var inner = new List<string>();
            foreach (var r in rows)
                inner.Add(ColumnExpression(q, r.ReportDataSourceKey, r.PropertyName, r.Formula) + " AS [" + r.Alias + "]");
            inner.Add("CAST(" + ColumnExpression(q, pivot.ReportDataSourceKey, pivot.PropertyName, pivot.Formula) + " AS nvarchar(255)) AS [__pivot]");
            inner.Add(ColumnExpression(q, data.ReportDataSourceKey, data.PropertyName, data.Formula) + " AS [__data]");
            string cols = string.Join(", ", PivotCols.Select(v => "[" + v.Replace("]", "]]") + "]"));
            var agg = data.SummaryType == ColumnSummaryTypeEnum.None ? ColumnSummaryTypeEnum.Sum : data.SummaryType;
            return "SELECT * FROM (SELECT " + string.Join(", ", inner) + " FROM " + q.From + " " + string.Join(" ", q.Joins) + where + ") AS src " +
                   "PIVOT (" + Aggregate(agg, "[__data]") + " FOR [__pivot] IN (" + cols + ")) AS p";
        }

        /// <summary>The distinct values of the pivot column, in order.</summary>
        private void LoadPivotValues(DBConn db)
        {
            PivotCols.Clear();
            var pivot = Columns.FirstOrDefault(c => c.PivotColumn == PivotColumnEnum.Pivot);
            if (pivot == null)
                return;
            var q = BuildFrom();
            string expr = "CAST(" + ColumnExpression(q, pivot.ReportDataSourceKey, pivot.PropertyName, pivot.Formula) + " AS nvarchar(255))";
            string where = BuildWhere(q);
            string sql = "SELECT DISTINCT " + expr + " AS V FROM " + q.From + " " + string.Join(" ", q.Joins) + where + " ORDER BY 1";
            using (var rdr = db.ExecReader(sql))
            {
                while (rdr.Read())
                {
                    string v = DBFunc.DBStringValue(rdr, "V", "");
                    if (!string.IsNullOrEmpty(v))
                        PivotCols.Add(v);
                }
            }
        }

        #endregion
    }
}
