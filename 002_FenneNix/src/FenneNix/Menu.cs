/*
 * Defines the menu record and a data service over the refAppMenu table keyed by Id. Several string
 * fields pass through HTMLPropertyConverter during JSON serialization. AppMenuService adds a bulk
 * toggle that sets InActive for a set of ids in one update statement.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

namespace FenneNix
{
    public class Menu
    {
        public int Id { get; set; }

        [JsonConverter(typeof(HTMLPropertyConverter))]
        public string Uri { get; set; }
        
        [JsonConverter(typeof(HTMLPropertyConverter))]
        public string Caption { get; set; }
        [JsonConverter(typeof(HTMLPropertyConverter))]
        public string Description { get; set; }
        public int? ParentId { get; set; }
                
        public bool IsCustom { get; set; }
        [JsonConverter(typeof(HTMLPropertyConverter))]
        public string ImageUri { get; set; }
        public short DisplayOrder { get; set; }

        public short RecordTypeId { get; set; }

        [JsonConverter(typeof(HTMLPropertyConverter))]
        public string SubGrouping { get; set; }

        public bool InActive { get; set; }

        public bool IsPublic { get; set; }
        public bool IsDetailPage { get; set; }

        public short MenuTypeId { get; set; }
    }

    public class AppMenuService : DataServiceNonFields<Menu>
    {
        public AppMenuService(SessionInfo session) : base(session, "refAppMenu", "Id", false){ }

        /// <summary>
        /// Active true writes InActive = 0 and false writes 1. For example, ids {3, 7} with active
        /// false give "update refAppMenu set InActive = 1 where Id in (3,7)". The ids are joined
        /// straight into the in list, so the array needs at least one id. Returns true whenever the
        /// statement runs.
        /// </summary>
        public bool ToggleMenu(int[] menuIds, bool active)
        {
            // A fresh context is taken on each call because the using block below disposes its
            // connection.
            DB = AppSession.GetDBContext();
            using (DB.Connection)
            {
                string sql = string.Format(@"update {0} set InActive = {1}  where {2} in ({3}) ",
                    this.TableName,
                    (active ? 0 : 1),
                    this.IdCol,
                    string.Join(",", menuIds));

                DB.ExecNonQuery(sql);

                return true;
            }
        }
    }
}
