// Stand-in for SQL Server (stubs/SqlServer): rewrites ScriptDom trees into SQLite's dialect (ISNULL, TOP, '+', CAST,
// table variables, dbo. prefixes, @@IDENTITY, IDENT_CURRENT ...), writes CREATE TABLE for SQLite, and decides the
// SQL Server type of each result column.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn
{
    public sealed partial class Session
    {
        static readonly System.Threading.ThreadLocal<Sql160ScriptGenerator> Generator = new System.Threading.ThreadLocal<Sql160ScriptGenerator>(
            () => new Sql160ScriptGenerator(new SqlScriptGeneratorOptions { KeywordCasing = KeywordCasing.Uppercase }));   // one per connection thread
        static readonly Regex OffsetRx = new Regex(@"OFFSET\s+0\s+ROWS\s+FETCH\s+NEXT\s+(.+?)\s+ROWS\s+ONLY", RegexOptions.Singleline);

        static string Gen(TSqlFragment f)
        {
            Generator.Value.GenerateScript(f, out string s);
            s = OffsetRx.Replace(s, "LIMIT $1").Trim();
            return s.EndsWith(";") ? s.Substring(0, s.Length - 1) : s;
        }

        string SelectSql(SelectStatement s)
        {
            s.OptimizerHints.Clear();
            while (s.QueryExpression is QueryParenthesisExpression qp && qp.OrderByClause == null && qp.OffsetClause == null) s.QueryExpression = qp.QueryExpression;
            return Gen(Rewrite(s));
        }


        // ---------- generic tree rewriting (post-order, children replaced through their properties)

        static readonly ConcurrentDictionary<Type, PropertyInfo[]> PropCache = new ConcurrentDictionary<Type, PropertyInfo[]>();

        static PropertyInfo[] Props(Type t) => PropCache.GetOrAdd(t, x => x.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.GetIndexParameters().Length == 0 && p.Name != "ScriptTokenStream" &&
                        (typeof(TSqlFragment).IsAssignableFrom(p.PropertyType) ||
                         (p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(IList<>) && typeof(TSqlFragment).IsAssignableFrom(p.PropertyType.GetGenericArguments()[0]))))
            .ToArray());

        static TSqlFragment Walk(TSqlFragment node, Func<TSqlFragment, TSqlFragment> f)
        {
            if (node == null) return null;
            foreach (var p in Props(node.GetType()))
            {
                var v = p.GetValue(node);
                if (v is TSqlFragment child)
                {
                    if (!p.CanWrite) continue;
                    var n = Walk(child, f);
                    if (!ReferenceEquals(n, child)) p.SetValue(node, n);
                }
                else if (v is IList list)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        var c = list[i] as TSqlFragment;
                        var n = Walk(c, f);
                        if (!ReferenceEquals(n, c)) list[i] = n;
                    }
                }
            }
            return f(node);
        }

        static FunctionCall Call(string name, params ScalarExpression[] args)
        {
            var fc = new FunctionCall { FunctionName = new Identifier { Value = name } };
            foreach (var a in args) fc.Parameters.Add(a);
            return fc;
        }

        static ScalarExpression ParseExpr(string text)
        {
            var e = new TSql160Parser(true).ParseExpression(new StringReader(text), out var errors);
            return e;
        }

        static readonly HashSet<string> DateParts = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "yy", "yyyy", "year", "qq", "q", "quarter", "mm", "m", "month", "dy", "y", "dayofyear", "dd", "d", "day", "wk", "ww", "week",
            "dw", "weekday", "hh", "hour", "mi", "n", "minute", "ss", "s", "second", "ms", "millisecond" };

        /// <summary>A string literal or string variable: compared with a value of another type, SQL Server converts it to that type.</summary>
        bool IsText(ScalarExpression e) => e is StringLiteral || (e is VariableReference v && !v.Name.StartsWith("@__") && GetVar(v.Name).Type.Kind == Kind.NVarChar);

        /// <summary>Rewrites a tree in place into what SQLite understands; returns the (possibly new) root.</summary>
        T Rewrite<T>(T root) where T : TSqlFragment => (T)Walk(root, RewriteNode);

        TSqlFragment RewriteNode(TSqlFragment n)
        {
            switch (n)
            {
                case VariableReference v:
                    if (!v.Name.StartsWith("@__") && !F.TableVars.Contains(TableVarName(v.Name))) GetVar(v.Name);
                    v.Name = v.Name.ToLowerInvariant();
                    return v;
                case VariableTableReference vt:
                    {
                        var so = new SchemaObjectName();
                        so.Identifiers.Add(new Identifier { Value = TableVarName(vt.Variable.Name), QuoteType = QuoteType.SquareBracket });
                        return new NamedTableReference { SchemaObject = so, Alias = vt.Alias };
                    }
                case NamedTableReference nt:
                    nt.TableHints.Clear();
                    return nt;
                case BooleanComparisonExpression bc:   // SQL Server's default collation is case-insensitive, for every operand
                    if (IsText(bc.SecondExpression) && !IsText(bc.FirstExpression) && !(bc.FirstExpression is ScalarSubquery)) bc.SecondExpression = Call("tsql_as", bc.SecondExpression, bc.FirstExpression);
                    else if (IsText(bc.FirstExpression) && !IsText(bc.SecondExpression) && !(bc.SecondExpression is ScalarSubquery)) bc.FirstExpression = Call("tsql_as", bc.FirstExpression, bc.SecondExpression);
                    if (bc.FirstExpression is PrimaryExpression pe) { if (pe.Collation == null) pe.Collation = new Identifier { Value = "NOCASE" }; }
                    else bc.FirstExpression = new ParenthesisExpression { Expression = bc.FirstExpression, Collation = new Identifier { Value = "NOCASE" } };
                    return bc;
                case InPredicate ip when ip.Subquery == null && !IsText(ip.Expression) && !(ip.Expression is ScalarSubquery):   // IN ('1', '2') on a number
                    for (int i = 0; i < ip.Values.Count; i++) if (IsText(ip.Values[i])) ip.Values[i] = Call("tsql_as", ip.Values[i], ip.Expression);
                    return ip;
                case QualifiedJoin qj when qj.SecondTableReference is JoinTableReference inner:
                    qj.SecondTableReference = new JoinParenthesisTableReference { Join = inner };   // A JOIN B JOIN C ON .. ON ..
                    return qj;
                case SchemaObjectName so:
                    while (so.Identifiers.Count > 1 && so.Identifiers[0].Value != "main") so.Identifiers.RemoveAt(0);
                    if (so.BaseIdentifier.Value.StartsWith("#")) so.BaseIdentifier.QuoteType = QuoteType.SquareBracket;
                    return so;
                case ColumnReferenceExpression cr:
                    if (cr.MultiPartIdentifier != null) while (cr.MultiPartIdentifier.Identifiers.Count > 2) cr.MultiPartIdentifier.Identifiers.RemoveAt(0);
                    if (cr.MultiPartIdentifier != null) foreach (var part in cr.MultiPartIdentifier.Identifiers) part.Value = part.Value.TrimEnd(' ');   // names match without trailing spaces
                    return cr;
                case BinaryLiteral bl when bl.Value.StartsWith("0x", StringComparison.OrdinalIgnoreCase):
                    return Call("unhex", new StringLiteral { Value = bl.Value.Substring(2) });
                case StringLiteral s:
                    s.IsNational = false;
                    var norm = ColType.NormalizeDateLiteral(s.Value);
                    if (norm != null) s.Value = norm;
                    return s;
                case QuerySpecification q:
                    if (q.TopRowFilter != null && !q.TopRowFilter.Percent)
                    {
                        q.OffsetClause = new OffsetClause { OffsetExpression = new IntegerLiteral { Value = "0" }, FetchExpression = q.TopRowFilter.Expression };
                        q.TopRowFilter = null;
                    }
                    return q;
                case BinaryExpression b when b.BinaryExpressionType == BinaryExpressionType.Add:
                    return Call("tsql_add", b.FirstExpression, b.SecondExpression);
                case CastCall c: return Call("tsql_cast", c.Parameter, new StringLiteral { Value = TypeText(c.DataType) });
                case TryCastCall c: return Call("tsql_cast", c.Parameter, new StringLiteral { Value = TypeText(c.DataType) });
                case ConvertCall c: return Call("tsql_cast", c.Parameter, new StringLiteral { Value = TypeText(c.DataType) });
                case TryConvertCall c: return Call("tsql_cast", c.Parameter, new StringLiteral { Value = TypeText(c.DataType) });
                case LeftFunctionCall l: return Call("tsql_left", l.Parameters.ToArray());
                case RightFunctionCall r: return Call("tsql_right", r.Parameters.ToArray());
                case ParameterlessCall p when p.ParameterlessCallType == ParameterlessCallType.CurrentTimestamp: return Call("getdate");
                case GlobalVariableExpression g:
                    switch (g.Name.ToUpperInvariant())
                    {
                        case "@@IDENTITY": return Call("last_insert_rowid");
                        case "@@ROWCOUNT": return new VariableReference { Name = "@__rowcount" };     // bound by Params() at each run
                        case "@@TRANCOUNT": return new VariableReference { Name = "@__trancount" };
                        case "@@ERROR": return new VariableReference { Name = "@__error" };
                        case "@@VERSION": return new StringLiteral { Value = "Microsoft SQL Server 2019 (stand-in over SQLite)" };
                        case "@@SERVERNAME": return new StringLiteral { Value = "SQLSTANDIN" };
                        case "@@SPID": return new IntegerLiteral { Value = "51" };
                        default: throw new SqlError(137, 15, "Must declare the scalar variable \"" + g.Name + "\".");
                    }
                case FunctionCall fc:
                    {
                        fc.CallTarget = null;
                        string name = fc.FunctionName.Value.ToUpperInvariant();
                        switch (name)
                        {
                            case "ISNULL": fc.FunctionName.Value = "IFNULL"; break;
                            case "LEN": fc.FunctionName.Value = "tsql_len"; break;
                            case "SCOPE_IDENTITY": fc.FunctionName.Value = "last_insert_rowid"; break;
                            case "IDENT_CURRENT":
                                return ParseExpr("(SELECT seq FROM main.sqlite_sequence WHERE lower(name) = lower(" + Gen(fc.Parameters[0]) + "))");
                            case "DATEADD": case "DATEDIFF": case "DATEPART": case "DATENAME":
                                if (fc.Parameters.Count > 0 && fc.Parameters[0] is IdentifierLiteral il && DateParts.Contains(il.Value))
                                    fc.Parameters[0] = new StringLiteral { Value = il.Value };
                                else if (fc.Parameters.Count > 0 && fc.Parameters[0] is ColumnReferenceExpression part && part.MultiPartIdentifier?.Identifiers.Count == 1
                                    && DateParts.Contains(part.MultiPartIdentifier.Identifiers[0].Value))
                                    fc.Parameters[0] = new StringLiteral { Value = part.MultiPartIdentifier.Identifiers[0].Value };
                                break;
                        }
                        return fc;
                    }
            }
            return n;
        }

        // ---------- types and CREATE TABLE

        public static string TypeText(DataTypeReference dt)
        {
            switch (dt)
            {
                case null: return null;
                case SqlDataTypeReference s:
                    {
                        string name = s.SqlDataTypeOption.ToString().ToLowerInvariant();
                        if (s.Parameters.Count == 0) return name;
                        return name + "(" + string.Join(",", s.Parameters.Select(p => p is MaxLiteral ? "-1" : p.Value)) + ")";
                    }
                case XmlDataTypeReference _: return "xml";
                default: return dt.Name.BaseIdentifier.Value.ToLowerInvariant();
            }
        }

        string ColumnSql(ColumnDefinition col, List<string> identity, bool temp = false)
        {
            string n = col.ColumnIdentifier.Value;
            if (col.ComputedColumnExpression != null) return "[" + n + "] AS (" + Gen(Rewrite(col.ComputedColumnExpression)) + ")";
            string type = TypeText(col.DataType);
            var ct = ColType.Parse(type);
            var sb = new StringBuilder("[" + n + "] ");
            bool isIdentity = col.IdentityOptions != null && identity != null && identity.Count == 0;
            if (isIdentity) { identity.Add(n); sb.Append(temp ? "INTEGER PRIMARY KEY" : "INTEGER PRIMARY KEY AUTOINCREMENT"); }
            else sb.Append(type);
            foreach (var c in col.Constraints) sb.Append(ConstraintSql(c, isIdentity, true));
            if (col.DefaultConstraint != null) sb.Append(" DEFAULT (" + Gen(Rewrite(col.DefaultConstraint.Expression)) + ")");
            if (ct != null && ct.Kind == Kind.NVarChar)
            {
                sb.Append(" COLLATE NOCASE");
                if (ct.Size > 0) sb.Append(" CONSTRAINT [__len_" + n + "] CHECK (length([" + n + "]) <= " + ct.Size + ")");
            }
            return sb.ToString();
        }

        string ConstraintSql(ConstraintDefinition c, bool onIdentity, bool inline)
        {
            switch (c)
            {
                case NullableConstraintDefinition nc: return nc.Nullable ? "" : " NOT NULL";
                case UniqueConstraintDefinition u:
                    if (inline) return onIdentity ? "" : u.IsPrimaryKey ? " PRIMARY KEY" : " UNIQUE";
                    return (u.IsPrimaryKey ? "PRIMARY KEY (" : "UNIQUE (") + string.Join(", ", u.Columns.Select(x => "[" + x.Column.MultiPartIdentifier.Identifiers.Last().Value + "]")) + ")";
                case ForeignKeyConstraintDefinition fk:
                    {
                        string refs = " REFERENCES [" + fk.ReferenceTableName.BaseIdentifier.Value + "]" +
                            (fk.ReferencedTableColumns.Count > 0 ? " (" + string.Join(", ", fk.ReferencedTableColumns.Select(x => "[" + x.Value + "]")) + ")" : "") +
                            (fk.DeleteAction == DeleteUpdateAction.Cascade ? " ON DELETE CASCADE" : fk.DeleteAction == DeleteUpdateAction.SetNull ? " ON DELETE SET NULL" : "") +
                            (fk.UpdateAction == DeleteUpdateAction.Cascade ? " ON UPDATE CASCADE" : "");
                        return inline ? refs : "FOREIGN KEY (" + string.Join(", ", fk.Columns.Select(x => "[" + x.Value + "]")) + ")" + refs;
                    }
                case CheckConstraintDefinition ck: return (inline ? " " : "") + "CHECK (" + Gen(Rewrite(ck.CheckCondition)) + ")";
                case DefaultConstraintDefinition d: return inline ? " DEFAULT (" + Gen(Rewrite(d.Expression)) + ")" : "";
            }
            return "";
        }

        string TableSql(string name, TableDefinition def, bool temp)
        {
            var identity = new List<string>();
            var parts = def.ColumnDefinitions.Select(c => ColumnSql(c, identity, temp)).ToList();
            foreach (var tc in def.TableConstraints)
            {
                if (tc is UniqueConstraintDefinition u && u.IsPrimaryKey && identity.Count > 0)
                {
                    var cols = u.Columns.Select(x => x.Column.MultiPartIdentifier.Identifiers.Last().Value).ToList();
                    if (cols.Count == 1 && string.Equals(cols[0], identity[0], StringComparison.OrdinalIgnoreCase)) continue;
                    parts.Add("UNIQUE (" + string.Join(", ", cols.Select(x => "[" + x + "]")) + ")");
                    continue;
                }
                string sql = ConstraintSql(tc, false, false);
                if (sql != "") parts.Add(sql);
            }
            return "CREATE " + (temp ? "TEMP " : "") + "TABLE [" + name + "] (" + string.Join(", ", parts) + ")";
        }

        // ---------- result column types

        List<Tuple<string, ColType>> Describe(QueryExpression q, WithCtesAndXmlNamespaces with = null)
        {
            while (q is BinaryQueryExpression bq) q = bq.FirstQueryExpression;
            while (q is QueryParenthesisExpression qp) q = qp.QueryExpression;
            // SELECT * FROM cte: the columns the common table expression declares
            if (with != null && q is QuerySpecification star && star.SelectElements.Count == 1 && star.SelectElements[0] is SelectStarExpression se && se.Qualifier == null
                && star.FromClause?.TableReferences.Count == 1 && star.FromClause.TableReferences[0] is NamedTableReference from)
            {
                var cte = with.CommonTableExpressions.FirstOrDefault(c => string.Equals(c.ExpressionName.Value, from.SchemaObject.BaseIdentifier.Value, StringComparison.OrdinalIgnoreCase));
                var inner = cte == null ? null : Describe(cte.QueryExpression);
                if (inner != null && cte.Columns.Count == inner.Count)
                    return inner.Select((d, i) => Tuple.Create(cte.Columns[i].Value, d.Item2)).ToList();
                return inner;
            }
            if (!(q is QuerySpecification qs) || qs.SelectElements.Any(e => !(e is SelectScalarExpression))) return null;
            return qs.SelectElements.Select(Describe).ToList();
        }

        Tuple<string, ColType> Describe(SelectElement e)
        {
            if (!(e is SelectScalarExpression s)) return Tuple.Create((string)null, (ColType)null);
            string name = s.ColumnName?.Value ?? (s.Expression is ColumnReferenceExpression cr && cr.MultiPartIdentifier != null ? cr.MultiPartIdentifier.Identifiers.Last().Value : "");
            return Tuple.Create(name, Hint(s.Expression));
        }

        ColType Hint(ScalarExpression e)
        {
            switch (e)
            {
                case ParenthesisExpression p: return Hint(p.Expression);
                case CastCall c: return ColType.Parse(TypeText(c.DataType));
                case ConvertCall c: return ColType.Parse(TypeText(c.DataType));
                case TryCastCall c: return ColType.Parse(TypeText(c.DataType));
                case VariableReference v: foreach (var f in frames) return f.Vars.TryGetValue(v.Name, out var x) ? x.Type : null; return null;
                case GlobalVariableExpression g: return g.Name.Equals("@@IDENTITY", StringComparison.OrdinalIgnoreCase) ? ColType.Numeric38 : ColType.Int;
                case ScalarSubquery sq: { var d = Describe(sq.QueryExpression); return d != null && d.Count > 0 ? d[0].Item2 : null; }
                case SearchedCaseExpression sc: return sc.WhenClauses.Select(w => Hint(w.ThenExpression)).FirstOrDefault(t => t != null) ?? Hint(sc.ElseExpression);
                case SimpleCaseExpression sc: return sc.WhenClauses.Select(w => Hint(w.ThenExpression)).FirstOrDefault(t => t != null) ?? Hint(sc.ElseExpression);
                case CoalesceExpression co: return co.Expressions.Select(Hint).FirstOrDefault(t => t != null);
                case ParameterlessCall p when p.ParameterlessCallType == ParameterlessCallType.CurrentTimestamp: return ColType.DateTime;
                case FunctionCall fc:
                    switch (fc.FunctionName.Value.ToUpperInvariant())
                    {
                        case "COUNT": return ColType.Int;
                        case "COUNT_BIG": return ColType.BigInt;
                        case "IDENT_CURRENT": case "SCOPE_IDENTITY": return ColType.Numeric38;
                        case "GETDATE": case "GETUTCDATE": case "SYSDATETIME": case "DATEADD": case "EOMONTH": return ColType.DateTime;
                        case "YEAR": case "MONTH": case "DAY": case "LEN": case "CHARINDEX": case "DATEDIFF": case "DATEPART": return ColType.Int;
                        case "NEWID": return ColType.Guid;
                        case "ISNULL": return fc.Parameters.Select(Hint).FirstOrDefault(t => t != null);
                        case "SUM": case "MIN": case "MAX": case "AVG": case "ABS": return fc.Parameters.Count > 0 ? Hint(fc.Parameters[0]) : null;
                    }
                    return null;
            }
            return null;
        }

        static readonly Regex CanonicalDate = new Regex(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}\.\d{3}$");

        static List<Column> Columns(QueryResult r, List<Tuple<string, ColType>> desc)
        {
            var cols = new List<Column>();
            for (int i = 0; i < r.Names.Length; i++)
            {
                var d = desc != null && i < desc.Count ? desc[i] : null;
                var t = d?.Item2 ?? ColType.Parse(r.DeclTypes[i]) ?? Infer(r.Rows, i);
                if (t.Kind == Kind.Int && t.Size == 4 && r.Rows.Any(x => x[i] is long l && (l > int.MaxValue || l < int.MinValue))) t = ColType.BigInt;
                cols.Add(new Column { Name = d?.Item1 ?? r.Names[i], Type = t });
            }
            return cols;
        }

        static ColType Infer(List<object[]> rows, int i)
        {
            var vals = rows.Select(x => x[i]).Where(x => x != null).ToList();
            if (vals.Count == 0) return ColType.Int;
            if (vals.Any(v => v is byte[])) return ColType.VarBinaryMax;
            if (vals.Any(v => v is string))
            {
                if (vals.All(v => v is string s && CanonicalDate.IsMatch(s))) return ColType.DateTime;
                return new ColType { Kind = Kind.NVarChar, Size = vals.Max(v => Convert.ToString(v, CultureInfo.InvariantCulture).Length) <= 4000 ? 4000 : -1 };
            }
            if (vals.Any(v => v is double))
            {
                int scale = vals.OfType<double>().Select(d =>
                {
                    string s = Math.Round((decimal)d, 8).ToString("0.########", CultureInfo.InvariantCulture);
                    return s.Contains('.') ? s.Length - s.IndexOf('.') - 1 : 0;
                }).DefaultIfEmpty(0).Max();
                return new ColType { Kind = Kind.Decimal, Precision = 38, Scale = (byte)scale };
            }
            return vals.All(v => v is long l && l >= int.MinValue && l <= int.MaxValue) ? ColType.Int : ColType.BigInt;
        }
    }
}
