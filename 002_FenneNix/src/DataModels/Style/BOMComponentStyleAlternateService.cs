/*
 * Reads alternate-item rows in two ways. One goes through the base list with a hidden filter on a
 * single BOM component. The other runs hand-written SQL to find every alternate whose style matrix
 * entry belongs to a given item.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

namespace FenneNix
{
    public class BOMComponentStyleAlternateService : DataServiceAttributes<BOMComponentStyleAlternate>
    {
        public BOMComponentStyleAlternateService(SessionInfo session) : base(session, "tblBOMComponentStyleAlt", "Id", RecordTypeEnum.BOMComponentStyleAlternate)
        {
        }

        /// <summary>
        /// Filters on BomCompId alone with the filter hidden; for example, 12 becomes the filter
        /// value "12".
        /// </summary>
        public List<BOMComponentStyleAlternate> List(int bomCompId)
        {
            var filters = new List<FilterField>();
            filters.Add(new FilterField() { IsHidden = true, PropertyName = "BomCompId", FilterValueArray = bomCompId.ToString() });
            return List(filters);
        }



        /// <summary>
        /// Returns rows only for multiple-item styles, joining through tblStyleMatrix and tblStyle
        /// on the matrix's ItemID; the using blocks dispose the reader and the connection once
        /// every row is mapped.
        /// </summary>
        internal List<BOMComponentStyleAlternate> GetListByItemId(int itemId)
        {
            var finds = new List<BOMComponentStyleAlternate>();
            DB = AppSession.GetDBContext();
            using (DB.Connection)
            {
                var sql = $@"SELECT tblBOMComponentStyleAlt.* FROM tblBOMComponentStyleAlt INNER JOIN
                         tblStyleMatrix ON tblBOMComponentStyleAlt.StyleMatrixId = tblStyleMatrix.StyleMatrixID INNER JOIN 
                         tblStyle ON tblStyleMatrix.StyleID = tblStyle.StyleID 
                         WHERE  tblStyle.StyleType = {(int)StyleTypeEnum.MultipleItem} AND tblStyleMatrix.ItemID = {itemId}";
                using (SqlDataReader rdr = DB.ExecReader(sql))
                {
                    while (rdr.Read())
                    {
                        var rec = new BOMComponentStyleAlternate()
                        {
                            Id = DBFunc.DBInt32Value(rdr, "Id", 0),
                            BomCompId = DBFunc.DBInt32Value(rdr, "BomCompId", 0),
                            AlternateItemRef = new EntityRef() { Id = DBFunc.DBInt32Value(rdr, "AltItemId", 0) },//Comp Alt Value
                            AlternateQuantityPer = DBFunc.DBDecimalValue(rdr, "AltQtyPer", 0),
                            StyleMatrixId = DBFunc.DBInt32Value(rdr, "StyleMatrixId", 0)
                        };
                        finds.Add(rec);
                    }
                    rdr.Close();
                }
            }

            return finds;
        }
    }
}
