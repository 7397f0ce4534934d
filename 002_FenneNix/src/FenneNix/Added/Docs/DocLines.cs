using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace FenneNix
{
    /// <summary>What ship docs and receivers do alike: once their lines are loaded each quantity-tracked line gets the
    /// item's default bin at the document's location and, when asked, its fill bins and lots; after a save the next
    /// document number and the alerts; after a location change the fills move to the new location's bins.</summary>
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

        /// <summary>Next document number for a new document; alerts for the create or change.</summary>
        internal static void RunAfterSaveProcs(SessionInfo session, IDoc doc, bool isNew)
        {
            if (isNew)
                new DocNoHelper(session).SetNextDocNo(doc.TranType, doc.DocNo);
            var sessionClone = ReflectionHelper.CopyCommonProperties<SessionInfo, SessionInfo>(session, new SessionInfo());
            var alertTime = isNew ? RunAlertAfterEnum.Create : RunAlertAfterEnum.Modify;
            Task.Factory.StartNew(() => new AlertService(sessionClone).ProcessAlert((dynamic)doc, doc.TranType, alertTime));
        }

        /// <summary>The fills of the quantity-tracked lines move to the bins of the document's new location.</summary>
        internal static void ChangeLocation<TLine>(SessionInfo session, DBConn db, IDoc doc, int locationId, IEnumerable<TLine> lines)
            where TLine : FillLineItem
        {
            var binService = new BinService(session) { DB = db };
            var itemService = new ItemService(session) { DB = db };
            var filters = new List<FilterField> { new FilterField { IsHidden = true, PropertyName = "LocationRef.Id", FilterValueArray = locationId.ToString(), FieldType = DataTypeEnum.ncInt } };
            List<Bin> bins = binService.List(filters);
            foreach (var line in lines.Where(l => ConversionsHelper.IsTrackQuantityType(l.ItemType)))
                line.ChangeLocation(db, session, locationId, doc, binService, itemService, bins);
            if (SystemVariables.IsSaaS || SystemVariables.IsDebug)
                new InventoryLedgerService(session) { DB = db }.UpdateStatus(doc);
        }
    }
}
