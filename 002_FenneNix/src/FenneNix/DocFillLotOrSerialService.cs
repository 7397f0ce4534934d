/*
 * Service for document lot or serial records in tblItemLotNumbers that builds a new record's
 * defaults and adjusts quantities for display. ApplyCompanyRules fills a fresh record from a fill
 * line: the line's default bin, the lot or serial custom field set, an expiry date pushed forward
 * by the company's DefaultExpiryDays preference, and the item's warranty type and days. Delete and
 * Save throw NotImplementedException.
 */
using System;
using System.Collections.Generic;

namespace FenneNix
{
    public class DocFillLotOrSerialService : DataServiceAttributes<DocFillLotOrSerial>
    {
        private const string _filterString = @" WHERE ILNoItemID={0} AND ILNoTxnTypeID={1} AND ILNoSourceID={2} AND ILNoRefNo1={3} AND ILNoRefNo2={4} AND ILNoRefNo3={5} AND ILNoBinID={6} ";

        public DocFillLotOrSerialService(SessionInfo session)
            : base(session, "tblItemLotNumbers", "ILNoID", RecordTypeEnum.DocFillLotOrSerial, true)
        { }

        public override bool Delete(int id)
        {
            throw new NotImplementedException();
        }

        public override DocFillLotOrSerial Save(DocFillLotOrSerial data)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Each lookup opens its own service on the same session. The bin and the item are loaded
        /// by the ids on the line, so the line must carry a DefaultBinId and a non-null ItemRef.
        /// </summary>
        public DocFillLotOrSerial ApplyCompanyRules(FillLineItem line)
        {
            DocFillLotOrSerial result = new DocFillLotOrSerial();

            // bin
            Bin bin = new BinService(AppSession).Load(line.DefaultBinId);
            result.BinRef = new EntityRef { Id = line.DefaultBinId, Name = bin.Name };

            //custom fields
            CustomFieldDataService srv = new CustomFieldDataService(AppSession);
            // The same table name is used to load the schema and to build the custom field list,
            // so the new record gets the empty custom fields of the lot or serial master.
            var schema = srv.LoadCustomFieldSchema(false, "tblItem_LotSer");
            result.CustomFields = srv.SetupCustomFields("tblItem_LotSer", schema, false);

            // expiration date
            CompanyPrefService prefSrv = new CompanyPrefService(AppSession);
            // The preference is read as Int32 with 0 as fallback, and dynamic lets AddDays take it
            // without a cast. Example: with a preference of 30, the expiry becomes today plus 30
            // days; with no preference, it stays today.
            dynamic expiryDays = prefSrv.GetPrefValue("DefaultExpiryDays", typeof(Int32), 0);
            result.ExpirationDate = result.ExpirationDate.AddDays(expiryDays);

            // set default warranty type & days - based on item
            ItemHasQuantityService iService = new ItemHasQuantityService(AppSession);
            ItemHasQuantity item = iService.Load(line.ItemRef.Id);
            // The warranty is copied only when the item has a warranty type with a nonzero id.
            // Otherwise WarrantyTypeRef is left unset and WarrantyDays stays 0.
            if (item.WarrantyTypeRef != null && item.WarrantyTypeRef.Id != 0)
            {
                WarrantyTypeService wService = new WarrantyTypeService(AppSession);
                WarrantyType wType = wService.Load(item.WarrantyTypeRef.Id);
                result.WarrantyTypeRef = item.WarrantyTypeRef;
                result.WarrantyDays = wType.Days;
            }
            return result;
        }

        /// <summary>
        /// Prepare the lots for json serialization so it can be displayed in the UI accordingly.
        /// </summary>
        public void PrepareListForDisplay(List<DocFillLotOrSerial> lots)
        {
            lots.ForEach(i => {
                // This is the same from-side rule the custom service uses: a transfer flagged
                // IsFrom, or a work order or disassembly row with a nonzero Ref1.
                bool isTransferFrom = ((i.TranType == RecordTypeEnum.Transfer && i.IsFrom)
                                         || (i.TranType == RecordTypeEnum.WorkOrder || i.TranType == RecordTypeEnum.Disassembly) && i.Ref1 != 0);
                i.Quantity = ConversionsHelper.FixFillBinQuantity(i, i.TranType, isTransferFrom);
            });
        }
    }
}
