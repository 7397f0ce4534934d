/*
 * Loads categories as a tree and can count the active items in each.
 * GetFilteredHierarchicalCategoryList builds its query through GetSQLforSubLevel, which walks
 * every root and its children with a recursive SQL CTE. It then fills one HierarchicalCategory per
 * row and, on request, runs a second grouped count query over the collected ids on the same
 * connection. List and Count run simpler flat queries against the table the base class is given.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace FenneNix
{
    /// <summary>
    /// Service for the Category table keyed by CategoryId; TableName and IdCol used in the SQL
    /// below come from the base class.
    /// </summary>
    public class CatagoryService  : DataServiceAttributes<Category>
    {

        public CatagoryService(SessionInfo session) : base(session, "Category", "CategoryId", RecordTypeEnum.None,true) { }

        /// <summary>
        /// Returns the tree in lineage order, so each parent comes before its children. With
        /// parentId 0 every category is returned. When withItemCountInCategory is set, ItemCount is
        /// filled only for categories that have at least one active inventory item; the count query
        /// returns no row for the others.
        /// </summary>
        public List<HierarchicalCategory> GetFilteredHierarchicalCategoryList(int parentId, bool withItemCountInCategory = false)
        {
            List<HierarchicalCategory> list = new List<HierarchicalCategory>();

            string sql = GetSQLforSubLevel("Name", "", true,0, parentId);
            string IDs = string.Empty;
            var DB = AppSession.GetDBContext(); 
            using (DB.Connection)
            {
                using (var dr = DB.ExecReader(sql))
                {
                    while (dr.Read())
                    {
                        HierarchicalCategory catg = new HierarchicalCategory();
                        DBFunc.PopulateObjectFromDataReader(catg, dr);
                        list.Add(catg);
                        // Builds the comma list for the SQL IN clause, e.g. ids 3, 7, 9 give
                        // "3,7,9".
                        IDs += (IDs.Length > 0 ? "," : "") + catg.Id;
                    }
                }
                // Skipped when the tree is empty, since "IN ()" with no ids would not be valid
                // SQL.
                if (IDs.Length > 0 && withItemCountInCategory)
                {
                    sql = "SELECT     CategoryItem.CategoryId, COUNT(CategoryItem.ItemId) AS CountOfItems " +
                        "FROM CategoryItem INNER JOIN " +
                        " ItemInventory ON CategoryItem.ItemId = ItemInventory.NCItemInventoryID " +
                        " WHERE     (CategoryItem.CategoryId IN (" + IDs + ")) AND (ItemInventory.IsActive <> 0) " +
                        "GROUP BY CategoryItem.CategoryId ";
                    // The first reader has already been disposed, so this second reader can run on
                    // the same connection.
                    using (var dr = DB.ExecReader(sql))
                    {
                        while (dr.Read())
                        {
                            var catg = list.Where(i => i.Id == (DBFunc.DBInt32Value(dr, "CategoryId", 0))).FirstOrDefault();
                            catg.ItemCount = DBFunc.DBInt32Value(dr, "CountOfItems", 0);
                        }
                    }
                }

            }
            return list;
        }

        /// <summary>
        /// Builds a recursive CTE named parent with one row per reachable category. Roots (ParentId
        /// null) get SubLevel 0, FatherId equal to their own id, and Lineage "Name/". Each child
        /// adds 1 to SubLevel, keeps the root's FatherId, and appends its name to the lineage, e.g.
        /// root Tools (5) and child Saws (8) give "Tools/" and "Tools/Saws/". The row with id
        /// idToExlcude is left out, and so are its descendants, because they can no longer join to
        /// it. Rows that are their own parent are skipped so the recursion ends.
        /// </summary>
        private string GetSQLforSubLevel(string lookupField, string filter, bool hasIsActive, int idToExlcude,int parentId=0)
        {
            string isactive = "";
            if (hasIsActive)
            {
                isactive = "IsActive=1 ";
            }

            string sql = " declare @id int  set @id = " + idToExlcude + 
                " ;WITH parent (Id,DisplayName,ParentId,FatherId,SubLevel,Lineage,IsActive) as " +
                "( select " + IdCol + " , " + lookupField +
                " , parentid," + IdCol + " as fatherid, 0, cast(" + lookupField + " + '/' as nvarchar(max)),"+ (isactive.Length == 0 ? " 1 " : "cast( case when " + isactive + " then 1 else 0 end as bit)") +" as IsActive " +
                " from " + TableName + " where " + IdCol + " <> @id and parentid is null " + (filter.Length == 0 ? "" : " and " + filter) +
                 " union all select T." + IdCol + " , T." + lookupField + ", T.ParentId, P.fatherid, P.sublevel+1, P.lineage " + 
                 " +" + lookupField + "  + '/', " + (isactive.Length == 0 ? " 1 " : "cast (case when T." + isactive + " AND P." + isactive + " then 1 else 0 end as bit)") + " as IsActive " +
                 " from " + TableName + " T inner join parent P on P.id=T.ParentId where T." + IdCol + "<>T.ParentId and " + IdCol + " <> @id "
                 + (filter.Length == 0 ? "" : " and " + filter) + " )";
            sql += " select * from parent ";
            // For a root id, the first condition keeps all of its descendants. For any id, the
            // second keeps its direct children. So a root such as 5 returns the whole subtree,
            // while a non-root such as 8 returns only the rows whose ParentId is 8.
            if(parentId != 0)
            {
                sql += " where (fatherId = " + parentId + " and Id <>"+parentId+") OR parentId = " + parentId ;
            }
            // Sorting by the name path gives a depth-first, alphabetical order.
            sql += "  order by lineage ";
            return sql;
        }

        /// <summary>
        /// With Both no IsActive filter is added. Otherwise the absolute value of the enum's
        /// integer is compared with IsActive. topLevelOnly adds ParentId IS NULL, joined with WHERE
        /// or AND depending on whether a filter already exists.
        /// </summary>
        public List<Category> List(ActiveStatusEnum activeStatus, bool topLevelOnly = false)
        {
            string sql = BuildLoadSQL(new Category());
            string strWhere = string.Empty;
            if (activeStatus != ActiveStatusEnum.Both)
            {
                strWhere = " WHERE " + TableName + ".IsActive=" + Math.Abs((int)activeStatus);
            }
            if (topLevelOnly)
            {
                strWhere += (strWhere.Length == 0 ? " WHERE " : " AND ") + TableName + ".ParentId IS NULL ";
            }
            return List(sql + strWhere);
        }

        /// <summary>
        /// Counts every row in the table, active or not, opening and disposing a connection on each
        /// read.
        /// </summary>
        public int Count
        {
            get
            {
                var db = AppSession.GetDBContext();
                using (db.Connection)
                {
                    return Convert.ToInt32(db.ExecScalar("select count(*) from " + TableName));
                }
            }
        }
    }
}
