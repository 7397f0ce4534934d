/*
 * Builds and runs a SQL query across one primary record type and any related record types,
 * returning each row as a dynamic object. BuildSelects turns the Columns for each record type into
 * column expressions and fills a list of SQLInfo entries. List then uses that list to copy reader
 * fields onto properties. BuildFromSql writes the FROM clause from the primary type's table plus
 * joins taken from NCJoinField attributes. RecordTypes and Columns must be set before List is
 * called, and at least one member must be marked IsPrimary.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.Linq;
using System.Data.SqlClient;
using System.Text;
using System.Dynamic;

namespace FenneNix
{
    [Obsolete]
    public class ComboList
    {
        /// <summary>
        /// Supplies the database context and is handed to every DataServiceHelper lookup.
        /// </summary>
        SessionInfo _session;
        public ComboList(SessionInfo session)
        {
            _session = session;
        }

        public List<ComboListMember> RecordTypes { get; set; }

        /// <summary>
        /// Fields of interest in records
        /// </summary>
        public List<ListColumn> Columns { get; set; }

        /// <summary>
        /// Filter Definition List
        /// </summary>
        public Filter Filters { get; set; }

        /// <summary>
        /// Sort Definition List
        /// </summary>
        public Sort Sorts { get; set; }

        /// <summary>
        /// Paging Definition
        /// </summary>
        public Paging Pagings { get; set; }

        [ScriptIgnore]
        public List<CustomFieldDefinition> CustomFieldDefinitions { get; set; }

        public virtual List<ExpandoObject> PagedList(Filter filter, Sort sort, Paging paging)
        {
            //Set Header
            string Sql = "SET NOCOUNT ON\r\n";
            Sql += "DECLARE @RecsPerPage int, @Page int, @FirstRec int, @LastRec int\r\n";
            Sql += "SET @Page =" + paging.PageNumber + "\r\n";
            Sql += "SET @RecsPerPage =" + paging.RecordsPerPage + "\r\n";

            //build temp tale
            Sql += "DECLARE @TempTable table (ID int IDENTITY, TableId int)\r\n";
            Sql += "INSERT INTO @TempTable (TableId)\r\n";

            dynamic service = DataServiceHelper.GetService(RecordTypes.Where(t => t.IsPrimary).FirstOrDefault().RecordType, _session);
            string fromSql = BuildFromSql();

            //build mai select

            Sql+= "SELECT " + service.TableName + "." + service.IdCol + fromSql;

            return null;
        }


        //No paging

        /// <summary>
        /// Lists records (Client side)
        /// </summary>
        /// <returns></returns>
        public virtual List<ExpandoObject> List()
        {
            List<ExpandoObject> ret = new List<ExpandoObject>();
            List<SQLInfo> infos = new List<SQLInfo>();

            // The select list has to be built before the read loop runs, because BuildSelects
            // fills infos and the loop reads fields in that order.
            string Sql = BuildSelects(ref infos) + BuildFromSql();

            DBConn dbo = _session.GetDBContext();
            // Disposing the connection here closes it once the reader has finished.
            using (dbo.Connection)
            {
                dbo.OpenConnection();
                using (SqlDataReader reader = dbo.ExecReader(Sql))
                {
                    while (reader.Read())
                    {
                        var ob = new ExpandoObject();
                        IDictionary<string, Object> properties = ob;
                        foreach (SQLInfo i in infos)
                        {
                            //field name to use
                            string fName = i.Alias.Length == 0 ? i.FieldName : i.Alias; 
                            // Properties are keyed by the column's full PropertyName. Adding a
                            // second column with the same PropertyName throws ArgumentException.
                            properties.Add(i.Property, reader[fName]);
                        }
                        ret.Add(ob);
                    }
                }
            }

            return ret;
        }


        /// <summary>
        /// For each record type, this gets the table name from that type's service and creates a
        /// blank record instance for GetSQLInfo to inspect. It then emits one expression per column
        /// that belongs to that type.
        /// </summary>
        private string BuildSelects(ref List<SQLInfo> infos)
        {
            StringBuilder ret = new StringBuilder();
            ret.AppendLine("SELECT ");

            foreach (ComboListMember t in RecordTypes)
            {
                dynamic service = DataServiceHelper.GetService(t.RecordType, _session);
                dynamic TableName = service.TableName;

                object rec = Activator.CreateInstance(DataServiceHelper.GetType(t.RecordType));

                foreach (var c in Columns.Where(f => f.RecordType == t.RecordType))
                {
                    SQLInfo info = DataServiceHelper.GetSQLInfo(c.GetPropertyNameOnly(), TableName, rec, _session);
                    // For example, TableName "Job", FieldName "Title" and Alias "T" give
                    // "Job.[Title] AS T". With an empty Alias it is just "Job.[Title]".
                    info.SQL = info.TableName + ".[" + info.FieldName + "]" + (info.Alias.Length == 0 ? "" : " AS " + info.Alias);
                    info.Property = c.PropertyName;  

                    infos.Add(info);
                }
            }

            // Each expression after the first gets a leading comma. Three infos a, b and c produce
            // the lines "a", ",b" and ",c".
            int count = 0; 
            foreach (SQLInfo i in infos)
            {
                ret.AppendLine((count != 0 ? "," : "") + i.SQL);
                count++;
            }

            return ret.ToString();
        }

        /// <summary>
        /// Starts from the primary table, then appends join clauses for the primary type and for
        /// each related type.
        /// </summary>
        private string BuildFromSql()
        {
            string Sql = string.Empty;
            // The first member marked IsPrimary is used. If none is marked, member is null and the
            // next line throws NullReferenceException.
            ComboListMember member = RecordTypes.Where(t => t.IsPrimary).FirstOrDefault();
            dynamic service = DataServiceHelper.GetService(member.RecordType, _session);
            StringBuilder ret = new StringBuilder();

            ret.AppendLine(" FROM [" + service.TableName + "] ");

            // Picks properties of the primary type that lack NCExcludeFromSave, carry NCJoinField,
            // and whose name equals the first dotted segment of a primary-type column's property
            // path. For example, a column "Customer.Name" matches a property named Customer.
            foreach (var prop in Activator.CreateInstance(DataServiceHelper.GetType(member.RecordType)).GetType().GetProperties(ReflectionHelper.GetFlags(false)).Where(p => p.GetCustomAttributes(typeof(NCExcludeFromSave), true).Count() == 0).Where(j => j.GetCustomAttributes(typeof(NCJoinField), true).Length > 0).Join(Columns, j => j.Name, c => c.GetPropertyNameOnly().Split('.')[0], (j, c) => new { j, c }).Where(a => a.c.RecordType == member.RecordType).Select(j => j.j))
            {
                NCJoinField join = (NCJoinField)prop.GetCustomAttributes(typeof(NCJoinField), true).FirstOrDefault();
                // The attribute builds the join text itself from the primary table name.
                ret.AppendLine(join.GetFromSQL(service.TableName));
            }

            // Each related type is joined through the NCJoinField on the JoinToProperty of its
            // JoinToType, built against that type's table.
            foreach (var r in RecordTypes.Where(p => !p.IsPrimary))
            {
                dynamic relservice = DataServiceHelper.GetService(r.RecordType, _session);
                object relrec = Activator.CreateInstance(DataServiceHelper.GetType(r.RecordType));
                dynamic joiningService = DataServiceHelper.GetService(r.JoinToType, _session);

                // Throws if JoinToType has no property named JoinToProperty, or if that property
                // has no NCJoinField.
                NCJoinField relJoin = (NCJoinField)Activator.CreateInstance(DataServiceHelper.GetType(r.JoinToType)).GetType().GetProperties(ReflectionHelper.GetFlags(false)).Where(p => p.Name == r.JoinToProperty).FirstOrDefault().GetCustomAttributes(typeof(NCJoinField), true).FirstOrDefault();
                relJoin.ConcateAlias = false; //Do not want [job].etc.

                ret.AppendLine(relJoin.GetFromSQL(joiningService.TableName));

                // Applies the same property filter as for the primary type to the related type, so
                // columns reached through its own join fields get their joins against its own
                // table.
                foreach (var y in relrec.GetType().GetProperties(ReflectionHelper.GetFlags(false)).Where(p => p.GetCustomAttributes(typeof(NCExcludeFromSave), true).Count() == 0).Where(j => j.GetCustomAttributes(typeof(NCJoinField), true).Length > 0).Join(Columns, j => j.Name, c => c.GetPropertyNameOnly().Split('.')[0], (j, c) => new { j, c }).Where(a => a.c.RecordType == r.RecordType).Select(j => j.j))
                {
                    NCJoinField join = (NCJoinField)y.GetCustomAttributes(typeof(NCJoinField), true).FirstOrDefault();
                    ret.AppendLine(join.GetFromSQL(relservice.TableName));
                }
            }


            return ret.ToString();
        }
    }
}
