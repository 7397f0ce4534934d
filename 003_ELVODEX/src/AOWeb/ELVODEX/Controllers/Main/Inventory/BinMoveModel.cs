/*
 * Supplies the data for moving stock between bins: location lookups, bins to move from and to,
 * items and lot or serial numbers in a bin, paging over pending move lines, and the final move
 * through AdjustmentService. Each public Get list method projects rows into anonymous value/text
 * objects, drawing on a matching method ending in 2 that queries a service with hidden filters.
 * LookupLists is created in the constructor, and LoadLookupLists adds to it with Dictionary.Add,
 * so a second call throws because "LocationRef" is already present.
 */
using FenneNix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Filter = FenneNix.Filter;

namespace ELVODEX
{
    public class BinMoveModel :NCDisplayModel<BinMoveDetail>
    {
        public BinMoveModel()
            : base(RecordTypeEnum.BinMoveDetail)
        {
            MenuId = 50;
            LookupLists = new Dictionary<string, IEnumerable<SelectListItem>>();
        }
        public void LoadDisplayContainers()
        {

        }

        public Dictionary<string, IEnumerable<SelectListItem>> LookupLists { get; set; }

        public void LoadLookupLists()
        {
            // Select is deferred, so the projection runs when the lookup list is enumerated.
            var locs = new LocationService(AppSession).List()
                          .Select(s => new SelectListItem { Value = s.Id.ToString(), Text = s.Name });
            LookupLists.Add("LocationRef", locs);
        }

        public List<object> GetBinToList(int id)
        {
            // Gives the active bins of location id as value/text pairs sorted by name.
            var bintolist2 = from b in GetBinToList2(id)
                             select new
                             {
                                 value = b.Id,
                                 text = b.Name
                             };
            var binToListRes = bintolist2.OrderBy(b => b.text);
            List<object> res = new List<object>();
            binToListRes.ToList().ForEach(btolist =>
            {
                res.Add(btolist);
            });
            return res;
        }

        public List<object> GetBinFromList(int id)
        {
            // Fetches every bin and filters to the location in memory, only to supply bin names.
            var binfrom1 = new BinService(AppSession).List().Where(b => b.LocationRef.Id == id).Select(b => new { id = b.Id, text = b.Name });
            var binfrom = GetBinFromList2(id);
            // The QtyDecimal preference sets the places for "N" formatting; with 2 places, 1234.5
            // shows as "1,234.50" in a culture using commas for grouping.
            int places = SessionHelper.GetPrefValue("QtyDecimal", typeof(int), 2, null);
            // The join keeps only bins that both belong to the location and hold stock; the outer
            // select just re-projects the same three fields.
            var result = from re in (from i in binfrom
                                     join b in binfrom1 on i.BinRef.Id equals b.id
                                     select new { value = i.BinRef.Id, text = b.text, qty = i.OnHand.ToString("N" + places) })
                         select new { value = re.value, text = re.text, qty = re.qty };
            var r = result.OrderBy(b => b.text);
            List<object> binfromres = new List<object>();
            r.ToList().ForEach(bin =>
            {
                binfromres.Add(bin);
            });

            return binfromres;
        }

        public List<object> GetListItem(int binId, int locationId)
        {
            var itemsinbin = GetListItem2(binId);
            int places = SessionHelper.GetPrefValue("QtyDecimal", typeof(int), 2, null);
            // Each row carries the summed bin quantity, item type, description and lot/serial
            // flag, sorted by item name.
            var itemList = itemsinbin.Select(i => new { value = i.ItemRef.Id, text = i.ItemRef.Name, qty = i.OnHand.ToString("N" + places), type = i.ItemType, description = i.ItemRef.Description, islosequired = i.TrackLotOrSerial }).OrderBy(fn => fn.text).ToList();
            var itemListRes = new List<object>(itemList);
            return itemListRes;
        }

        public List<object> GetLotOrSerial(int itemid, int binid)
        {
            // One entry per matching inventory row, unsorted and unformatted, with quantity kept
            // numeric.
            var lotorser = GetLotOrSerial2(itemid, binid).Select(los => new { number = los.LotOrSerialNo, quantity = los.OnHand });
            List<object> lotOrSerRes = new List<object>();
            lotorser.ToList().ForEach(los =>
            {
                lotOrSerRes.Add(los);
            });
            return lotOrSerRes;
        }

        public void UpdatePagingForLastLine(object doc, Paging paging, List<BinMoveDetail> list, Filter filter = null)
        {
            // Updates the record total from the list, then moves to the page given by
            // NumberOfPages.
            paging.TotalRecords = list.Count();
            paging.PageNumber = paging.NumberOfPages;
        }

        public IEnumerable<BinMoveDetail> GetListWithPaging(object doc, Paging paging, List<BinMoveDetail> list, Filter filter = null)
        {
            if (list == null)
            {
                list = new List<BinMoveDetail>();
            }
            paging.TotalRecords = list.Count();
            return list.Skip((paging.PageNumber - 1) * paging.RecordsPerPage).Take(paging.RecordsPerPage).ToList();
        }

        public List<int> CreateBinMove(List<BinMoveDetail> items)
        {
            AdjustmentService service = new AdjustmentService(AppSession);
            // Hands all move lines to MoveBins in one call and returns its integer list.
            return service.MoveBins(items);
        }

        public IEnumerable<FenneNix.Inventory> GetListItem2(int binId)
        {
            // Restricts inventory to the given bin and to rows with OnHand above zero.
            List<FilterField> recordsFilter = new List<FilterField>() { new FilterField { IsHidden = true, PropertyName = "BinRef.Id", FilterValueArray = binId.ToString() }, 
					                                                    new FilterField { IsHidden = true, PropertyName = "OnHand", FilterValueArray = "0",Operator= FilterOpEnum.ncGreaterThan} };

            // Rows are grouped per item so two lot rows of 3 and 2 become one entry of 5; lot,
            // serial, tracking flag and type come from the first row only. The result is deferred
            // and re-queries on each enumeration.
            return new FenneNix.InventoryService(AppSession).List(recordsFilter)
                           .GroupBy(i => i.ItemRef.Id)
						    .Select(g =>
						    {
						        FenneNix.Inventory itemg = new FenneNix.Inventory();
						        itemg.ItemRef = g.First().ItemRef;
						        itemg.OnHand = g.Sum(z => z.OnHand);
                                itemg.LotOrSerialNo = g.First().LotOrSerialNo;
                                itemg.LotOrSerialRef = g.First().LotOrSerialRef;
                                itemg.TrackLotOrSerial = g.First().TrackLotOrSerial;
                                itemg.ItemType = g.First().ItemType;
						        return itemg;
						    });
        }

        public List<FenneNix.Inventory> GetLotOrSerial2(int itemid, int binid)
        {
            // Item, bin and positive OnHand filters return one row per lot or serial number,
            // without grouping.
            List<FilterField> recordsFilter = new List<FilterField>() { new FilterField { IsHidden = true, PropertyName = "ItemRef.Id", FilterValueArray = itemid.ToString() }, 
                                                                        new FilterField { IsHidden = true, PropertyName = "BinRef.Id", FilterValueArray = binid.ToString() }, 
					                                                    new FilterField { IsHidden = true, PropertyName = "OnHand", FilterValueArray = "0", Operator = FilterOpEnum.ncGreaterThan} };

            return new FenneNix.InventoryService(AppSession).List(recordsFilter);
        }

        public List<Bin> GetBinToList2(int locid)
        {
            // The yes/no filter value "1" keeps only active bins.
            List<FilterField> recordsFilter = new List<FilterField>() { new FilterField { IsHidden = true, PropertyName = "LocationRef.Id", FilterValueArray = locid.ToString() },
					                                                    new FilterField { FieldType= DataTypeEnum.ncYesNo, IsHidden= true, PropertyName= "IsActive", FilterValueArray="1" }
                                                                      };

            return new BinService(AppSession).List(recordsFilter);
        }

        public IEnumerable<FenneNix.Inventory> GetBinFromList2(int locid)
        {
            List<FilterField> recordsFilter = new List<FilterField>() { new FilterField { IsHidden = true, PropertyName = "LocationRef.Id", FilterValueArray = locid.ToString() }, 
					                                                    new FilterField { IsHidden = true, PropertyName = "OnHand", FilterValueArray = "0",Operator= FilterOpEnum.ncGreaterThan} };

            // Groups stocked rows per bin and sums OnHand; only BinRef and OnHand are set on each
            // result.
            return new FenneNix.InventoryService(AppSession).List(recordsFilter)
                           .GroupBy(i => i.BinRef.Id)
                            .Select(g =>
                            {
                                FenneNix.Inventory itemg = new FenneNix.Inventory
                                {
                                    BinRef = g.First().BinRef,
                                    OnHand = g.Sum(z => z.OnHand),
                                };
                                return itemg;
                            });
        }
    }
}
