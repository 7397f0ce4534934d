using System.Collections.Generic;

namespace FenneNix
{
    /// <summary>What ship docs and receivers do alike once their lines are loaded: each quantity-tracked line gets the
    /// item's default bin at the document's location and, when asked, its fill bins and lots.</summary>
    internal static class DocLines
    {
        internal static void PopulateBins<TLine>(SessionInfo session, RecordTypeEnum tranType, int docNo, EntityRef location,
            List<TLine> lines, bool withFillBins) where TLine : FillLineItem
        {
            var invService = new ItemHasQuantityService(session);
            foreach (var line in lines)
            {
                if (ConversionsHelper.IsTrackQuantityType(line.ItemType) && location != null)
                    line.DefaultBinId = invService.GetDefaultBinId(line.ItemRef.Id, location.Id);
            }

            if (!withFillBins)
                return;
            DBConn db = session.GetDBContext();
            try
            {
                var bins = new FillBinService(session) { DB = db }.List(tranType, docNo, null, null, null, null, null);
                var lots = new FillLotOrSerialService(session) { DB = db }.List(tranType, docNo, null, null, null, null, null, null);
                decimal binFactor = ConversionsHelper.GetFillBinFactor(tranType);
                foreach (var line in lines)
                    line.PopulateLineItemFillBin(bins, lots, binFactor);
            }
            finally
            {
                DBFunc.HandleCloseConnection(db);
            }
        }
    }
}
