/*
 * Reads the detail rows that link other price levels to one parent level, and finds the highest
 * display order among them.
 */
using System.Collections.Generic;
using System.Linq;

namespace FenneNix
{
    public class PriceLevelDetailPriceLevelService : DataServiceAttributes<PriceLevelDetailPriceLevel>
    {
        public PriceLevelDetailPriceLevelService(SessionInfo session)
            : base(session, "tblPriceLevelDetail", "PriceLevelDetailID", RecordTypeEnum.PriceLevelDetailPriceLevel, true)
        {
        }

        public List<PriceLevelDetailPriceLevel> GetPriceLevelsDetailsWithParent(int id)
        {
            List<FilterField> filters = new List<FilterField>();
            filters.Add(new FilterField { PropertyName = "PriceLevelRef.Id", IsHidden = true, FieldType = DataTypeEnum.ncInt, FilterValueArray = id.ToString() });
            return List(filters);
        }

        public int GetLastDisplayOrderValue(int parentId)
        {
            // Returns the largest DisplayOrder among the parent's rows, e.g. orders 0, 2 and 1
            // give 2. With no rows it returns -1, so adding one gives 0 for a first row.
            List<PriceLevelDetailPriceLevel> priceLevels = GetPriceLevelsDetailsWithParent(parentId);
            int result = -1;
            if (priceLevels.Count > 0)
            {
                result = priceLevels.OrderByDescending(r => r.DisplayOrder).FirstOrDefault().DisplayOrder;
            }
            return result;
        }
    }
}
