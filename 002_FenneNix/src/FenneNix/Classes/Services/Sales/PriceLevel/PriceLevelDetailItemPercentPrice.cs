/*
 * Stores percent-based item detail rows and applies one rate to a batch of them.
 */
using System.Collections.Generic;

namespace FenneNix
{
    public class PriceLevelDetailItemPercentService : DataServiceAttributes<PriceLevelDetailItemPercent>
    {
        public PriceLevelDetailItemPercentService(SessionInfo session)
            : base(session, "tblPriceLevelDetail", "PriceLevelDetailID", RecordTypeEnum.PriceLevelDetailItemPercent, true)
        {
        }

        public void SaveAdjustment(List<PriceLevelDetail> details, decimal adjustment, PriceLevelDetailsAdjustCategoryEnum adjustCategory)
        {
            // Every element must be a PriceLevelDetailItemPercent, since the loop casts each one;
            // each row gets the same rate and is saved on its own.
            foreach (PriceLevelDetailItemPercent detail in details)
            {
                detail.Rate = adjustment;
                Save(detail);
            }
        }
    }
}
