/*
 * Manages fixed-price item detail rows. It lists them per level, scales their prices in bulk, adds
 * many items in one transaction, and looks up item ids by group, manufacturer, class or vendor.
 * AddMultipleIds passes its DB context to PriceLevelDetailItemService so the IsItemUsed checks use
 * the same context as the transaction.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using NLog;

namespace FenneNix
{
    public class PriceLevelDetailItemPriceService : DataServiceAttributes<PriceLevelDetailItemPrice>
    {
        public PriceLevelDetailItemPriceService(SessionInfo session)
            : base(session, "tblPriceLevelDetail", "PriceLevelDetailID", RecordTypeEnum.PriceLevelDetailItemPrice, true)
        {          
        }

        /// <summary>
        /// Returns every detail row whose parent is the given price level.
        /// </summary>
        public List<PriceLevelDetailItemPrice> List(int priceLevelId)
        {
            List<FilterField> filters = new List<FilterField>();
            filters.Add(new FilterField { IsHidden = true, PropertyName = "PriceLevelRef.Id", FilterValueArray = priceLevelId.ToString() });
            return List(filters);
        }

        public void SaveAdjustment(List<PriceLevelDetail> details, decimal adjustment, PriceLevelDetailsAdjustCategoryEnum adjustCategory)
        {
            var helper = new PriceLevelHelper(AppSession);
            // Every element must be a PriceLevelDetailItemPrice, since the loop casts each one.
            foreach (PriceLevelDetailItemPrice detail in details)
            {
                decimal original = 0;
                // Picks the base that the adjustment applies to: the standard price, the cost, or,
                // for any other category, the row's current new price.
                switch (adjustCategory)
                {
                    case PriceLevelDetailsAdjustCategoryEnum.StandardPrice:
                        original = detail.StdPrice;
                        break;
                    case PriceLevelDetailsAdjustCategoryEnum.Cost:
                        original = detail.StdCost;
                        break;
                    default:
                        original = detail.NewPrice;
                        break;
                }

                // Scales the base by the fraction, e.g. a base of 20 with adjustment 0.1 gives 20
                // * 0.1 + 20 = 22.
                detail.NewPrice = (original * adjustment) + original;
                Save(detail);
            }
        }

        // ids is expected to be a list of itemids
        public int AddMultipleIds(int priceLevelId, List<int> ids, PriceLevelTypeEnum priceType)
        {
            // Opens one connection and one transaction and gives the same context to the item
            // check. It returns the number of newly added items, and on any error it rolls back
            // and rethrows.
            DB = AppSession.GetDBContext();
            DB.OpenConnection();
            DB.StartTransaction();
            List<int> savedIds = new List<int>();
            var detailService = new PriceLevelDetailItemService(AppSession);
            detailService.DB = DB;
            try
            {
                foreach(int itemId in ids)
                {
                    // first check that item id is not already used
                    if (!detailService.IsItemUsed(itemId, priceLevelId))
                    {
                        // Items already on the level are skipped, so they are neither saved nor
                        // counted.
                        savedIds.Add(itemId);
                        var detail = new PriceLevelDetailItemPrice { ItemRef = new EntityRef { Id = itemId }, PriceLevelRef = new EntityRef { Id = priceLevelId} };
                        Save(detail);
                    }
                    // For customer item price and currency price levels, new rows take the item's
                    // inventory price. Once any row has been saved, the update runs after each
                    // item and covers every id saved so far, e.g. ids 4 and 9 give IN (4,9).
                    if (savedIds.Count > 0 && (priceType == PriceLevelTypeEnum.CustomerItemPrice || priceType == PriceLevelTypeEnum.CurrencyPrice))
                    {

                        string str1 = "UPDATE tblPriceLevelDetail " +
                            " SET Rate = ItemInventory.Price " +
                            " FROM ItemInventory INNER JOIN " +
                            " tblPriceLevelDetail ON ItemInventory.NCItemInventoryID = tblPriceLevelDetail.DetailID " +
                            " WHERE tblPriceLevelDetail.PriceLevelID = {0} AND ItemInventory.NCItemInventoryID IN ({1})";
                        string sql1 = string.Format(str1, priceLevelId, string.Join(",", savedIds));
                        DB.ExecNonQuery(sql1);
                    }

                }

                DB.CommitTransaction();
                return savedIds.Count;
            }
            catch
            {
                DB.RollBackTransaction();
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }

        }

        public List<int> GetItemIds(RecordTypeEnum filterType, int[] filterIds)
        {
            // Vendor filtering is the fallback: any record type other than item group,
            // manufacturer or class reads from ItemVendor by NCVendorID.
            string filterOnColumn = "NCVendorID"; string fromTable = "ItemInventory"; 
            List<int> result = new List<int>();
            switch(filterType)
            {
                case RecordTypeEnum.ItemGroup:
                    filterOnColumn = "MakeUseTypeID";
                    break;
                case RecordTypeEnum.Manufacturer:
                    filterOnColumn = "ManID";
                    break;
                case RecordTypeEnum.Class:
                    filterOnColumn = "DefaultClassId";
                    break;
                default:
                    fromTable = "ItemVendor"; 
                    break;
            }
            
            DB = AppSession.GetDBContext();
            // The connection is disposed when the block ends, which closes it for this context.
            using (DB.Connection)
            {
                DB.OpenConnection();

		 string query1 = " select NCItemInventoryID from {0} where {1} in ({2})";
                // For example, Manufacturer with ids 3 and 7 builds select NCItemInventoryID from
                // ItemInventory where ManID in (3,7).
                string sql1 = string.Format(query1, fromTable, filterOnColumn, string.Join(",", filterIds));
                using (SqlDataReader rdr = DB.ExecReader(sql1))
                {
                    while (rdr.Read())
                    {
                        result.Add(DBFunc.DBInt32Value(rdr, "NCItemInventoryID", 0));
                    }
                }
                return result;
            }
        }

    }
}
