// Stand-in for SQL Server (stubs/SqlServer): the T-SQL interpreter. Batches are parsed with ScriptDom; control flow,
// variables, USE, EXEC, DDL and BACKUP are carried out here, and each query or DML statement is rewritten (Translator.cs)
// into one SQLite statement with the variables bound as parameters.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStandIn
{
    public sealed partial class Session
    {
        public bool NoCount;

        sealed class Var { public ColType Type; public object Value; }
        sealed class Frame
        {
            public readonly Dictionary<string, Var> Vars = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
            public readonly List<string> TableVars = new List<string>();
            public int Depth; public bool InProc;
        }
        sealed class ReturnSignal : Exception { public object Value; }
        sealed class BreakSignal : Exception { }
        sealed class ContinueSignal : Exception { }
        sealed class AbortBatch : Exception { }

        readonly Stack<Frame> frames = new Stack<Frame>();
        Frame F => frames.Peek();
        int tryDepth;

        public static TSqlScript Parse(string sql, out IList<ParseError> errors)
        {
            var p = new TSql160Parser(true);
            return (TSqlScript)p.Parse(new StringReader(sql), out errors);
        }

        /// <summary>Runs a SQL batch; tokens go to w (null: none, errors are thrown).</summary>
        public void ExecuteBatch(string sql, TokenWriter w)
        {
            if (Trace) Console.Error.WriteLine("-- batch: " + sql);
            var script = Parse(sql, out var errors);
            if (errors.Count > 0)
            {
                var e = errors[0];
                var err = new SqlError(102, 15, "Incorrect syntax near line " + e.Line + ": " + e.Message);
                if (w == null) throw err;
                w.Message(true, err.Number, err.Class, err.Message, "", e.Line);
                w.Done(0xFD, TokenWriter.Error, 0, 0);
                return;
            }
            frames.Clear();
            var frame = new Frame();
            frames.Push(frame);
            try
            {
                foreach (var batch in script.Batches)
                {
                    try { foreach (var st in batch.Statements) ExecStatement(st, w); }
                    catch (AbortBatch) { if (w == null) throw; }
                    catch (ReturnSignal) { }
                }
            }
            finally { DropTableVars(frame); frames.Clear(); }
        }

        byte DoneToken => F.InProc ? (byte)0xFF : (byte)0xFD;

        void Done(TokenWriter w, ushort cmd, long rows, bool always = false)
        {
            LastRowCount = rows;
            w?.Done(DoneToken, (ushort)(NoCount && !always ? 0 : TokenWriter.Count), cmd, rows);
        }

        void ExecStatement(TSqlStatement st, TokenWriter w)
        {
            if (Interrupted) throw new AbortBatch();
            try
            {
                try { Exec(st, w); }
                catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
                {
                    throw new SqlError(245, 16, "Conversion failed: " + e.Message);
                }
            }
            catch (SqlError e)
            {
                if (Interrupted) throw new AbortBatch();
                if (Trace) Console.Error.WriteLine("-- error " + e.Number + ": " + e.Message);
                LastError = e.Number;
                if (tryDepth > 0 || w == null) { if (w == null) lastThrown = e; throw; }
                w.Message(true, e.Number, e.Class, e.Message, "", st.StartLine);
                w.Done(DoneToken, TokenWriter.Error, 0, 0);
                if (e.AbortsBatch) throw new AbortBatch();
            }
        }
        SqlError lastThrown;

        void Exec(TSqlStatement st, TokenWriter w)
        {
            switch (st)
            {
                case BeginEndBlockStatement b:
                    foreach (var s in b.StatementList.Statements) ExecStatement(s, w);
                    break;
                case IfStatement i:
                    if (Predicate(i.Predicate)) ExecStatement(i.ThenStatement, w);
                    else if (i.ElseStatement != null) ExecStatement(i.ElseStatement, w);
                    break;
                case WhileStatement wh:
                    while (Predicate(wh.Predicate))
                    {
                        try { ExecStatement(wh.Statement, w); }
                        catch (BreakSignal) { break; }
                        catch (ContinueSignal) { }
                    }
                    break;
                case BreakStatement _: throw new BreakSignal();
                case ContinueStatement _: throw new ContinueSignal();
                case DeclareVariableStatement d:
                    foreach (var e in d.Declarations)
                    {
                        var t = ColType.Parse(TypeText(e.DataType)) ?? ColType.NVarCharMax;
                        F.Vars[e.VariableName.Value] = new Var { Type = t, Value = e.Value == null ? null : t.ToStorage(Eval(e.Value)) };
                    }
                    break;
                case DeclareTableVariableStatement tv:
                    {
                        string name = TableVarName(tv.Body.VariableName.Value);
                        Exec(Db(), "DROP TABLE IF EXISTS temp.[" + name + "]");
                        Exec(Db(), TableSql(name, tv.Body.Definition, true));
                        F.TableVars.Add(name);
                        break;
                    }
                case SetVariableStatement sv:
                    {
                        var v = GetVar(sv.Variable.Name);
                        ScalarExpression e = sv.Expression;
                        if (sv.AssignmentKind != AssignmentKind.Equals) e = Compound(sv.Variable, sv.AssignmentKind, e);
                        v.Value = v.Type.ToStorage(Eval(e));
                        break;
                    }
                case PredicateSetStatement ps:
                    if ((ps.Options & SetOptions.NoCount) != 0) NoCount = ps.IsOn;
                    break;   // ANSI_NULLS, QUOTED_IDENTIFIER and the like change nothing here
                case SetIdentityInsertStatement _:
                case SetTransactionIsolationLevelStatement _:
                case SetRowCountStatement _:
                case SetCommandStatement _:
                    break;   // accepted as SQL Server does; explicit identity values are always taken by SQLite
                case UseStatement u: Use(u.DatabaseName.Value, w); break;
                case SelectStatement s: Select(s, w); break;
                case InsertStatement ins: Insert(ins, w); break;
                case UpdateStatement up: Update(up, w); break;
                case DeleteStatement del: Delete(del, w); break;
                case ExecuteStatement ex: ExecProc(ex, w); break;
                case CreateTableStatement ct:
                    {
                        string name = ct.SchemaObjectName.BaseIdentifier.Value;
                        Exec(Db(null, !name.StartsWith("#")), TableSql(name, ct.Definition, name.StartsWith("#")));   // #t: the session's own
                        var idCol = ct.Definition.ColumnDefinitions.FirstOrDefault(c => c.IdentityOptions != null);
                        if (idCol?.IdentityOptions.IdentitySeed != null)
                        {
                            long seed = Convert.ToInt64(Eval(idCol.IdentityOptions.IdentitySeed), CultureInfo.InvariantCulture);
                            Run(Db(null, true), "INSERT INTO sqlite_sequence(name, seq) VALUES (@n, @s)", new Dictionary<string, object> { ["@n"] = name, ["@s"] = seed - 1 });
                        }
                        break;
                    }
                case ViewStatementBody v:
                    {
                        string name = v.SchemaObjectName.BaseIdentifier.Value;
                        if (!(v is CreateViewStatement)) Exec(Db(null, true), "DROP VIEW IF EXISTS [" + name + "]");
                        string cols = v.Columns.Count > 0 ? "(" + string.Join(", ", v.Columns.Select(c => "[" + c.Value + "]")) + ")" : "";
                        Exec(Db(null, true), "CREATE VIEW [" + name + "]" + cols + " AS " + SelectSql(v.SelectStatement));
                        break;
                    }
                case ProcedureStatementBody p: SaveModule(p.ProcedureReference.Name.BaseIdentifier.Value, "PROCEDURE", p is CreateProcedureStatement, st); break;
                case FunctionStatementBody fn:
                    {
                        string name = fn.Name.BaseIdentifier.Value;
                        if (!(fn.ReturnType is ScalarFunctionReturnType))
                            throw new SqlError(50000, 16, "Only scalar functions are supported by the SQL Server stand-in ('" + name + "').");
                        SaveModule(name, "FUNCTION", fn is CreateFunctionStatement, st);
                        Functions.RegisterUdf(this, Db().Conn, name, CurrentDb);
                        break;
                    }
                case CreateIndexStatement ci:
                    {
                        string table = ci.OnName.BaseIdentifier.Value;
                        string cols = string.Join(", ", ci.Columns.Select(c => "[" + c.Column.MultiPartIdentifier.Identifiers.Last().Value + "]" + (c.SortOrder == SortOrder.Descending ? " DESC" : "")));
                        string where = ci.FilterPredicate != null ? " WHERE " + Gen(Rewrite(ci.FilterPredicate)) : "";
                        Exec(Db(null, true), "CREATE " + (ci.Unique ? "UNIQUE " : "") + "INDEX [" + table + "_" + ci.Name.Value + "] ON [" + table + "] (" + cols + ")" + where);
                        break;
                    }
                case DropObjectsStatement dr:
                    {
                        string kind = dr is DropTableStatement ? "TABLE" : dr is DropViewStatement ? "VIEW" : dr is DropProcedureStatement ? "PROCEDURE" : dr is DropFunctionStatement ? "FUNCTION" : null;
                        if (kind == null) throw new SqlError(50000, 16, dr.GetType().Name + " is not supported by the SQL Server stand-in.");
                        foreach (var o in dr.Objects)
                        {
                            string name = o.BaseIdentifier.Value;
                            if (kind == "TABLE" || kind == "VIEW")
                            {
                                if (!dr.IsIfExists && Run(Db(), "SELECT 1 FROM " + (name.StartsWith("#") ? "sqlite_temp_master" : "sqlite_master") + " WHERE type = @t AND name = @n COLLATE NOCASE", new Dictionary<string, object> { ["@t"] = kind.ToLowerInvariant(), ["@n"] = name }).Rows.Count == 0)
                                    throw new SqlError(3701, 11, "Cannot drop the " + kind.ToLowerInvariant() + " '" + name + "', because it does not exist or you do not have permission.");
                                Exec(Db(null, !name.StartsWith("#")), "DROP " + kind + " IF EXISTS [" + name + "]");
                            }
                            else
                            {
                                var r = Run(Db(null, true), "DELETE FROM __tsql_modules WHERE name = @n", new Dictionary<string, object> { ["@n"] = name });
                                if (r.Changes == 0 && !dr.IsIfExists) throw new SqlError(3701, 11, "Cannot drop the " + kind.ToLowerInvariant() + " '" + name + "', because it does not exist or you do not have permission.");
                            }
                        }
                        break;
                    }
                case AlterTableAddTableElementStatement at:
                    {
                        string table = at.SchemaObjectName.BaseIdentifier.Value;
                        if (at.Definition.TableConstraints.Count > 0)
                            throw new SqlError(50000, 16, "The SQL Server stand-in takes constraints only inside CREATE TABLE (table '" + table + "').");
                        foreach (var c in at.Definition.ColumnDefinitions) Exec(Db(null, true), "ALTER TABLE [" + table + "] ADD COLUMN " + ColumnSql(c, null));
                        break;
                    }
                case CreateDatabaseStatement cd: Server.Create(cd.DatabaseName.Value); break;
                case DropDatabaseStatement dd:
                    foreach (var d in dd.Databases)
                    {
                        if (dbs.TryGetValue(d.Value, out var h)) { h.Conn.Dispose(); dbs.Remove(d.Value); }
                        if (!dd.IsIfExists || Server.Exists(d.Value)) Server.Drop(d.Value);
                    }
                    break;
                case BackupDatabaseStatement bk: Backup(bk, w); break;
                case BeginTransactionStatement _: BeginTransaction(w); break;
                case CommitTransactionStatement _: CommitTransaction(w); break;
                case RollbackTransactionStatement rb: RollbackTransaction(w, rb.Name?.Value); break;
                case SaveTransactionStatement sp: SaveTransaction(sp.Name.Value); break;
                case ReturnStatement ret: throw new ReturnSignal { Value = ret.Expression == null ? 0L : Eval(ret.Expression) };
                case PrintStatement pr: w?.Message(false, 0, 0, Convert.ToString(Eval(pr.Expression), CultureInfo.InvariantCulture) ?? ""); break;
                case RaiseErrorStatement re:
                    {
                        string msg = Convert.ToString(Eval(re.FirstParameter), CultureInfo.InvariantCulture);
                        byte sev = Convert.ToByte(Eval(re.SecondParameter), CultureInfo.InvariantCulture);
                        if (sev > 10) throw new SqlError(50000, sev, msg);
                        w?.Message(false, 50000, sev, msg);
                        break;
                    }
                case ThrowStatement th:
                    if (th.ErrorNumber == null) throw lastThrown ?? new SqlError(10704, 16, "To rethrow an error, a THROW statement must be used inside a CATCH block.");
                    throw new SqlError(Convert.ToInt32(Eval(th.ErrorNumber), CultureInfo.InvariantCulture), 16, Convert.ToString(Eval(th.Message), CultureInfo.InvariantCulture));
                case TryCatchStatement tc:
                    {
                        tryDepth++;
                        bool failed = false;
                        try { foreach (var s in tc.TryStatements.Statements) ExecStatement(s, w); }
                        catch (SqlError e) { failed = true; lastThrown = e; LastError = e.Number; }
                        finally { tryDepth--; }
                        if (failed) foreach (var s in tc.CatchStatements.Statements) ExecStatement(s, w);
                        break;
                    }
                default:
                    throw new SqlError(50000, 16, st.GetType().Name.Replace("Statement", "") + " statements are not supported by the SQL Server stand-in.");
            }
        }

        // ---------- variables and expressions

        string TableVarName(string variable) => "__tv" + F.Depth + "_" + variable.TrimStart('@').ToLowerInvariant();

        Var GetVar(string name)
        {
            foreach (var f in frames) { if (f.Vars.TryGetValue(name, out var v)) return v; break; }
            throw new SqlError(137, 15, "Must declare the scalar variable \"" + name + "\".");
        }

        Dictionary<string, object> Params()
        {
            var d = F.Vars.ToDictionary(kv => kv.Key.ToLowerInvariant(), kv => kv.Value.Value);
            d["@__rowcount"] = LastRowCount; d["@__trancount"] = (long)TranCount; d["@__error"] = (long)LastError;
            return d;
        }

        // what a statement's first run found, for statements run again (WHILE bodies): the tree is rewritten in place
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<QuerySpecification, List<SelectSetVariable>> AssignTargets =
            new System.Runtime.CompilerServices.ConditionalWeakTable<QuerySpecification, List<SelectSetVariable>>();
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<SelectStatement, List<Tuple<string, ColType>>> Descriptions =
            new System.Runtime.CompilerServices.ConditionalWeakTable<SelectStatement, List<Tuple<string, ColType>>>();

        static ScalarExpression Compound(ScalarExpression target, AssignmentKind kind, ScalarExpression value)
        {
            var t = kind == AssignmentKind.AddEquals ? BinaryExpressionType.Add : kind == AssignmentKind.SubtractEquals ? BinaryExpressionType.Subtract
                  : kind == AssignmentKind.MultiplyEquals ? BinaryExpressionType.Multiply : kind == AssignmentKind.DivideEquals ? BinaryExpressionType.Divide
                  : kind == AssignmentKind.ModEquals ? BinaryExpressionType.Modulo : BinaryExpressionType.Add;
            return new BinaryExpression { FirstExpression = target, SecondExpression = value, BinaryExpressionType = t };
        }

        public object Eval(ScalarExpression e)
        {
            switch (e)
            {
                case null: return null;
                case NullLiteral _: return null;
                case IntegerLiteral i: return long.Parse(i.Value, CultureInfo.InvariantCulture);
                case StringLiteral s: return s.Value;
                case VariableReference v: return GetVar(v.Name).Value;
                case UnaryExpression u when u.UnaryExpressionType == UnaryExpressionType.Negative && u.Expression is IntegerLiteral il: return -long.Parse(il.Value, CultureInfo.InvariantCulture);
            }
            var r = Run(Db(), "SELECT " + Gen(Rewrite(e)), Params());
            return r.Rows.Count > 0 ? r.Rows[0][0] : null;
        }

        bool Predicate(BooleanExpression b)
        {
            var r = Run(Db(), "SELECT CASE WHEN " + Gen(Rewrite(b)) + " THEN 1 ELSE 0 END", Params());
            return r.Rows.Count > 0 && Convert.ToInt64(r.Rows[0][0]) == 1;
        }

        // ---------- statements

        void Use(string db, TokenWriter w)
        {
            if (!Server.Exists(db)) throw new SqlError(911, 16, "Database '" + db + "' does not exist. Make sure that the name is entered correctly.");
            string old = CurrentDb;
            CurrentDb = db;
            Db();
            w?.EnvChange(1, db, old);
            w?.Message(false, 5701, 0, "Changed database context to '" + db + "'.");
        }

        void Select(SelectStatement s, TokenWriter w)
        {
            var qs = s.QueryExpression as QuerySpecification;
            if (qs != null && !AssignTargets.TryGetValue(qs, out _) && qs.SelectElements.Any(e => e is SelectSetVariable))
                AssignTargets.Add(qs, qs.SelectElements.Select(e => e as SelectSetVariable).ToList());
            if (qs != null && AssignTargets.TryGetValue(qs, out var targets))
            {
                for (int i = 0; i < qs.SelectElements.Count; i++)
                    if (targets[i] != null)
                        qs.SelectElements[i] = new SelectScalarExpression { Expression = targets[i].AssignmentKind == AssignmentKind.Equals ? targets[i].Expression : Compound(targets[i].Variable, targets[i].AssignmentKind, targets[i].Expression) };
                var res = Run(Db(), SelectSql(s), Params());
                foreach (var row in res.Rows)
                    for (int i = 0; i < targets.Count; i++)
                        if (targets[i] != null) { var v = GetVar(targets[i].Variable.Name); v.Value = v.Type.ToStorage(row[i]); }
                LastRowCount = res.Rows.Count;
                return;
            }
            if (s.Into != null)
            {
                var into = s.Into.BaseIdentifier.Value; s.Into = null;
                Run(Db(null, true), "CREATE TABLE [" + into + "] AS " + SelectSql(s), Params());
                Done(w, 0xC1, Run(Db(), "SELECT count(*) FROM [" + into + "]", null).Rows[0][0] is long n ? n : 0);
                return;
            }
            if (!Descriptions.TryGetValue(s, out var desc)) Descriptions.Add(s, desc = Describe(s.QueryExpression, s.WithCtesAndXmlNamespaces));
            var r = Run(Db(), SelectSql(s), Params());
            var cols = Columns(r, desc);
            w?.ResultSet(cols, r.Rows);
            Done(w, 0xC1, r.Rows.Count);
        }

        void Output(TokenWriter w, QueryResult r, List<Tuple<string, ColType>> desc, ushort cmd)
        {
            if (r.Names.Length > 0) w?.ResultSet(Columns(r, desc), r.Rows);
            Done(w, cmd, r.Names.Length > 0 ? r.Rows.Count : r.Changes);
        }

        string Returning(OutputClause o, out List<Tuple<string, ColType>> desc)
        {
            desc = null;
            if (o == null) return "";
            desc = o.SelectColumns.Select(e => Describe(e)).ToList();
            foreach (var c in o.SelectColumns.OfType<SelectScalarExpression>())
                if (c.Expression is ColumnReferenceExpression cr && cr.MultiPartIdentifier?.Identifiers.Count > 1)
                    cr.MultiPartIdentifier.Identifiers.RemoveAt(0);
            return " RETURNING " + string.Join(", ", o.SelectColumns.Select(c => Gen(Rewrite(c))));
        }

        void Insert(InsertStatement ins, TokenWriter w)
        {
            var spec = ins.InsertSpecification;
            if (spec.InsertSource is ExecuteInsertSource) throw new SqlError(50000, 16, "INSERT ... EXEC is not supported by the SQL Server stand-in.");
            string table = TargetName(spec.Target);
            string ret = Returning(spec.OutputClause, out var desc);
            var sb = new StringBuilder(With(ins) + "INSERT INTO ").Append(Gen(Rewrite(spec.Target)));
            if (spec.Columns.Count > 0) sb.Append(" (").Append(string.Join(", ", spec.Columns.Select(c => "[" + c.MultiPartIdentifier.Identifiers.Last().Value.TrimEnd(' ') + "]"))).Append(")");
            if (spec.InsertSource is ValuesInsertSource vs && vs.IsDefaultValues) sb.Append(" DEFAULT VALUES");
            else sb.Append(" ").Append(Gen(Rewrite(spec.InsertSource)));
            Output(w, Run(Db(null, !(ins.InsertSpecification.Target is VariableTableReference), table), sb.Append(ret).ToString(), Params()), desc, 0xC3);
        }

        string With(DataModificationStatement st) => st.WithCtesAndXmlNamespaces == null ? "" : Gen(Rewrite(st.WithCtesAndXmlNamespaces)) + " ";

        static List<NamedTableReference> Tables(TableReference t, List<NamedTableReference> acc)
        {
            switch (t)
            {
                case NamedTableReference n: acc.Add(n); break;
                case JoinTableReference j: Tables(j.FirstTableReference, acc); Tables(j.SecondTableReference, acc); break;
                case JoinParenthesisTableReference p: Tables(p.Join, acc); break;
            }
            return acc;
        }

        /// <summary>The FROM entry that an UPDATE/DELETE target names (SQL Server's meaning: the same rows, not a self-join).</summary>
        static NamedTableReference FindTarget(string target, FromClause from)
        {
            var all = from.TableReferences.SelectMany(t => Tables(t, new List<NamedTableReference>())).ToList();
            bool Eq(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
            return all.FirstOrDefault(n => n.Alias != null && Eq(n.Alias.Value, target))
                ?? all.FirstOrDefault(n => Eq(n.SchemaObject.BaseIdentifier.Value, target));
        }

        static string TargetName(TableReference t) => (t as NamedTableReference)?.SchemaObject.BaseIdentifier.Value;

        void Update(UpdateStatement up, TokenWriter w)
        {
            var spec = up.UpdateSpecification;
            string ret = Returning(spec.OutputClause, out var desc);
            var target = (NamedTableReference)Rewrite(spec.Target);
            var sets = new List<Tuple<string, ScalarExpression>>();
            foreach (var sc in spec.SetClauses)
            {
                if (!(sc is AssignmentSetClause a) || a.Column == null) throw new SqlError(50000, 16, "Only column assignments are supported in UPDATE by the SQL Server stand-in.");
                var e = a.AssignmentKind == AssignmentKind.Equals ? a.NewValue : Compound(a.Column, a.AssignmentKind, a.NewValue);
                sets.Add(Tuple.Create(a.Column.MultiPartIdentifier.Identifiers.Last().Value.TrimEnd(' '), e));
            }
            string where = spec.WhereClause != null ? " " + Gen(Rewrite(spec.WhereClause)) : "";
            string sql;
            var match = spec.FromClause == null ? null : FindTarget(TargetName(target), spec.FromClause);
            if (spec.FromClause == null)
                sql = "UPDATE " + Gen(target) + " SET " + string.Join(", ", sets.Select(s => "[" + s.Item1 + "] = " + Gen(Rewrite(s.Item2)))) + where;
            else if (match == null)
                sql = "UPDATE " + Gen(target) + " SET " + string.Join(", ", sets.Select(s => "[" + s.Item1 + "] = " + Gen(Rewrite(s.Item2)))) + " " + Gen(Rewrite(spec.FromClause)) + where;
            else
            {
                string real = match.SchemaObject.BaseIdentifier.Value, refName = match.Alias?.Value ?? real;
                Rewrite(spec.FromClause);
                sql = "UPDATE [" + real + "] SET " + string.Join(", ", sets.Select((s, i) => "[" + s.Item1 + "] = __src.__v" + i)) +
                      " FROM (SELECT [" + refName + "].rowid AS __rid" + string.Concat(sets.Select((s, i) => ", " + Gen(Rewrite(s.Item2)) + " AS __v" + i)) +
                      " " + Gen(spec.FromClause) + where + ") AS __src WHERE [" + real + "].rowid = __src.__rid";
            }
            Output(w, Run(Db(null, true, match?.SchemaObject.BaseIdentifier.Value ?? TargetName(target)), With(up) + sql + ret, Params()), desc, 0xC5);
        }

        void Delete(DeleteStatement del, TokenWriter w)
        {
            var spec = del.DeleteSpecification;
            string ret = Returning(spec.OutputClause, out var desc);
            var target = (NamedTableReference)Rewrite(spec.Target);
            string where = spec.WhereClause != null ? " " + Gen(Rewrite(spec.WhereClause)) : "";
            string sql, table = TargetName(target);
            if (spec.FromClause == null) sql = "DELETE FROM " + Gen(target) + where;
            else
            {
                var match = FindTarget(TargetName(target), spec.FromClause);
                table = match?.SchemaObject.BaseIdentifier.Value ?? table;
                Rewrite(spec.FromClause);
                string from = Gen(spec.FromClause);
                if (match != null)
                    sql = "DELETE FROM [" + match.SchemaObject.BaseIdentifier.Value + "] WHERE rowid IN (SELECT [" + (match.Alias?.Value ?? match.SchemaObject.BaseIdentifier.Value) + "].rowid " + from + where + ")";
                else
                    sql = "DELETE FROM " + Gen(target) + " WHERE rowid IN (SELECT " + Gen(target) + ".rowid FROM " + Gen(target) + ", " + from.Trim().Substring(4) + where + ")";
            }
            Output(w, Run(Db(null, true, table), With(del) + sql + ret, Params()), desc, 0xC4);
        }

        // ---------- modules: procedures and scalar functions

        void SaveModule(string name, string kind, bool create, TSqlStatement st)
        {
            var text = string.Concat(Enumerable.Range(st.FirstTokenIndex, st.LastTokenIndex - st.FirstTokenIndex + 1).Select(i => st.ScriptTokenStream[i].Text));
            var args = new Dictionary<string, object> { ["@n"] = name, ["@k"] = kind, ["@d"] = text };
            if (create && Run(Db(), "SELECT 1 FROM __tsql_modules WHERE name = @n", args).Rows.Count > 0)
                throw new SqlError(2714, 16, "There is already an object named '" + name + "' in the database.");
            Run(Db(null, true), "INSERT OR REPLACE INTO __tsql_modules(name, kind, definition) VALUES (@n, @k, @d)", args);
        }

        TSqlStatement LoadModule(string db, string name, string kind)
        {
            var r = Run(Db(db), "SELECT definition FROM __tsql_modules WHERE name = @n AND kind = @k", new Dictionary<string, object> { ["@n"] = name, ["@k"] = kind });
            if (r.Rows.Count == 0) return null;
            var script = Parse((string)r.Rows[0][0], out var errors);
            return errors.Count == 0 ? script.Batches[0].Statements[0] : null;
        }

        void ExecProc(ExecuteStatement ex, TokenWriter w)
        {
            var spec = ex.ExecuteSpecification;
            if (spec.ExecutableEntity is ExecutableStringList sl)
            {
                string text = string.Concat(sl.Strings.Select(x => Convert.ToString(Eval(x), CultureInfo.InvariantCulture)));
                var script = Parse(text, out var errors);
                if (errors.Count > 0) throw new SqlError(102, 15, "Incorrect syntax near line " + errors[0].Line + ": " + errors[0].Message);
                var dyn = new Frame { Depth = F.Depth + 1, InProc = F.InProc };
                frames.Push(dyn);
                try { foreach (var b in script.Batches) foreach (var s in b.Statements) ExecStatement(s, w); }
                finally { DropTableVars(dyn); frames.Pop(); }
                return;
            }
            var pr = (ExecutableProcedureReference)spec.ExecutableEntity;
            string name = pr.ProcedureReference.ProcedureVariable != null
                ? Convert.ToString(GetVar(pr.ProcedureReference.ProcedureVariable.Name).Value, CultureInfo.InvariantCulture)
                : pr.ProcedureReference.ProcedureReference.Name.BaseIdentifier.Value;
            var args = pr.Parameters.Select(a => new ProcArg
            {
                Name = a.Variable?.Name,
                IsDefault = a.ParameterValue is DefaultLiteral,
                Value = a.ParameterValue is DefaultLiteral ? null : Eval(a.ParameterValue),
                Output = a.IsOutput && a.ParameterValue is VariableReference
            }).ToList();
            int status = RunProcedure(name, args, w);
            for (int i = 0; i < args.Count; i++)
                if (args[i].Output) { var v = GetVar(((VariableReference)pr.Parameters[i].ParameterValue).Name); v.Value = v.Type.ToStorage(args[i].Value); }
            if (spec.Variable != null) GetVar(spec.Variable.Name).Value = (long)status;
            w?.ReturnStatus(status);
            w?.Done(0xFE, 0, 0xE0, 0);
        }

        public sealed class ProcArg
        {
            public string Name;          // null: positional
            public object Value;
            public bool IsDefault, Output;
        }

        /// <summary>Runs a stored procedure with its arguments; output arguments get their new values. Returns the RETURN status.</summary>
        public int RunProcedure(string name, List<ProcArg> args, TokenWriter w)
        {
            var body = LoadModule(CurrentDb, name, "PROCEDURE") as ProcedureStatementBody;
            if (body == null) throw new SqlError(2812, 16, "Could not find stored procedure '" + name + "'.");
            var frame = new Frame { Depth = frames.Count == 0 ? 1 : F.Depth + 1, InProc = true };
            var positional = args.Where(p => p.Name == null).ToList();
            if (args.Count > body.Parameters.Count) throw new SqlError(8144, 16, "Procedure or function " + name + " has too many arguments specified.");
            var bound = new Dictionary<ProcArg, string>();
            for (int i = 0; i < body.Parameters.Count; i++)
            {
                var p = body.Parameters[i];
                string pn = p.VariableName.Value;
                var arg = args.FirstOrDefault(a => a.Name != null && string.Equals(a.Name, pn, StringComparison.OrdinalIgnoreCase))
                          ?? (i < positional.Count ? positional[i] : null);
                var t = ColType.Parse(TypeText(p.DataType)) ?? ColType.NVarCharMax;
                object value;
                if (arg != null && !arg.IsDefault) value = arg.Value;
                else if (p.Value != null) value = Eval(p.Value);
                else throw new SqlError(201, 16, "Procedure or function '" + name + "' expects parameter '" + pn + "', which was not supplied.");
                frame.Vars[pn] = new Var { Type = t, Value = t.ToStorage(value) };
                if (arg != null && arg.Output) bound[arg] = pn;
            }
            int status = 0;
            bool noCount = NoCount;
            frames.Push(frame);
            try
            {
                foreach (var s in body.StatementList.Statements) ExecStatement(s, w);
            }
            catch (ReturnSignal r) { status = Convert.ToInt32(r.Value ?? 0L, CultureInfo.InvariantCulture); }
            finally { DropTableVars(frame); frames.Pop(); NoCount = noCount; }
            foreach (var b in bound) b.Key.Value = frame.Vars[b.Value].Value;
            return status;
        }

        /// <summary>A scalar CREATE FUNCTION called from a query: its body runs through the interpreter.</summary>
        public object CallFunction(string db, string name, object[] args)
        {
            var fn = LoadModule(db, name, "FUNCTION") as FunctionStatementBody;
            if (fn == null) throw new SqlError(4121, 16, "Cannot find either column \"dbo\" or the user-defined function \"dbo." + name + "\".");
            var frame = new Frame { Depth = frames.Count == 0 ? 1 : F.Depth + 1, InProc = true };
            for (int i = 0; i < fn.Parameters.Count; i++)
            {
                var t = ColType.Parse(TypeText(fn.Parameters[i].DataType)) ?? ColType.NVarCharMax;
                frame.Vars[fn.Parameters[i].VariableName.Value] = new Var { Type = t, Value = t.ToStorage(i < args.Length ? args[i] : null) };
            }
            var rt = ColType.Parse(TypeText(((ScalarFunctionReturnType)fn.ReturnType).DataType)) ?? ColType.NVarCharMax;
            string saved = CurrentDb; CurrentDb = db;
            frames.Push(frame);
            try
            {
                foreach (var s in fn.StatementList.Statements) ExecStatement(s, null);
                return null;
            }
            catch (ReturnSignal r) { return rt.ToStorage(r.Value); }
            finally { DropTableVars(frame); frames.Pop(); CurrentDb = saved; }
        }

        void DropTableVars(Frame f)
        {
            foreach (var t in f.TableVars) { try { Exec(Db(), "DROP TABLE IF EXISTS temp.[" + t + "]"); } catch (SqlError) { } }
            f.TableVars.Clear();
        }

        void Backup(BackupDatabaseStatement b, TokenWriter w)
        {
            string db = b.DatabaseName.Value is string s ? s : Convert.ToString(Eval(b.DatabaseName.ValueExpression), CultureInfo.InvariantCulture);
            if (!Server.Exists(db)) throw new SqlError(911, 16, "Database '" + db + "' does not exist. Make sure that the name is entered correctly.");
            foreach (var d in b.Devices)
            {
                string path = Convert.ToString(Eval(d.PhysicalDevice), CultureInfo.InvariantCulture);
                if (path.Length > 2 && path[1] == ':' && char.IsLetter(path[0])) path = path.Substring(2).Replace('\\', '/');   // C:\dir\f.bak -> /dir/f.bak, as SQL Server on Linux
                string dir = Path.GetDirectoryName(Path.GetFullPath(path));
                if (!Directory.Exists(dir))
                {
                    w?.Message(true, 3201, 16, "Cannot open backup device '" + path + "'. Operating system error 3(The system cannot find the path specified.).");
                    throw new SqlError(3013, 16, "BACKUP DATABASE is terminating abnormally.");
                }
                if (File.Exists(path)) File.Delete(path);
                using (var c = new SqliteConnection("Data Source=" + Server.PathOf(db) + ";Pooling=False"))
                {
                    c.Open();
                    var cmd = c.CreateCommand();
                    cmd.CommandText = "VACUUM INTO $p";
                    cmd.Parameters.AddWithValue("$p", path);
                    cmd.ExecuteNonQuery();
                }
                long pages = new FileInfo(path).Length / 8192 + 1;
                w?.Message(false, 3014, 0, "BACKUP DATABASE successfully processed " + pages + " pages.");
            }
        }
    }
}
