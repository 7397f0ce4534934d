/*
 * Builds, counts, lists and deletes bin-level fill records for document lines, stored as rows of
 * tblItemLot. PopulateStructure derives a row's key from a document and a line: item, transaction
 * type, document number and three reference numbers whose meaning depends on the document type.
 * The SQL helpers then filter rows by that same key, optionally narrowed to a single bin. Rows
 * written with refs from PopulateStructure can only be found again if the same refs are rebuilt
 * the same way. Most database helpers close the connection in a finally block via
 * DBFunc.HandleCloseConnection.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Web;

namespace FenneNix
{
    /// <summary>
    /// Service for the FillBin Class
    /// </summary>
    public class FillBinService : DataServiceAttributes<FillBin>
    {
        #region Constructors
        /// <summary>
        /// Class Constructor
        /// </summary>
        /// <param name="session">Current Session Wrapper</param>
        public FillBinService(SessionInfo session)
            : base(session, "tblItemLot", "ItemLotID", RecordTypeEnum.FillBin, true)
        {
        }
        #endregion Constructors

        #region CRUD Functions

        /// <summary>
        /// Builds a FillBin for the given document line, bin and quantity
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="fi"></param>
        /// <param name="binId"></param>
        /// <param name="qty"></param>
        /// <param name="isFrom"></param>
        /// <returns></returns>
        public FillBin PopulateStructure(IDoc doc, FillLineItem fi, int binId, decimal qty, bool isFrom = true)
        {
            FillBin fb = new FillBin();

            // IsFrom is only taken from the caller for transfer lines; for any other document the
            // inner PopulateStructure resets it to false.
            if (fi is TransferLineItem)
                fb.IsFrom = isFrom;

            fb.BinRef = new EntityRef()
            {
                Id = binId
            };


            // Fills the key fields, including Ref1–Ref3, from the document and line before the
            // quantity is set.
            PopulateStructure(doc, fi, fb);

            fb.Quantity = qty;

            return fb;
        }

        /// <summary>
        /// Copies date, transaction type, item and document number, then sets Ref1–Ref3 by document
        /// type so that each line's rows get a distinct key. For purchase orders, sales orders and
        /// other types the refs are left as they were on the passed-in object.
        /// </summary>
        internal FillBinBase PopulateStructure(IDoc doc, FillLineItem fi, FillBinBase fb)
        {
            fb.Date = doc.Date;
            fb.TranType = doc.TranType;
            fb.ItemRef = fi.ItemRef;
            fb.DocNo = doc.DocNo;
            if (!(doc is Transfer))
                fb.IsFrom = false;

            switch(doc.TranType)
            {
                // Shipping documents and customer returns require the line to be a
                // ShipDocLineItem; any other line type throws InvalidCastException on the cast.
                case RecordTypeEnum.ShipDoc:
                case RecordTypeEnum.CustomerReturn:
                    ShipDocLineItem sdli = (ShipDocLineItem)fi;
                    fb.Ref1 = sdli.LinkedInfo.DocNo;
                    fb.Ref2 = (int)sdli.LinkedInfo.TranType;
                    fb.Ref3 = fi.LineNo;
                    fb.UomConversionRate = sdli.UomConversionRate;
                    break;

                // Same key layout as shipping documents, but the line must be a ReceiverLineItem.
                case RecordTypeEnum.Receiver:
                case RecordTypeEnum.VendorReturn:
                    ReceiverLineItem rli = (ReceiverLineItem)fi;
                    fb.Ref1 = rli.LinkedInfo.DocNo;
                    fb.Ref2 = (int)rli.LinkedInfo.TranType;
                    fb.Ref3 = fi.LineNo;
                    fb.UomConversionRate = rli.UomConversionRate;
                    break;

                case RecordTypeEnum.Transfer:
                    // Transfers keep one line with two sides: the from side is stored with Ref1=-1
                    // and the to side with Ref1=1. Ref2 and Ref3 are not set here.
                    fb.Ref1 = fb.IsFrom ? -1 : 1;
                    break;

                case RecordTypeEnum.WorkOrder:
                case RecordTypeEnum.Disassembly:
                    // fi could be a Header (no need to do anything) or Component (so we do)
                    if (fi is WorkOrderComponent)
                    {
                        // GetWOStep
                        WorkOrderBase wo = doc as WorkOrderBase;
                        // Header lines of a work order skip this block, so only component rows get
                        // step-based refs.
                        WorkOrderComponent woComp = fi as WorkOrderComponent;
                        // First throws InvalidOperationException if no step has the component's
                        // WOPID.
                        WorkOrderStep woStep = wo.Steps.First(i => i.Id == woComp.WOPID);

                        // Ref1 is the step's StepRef.Id and Ref2 the component Id, so the same
                        // item used in two steps gives two separate keys.
                        fb.Ref1 = woStep.StepRef.Id;
                        fb.Ref2 = woComp.Id;
                    }
                    break;
                case RecordTypeEnum.RepairOrder:
                    // fi could be a Header (no need to do anything) or Component (so we do)
                    if (fi is RepairOrderItemComponent)
                    {
                        // Get the parent line item
                        RepairOrder ro = doc as RepairOrder;
                        // Only component lines of a repair order are keyed; the parent line is
                        // found by ParentId, and First throws if none matches.
                        RepairOrderItemComponent roComp = fi as RepairOrderItemComponent;
                        RepairOrderLineItem roStep = ro.LineItems.First(i => i.Id == roComp.ParentId);

                        // Ref1 is the parent line's LineNo and Ref2 the component's own LineNo.
                        fb.Ref1 = roStep.LineNo;
                        fb.Ref2 = roComp.LineNo;
                    }
                    break;
                case RecordTypeEnum.PurchaseOrder:
                    break;
                case RecordTypeEnum.SalesOrder:
                    break;
                default:
                    break;
            }
            return fb;
        }

        /// <summary>
        /// Shared WHERE clause that matches every bin row of one fill line. Its placeholders take
        /// item, transaction type, document number and Ref1–Ref3, in that order.
        /// </summary>
        private const string _filterString = " WHERE ItemLotItemID = {0} AND ItemLotTxnTypeID = {1} AND ItemLotSourceID = {2}"
            + " AND ItemLotRefNo1 = {3} AND ItemLotRefNo2 = {4} AND ItemLotRefNo3 = {5} ";

        /// <summary>
        /// Returns the total ItemLotQty across all bins for one fill line, not a row count. GROUP
        /// BY collapses the match to a single row; when nothing matches there is no row, ExecScalar
        /// returns null and the result stays 0.
        /// </summary>
        internal decimal GetFillLineItemRollup(int itemId, RecordTypeEnum tranType, int docNo, int ref1, int ref2, int ref3)
        {
            decimal count = 0;
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("SELECT SUM(ItemLotQty) AS SumQty FROM tblItemLot");
                sb.AppendLine(string.Format(_filterString, itemId, (int)tranType, docNo, ref1, ref2, ref3));
                sb.AppendLine(" GROUP BY ItemLotItemID, ItemLotTxnTypeID, ItemLotSourceID, ItemLotRefNo1, ItemLotRefNo2, ItemLotRefNo3");
                object scalar = DB.ExecScalar(sb.ToString());
                if (scalar != null)
                    count = Convert.ToDecimal(scalar);
            }
            catch
            {
                throw;
            }
            finally { DBFunc.HandleCloseConnection(DB); }

            return count;
        }

        /// <summary>
        /// Loads the fillbin for the given parameters
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="tranType"></param>
        /// <param name="docNo"></param>
        /// <param name="ref1"></param>
        /// <param name="ref2"></param>
        /// <param name="ref3"></param>
        /// <param name="binId"></param>
        /// <returns></returns>
        internal FillBin Load(int itemId, RecordTypeEnum tranType, int docNo, int ref1, int ref2, int ref3, int binId)
        {
            // Same key as _filterString plus the bin, so at most one fill line's row for that bin
            // is expected.
            return Load(string.Format(" WHERE ItemLotItemID = {0} AND ItemLotTxnTypeID = {1} AND ItemLotSourceID = {2}"
            + " AND ItemLotRefNo1 = {3} AND ItemLotRefNo2 = {4} AND ItemLotRefNo3 = {5}  AND ItemLotBinID = {6}",
                itemId, (int)tranType, docNo, ref1, ref2, ref3, binId));
        }


        /// <summary>
        /// Delete the record from the Database (Looks up first to provide data for needed)
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override bool Delete(int id)
        {
            // Loads the row first because deletion goes by key fields rather than by ItemLotID.
            FillBin fb = Load(id);
            return Delete(fb.ItemRef.Id, fb.TranType, fb.DocNo, fb.Ref1, fb.Ref2, fb.Ref3, fb.BinRef.Id);
        }

        /// <summary>
        /// Delete the record from the Database based on the key fields
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="tranType"></param>
        /// <param name="docNo"></param>
        /// <param name="ref1"></param>
        /// <param name="ref2"></param>
        /// <param name="ref3"></param>
        /// <param name="binId"></param>
        internal bool Delete(int itemId, RecordTypeEnum tranType, int docNo, int ref1, int ref2, int ref3, int? binId = null)
        {
            // With binId null every bin row of the line is removed; otherwise only the row for
            // that bin.
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(string.Format("Delete from {0} ", TableName));
                sb.AppendLine(string.Format(_filterString, itemId, (int)tranType, docNo, ref1, ref2, ref3));
                if (binId != null)
                {
                    sb.AppendLine(string.Format(" AND ItemLotBinID = {0}", (int)binId));
                }
                DB.ExecNonQuery(sb.ToString());
            }
            catch
            {
                throw;
            }
            finally { DBFunc.HandleCloseConnection(DB); }
            return true;
        }


        /// <summary>
        /// Matches on item, transaction type and document number only, ignoring Ref1–Ref3. Rows for
        /// that item on every line of the document are removed.
        /// </summary>
        internal bool Delete(int itemId, RecordTypeEnum tranType, int docNo, int? binId = null)
        {
            try
            {
                // When binId is null the format string has no {4}, so the extra binId argument is
                // ignored.
                string cmd = string.Format("Delete from {0}  WHERE ItemLotItemID = {1} AND ItemLotTxnTypeID = {2} AND ItemLotSourceID = {3}" + (binId == null ? "" : "  AND ItemLotBinID = {4}"),
                    TableName, itemId, (int)tranType, docNo, binId);
                DB.ExecNonQuery(cmd);
            }
            catch
            {
                throw;
            }
            finally { DBFunc.HandleCloseConnection(DB); }
            return true;
        }




        #endregion CRUD Functions

        #region ListFunctions

        ///<summary>
        ///Gets the number of FillBins that exist for provide Fillline item
        ///</summary>
        ///<param name="doc"></param>
        ///<param name="fi"></param>
        ///<returns></returns>
        public int GetListCount(IDoc doc, FillLineItem fi)
        {
            // Builds a throwaway FillBin only to derive Ref1–Ref3 the same way they are stored.
            // For example, a transfer from-side line yields Ref1=-1 and so counts only from-side
            // rows.
            FillBinBase fb = PopulateStructure(doc, fi, new FillBin());
            return GetListCount(doc.TranType, doc.DocNo, fi.ItemRef.Id, fb.Ref1, fb.Ref2, fb.Ref3);
        }


        /// <summary>
        /// Gets the count of FillBins for the given doc lineItem
        /// </summary>
        /// <param name="tranType"></param>
        /// <param name="docNo"></param>
        /// <param name="itemId"></param>
        /// <param name="ref1"></param>
        /// <param name="ref2"></param>
        /// <param name="ref3"></param>
        /// <returns></returns>
        public int GetListCount(RecordTypeEnum tranType, int docNo, int itemId, int ref1, int ref2, int ref3)
        {
            // Gets a database context on first use if none is held yet.
            if (DB == null)
                DB = AppSession.GetDBContext();

            int count = 0;
            try
            {
                // Unlike the other queries here, the connection is opened explicitly before
                // querying; the finally block closes it again.
                DB.OpenConnection();
                StringBuilder sb = new StringBuilder();
                sb.Append("SELECT COUNT(*) FROM {0} WHERE ItemLotTxnTypeID = {1}");
                sb.Append(" AND ItemLotSourceID = {2}");
                sb.Append(" AND ItemLotItemID = {3}");
                sb.Append(" AND ItemLotRefNo1 = {4}");
                sb.Append(" AND ItemLotRefNo2 = {5}");
                sb.Append(" AND ItemLotRefNo3 = {6}");

                // Table name is {0}, so the filter placeholders are shifted by one compared with
                // _filterString.
                string queryStr = string.Format(sb.ToString(), TableName, (int)tranType, docNo, itemId
                    , ref1, ref2, ref3);

                count = Convert.ToInt32(DB.ExecScalar(queryStr));
            }
            catch
            {
                throw;
            }
            finally { DBFunc.HandleCloseConnection(DB); }

            return count;
        }

        /// <summary>
        /// Lists Lot information for the current Doc TranType/DocNo/ItemId/Refs/Bin
        /// </summary>
        /// <param name="tranType"></param>
        /// <param name="docNo"></param>
        /// <param name="itemId"></param>
        /// <param name="ref1"></param>
        /// <param name="ref2"></param>
        /// <param name="ref3"></param>
        /// <param name="binId"></param>
        /// <returns></returns>
        public List<FillBin> List(RecordTypeEnum tranType, int docNo, int? itemId = null, int? ref1 = null, int? ref2 = null, int? ref3 = null, int? binId = null)
        {
            // Turns the key values into filter fields and passes them to the base List, with null
            // and an empty string as its other two arguments.
            return List(GetFilters(tranType, docNo, itemId, ref1, ref2, ref3, binId), null, "");
        }

        /// <summary>
        /// TranType and DocNo are always filtered; each other field is added only when a value is
        /// given, so null means any value. The property names refer to FillBin properties, not to
        /// column names.
        /// </summary>
        internal List<FilterField> GetFilters(RecordTypeEnum tranType, int docNo, int? itemId, int? ref1, int? ref2, int? ref3, int? binId)
        {
            List<FilterField> ffs = new List<FilterField>();
            ffs.Add(new FilterField()
            {
                IsHidden = true,
                PropertyName = "TranType",
                FilterValueArray = ((int)tranType).ToString()
            });
            ffs.Add(new FilterField()
            {
                IsHidden = true,
                PropertyName = "DocNo",
                FilterValueArray = docNo.ToString()
            });
            if (itemId != null)
            {
                ffs.Add(new FilterField()
                {
                    IsHidden = true,
                    PropertyName = "ItemRef.Id",
                    FilterValueArray = itemId.ToString()
                });
            }
            if(ref1 != null)
            {
                ffs.Add(new FilterField()
                {
                    IsHidden = true,
                    PropertyName = "Ref1",
                    FilterValueArray = ref1.ToString()
                });
            }
            if (ref2 != null)
            {
                ffs.Add(new FilterField()
                {
                    IsHidden = true,
                    PropertyName = "Ref2",
                    FilterValueArray = ref2.ToString()
                });
            }
            if (ref3 != null)
            {
                ffs.Add(new FilterField()
                {
                    PropertyName = "Ref3",
                    FilterValueArray = ref3.ToString()
                });
            }
            if (binId !=null)
            {
                ffs.Add(new FilterField()
                {
                    IsHidden = true,
                    PropertyName = "BinRef.Id",
                    FilterValueArray = binId.ToString()
                });
            }
            return ffs;
        }
        #endregion


        /// <summary>
        /// Rewrites each Quantity in place through ConversionsHelper.FixFillBinQuantity. The flag
        /// is true for the from side of a transfer and for work order or disassembly rows with a
        /// non-zero Ref1, the component rows that PopulateStructure keys by step.
        /// </summary>
        public void PrepareListForDisplay(List<FillBin> bins)
        {
            bins.ForEach(i => { i.Quantity = ConversionsHelper.FixFillBinQuantity(i, i.TranType, i.TranType == RecordTypeEnum.Transfer && i.IsFrom
                || ((i.TranType == RecordTypeEnum.WorkOrder || i.TranType == RecordTypeEnum.Disassembly) && i.Ref1 != 0)); });
        }



        /// <summary>
        /// True when no other row has the same key and bin. A non-zero id excludes that row, so an
        /// existing record does not count against itself when it is updated; id 0 means a new
        /// record with nothing to exclude.
        /// </summary>
        internal bool IsUniqueFillBin(int itemId, RecordTypeEnum tranType, int docNo, int ref1, int ref2, int ref3, int binId, int id)
        {

            int count = 0;
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SELECT COUNT(*) FROM " + TableName);
            sb.AppendLine(string.Format(_filterString, itemId, (int)tranType, docNo, ref1, ref2, ref3));
            sb.AppendLine(" AND ItemLotBinID = " + binId);
            // For example, updating row 42 matches rows with the same key and bin except ItemLotID
            // 42; any remaining match makes the result false.
            if (id != 0)
            {
                sb.AppendLine(" AND ItemLotID <> " + id);
            }                
            object scalar = DB.ExecScalar(sb.ToString());
            if (scalar != null)
                count = Convert.ToInt32(scalar);

            return count == 0;
        }

        /// <summary>
        /// Returns a FillBin with only its bin set, taken from the line's DefaultBinId, with the
        /// name loaded through BinService. Key fields and quantity are left for the caller to fill.
        /// </summary>
        public FillBin ApplyCompanyRules(FillLineItem line)
        {
            FillBin fb = new FillBin();

            var bin = new BinService(AppSession).Load(line.DefaultBinId);
            fb.BinRef = new EntityRef()
            {
                Id = line.DefaultBinId,
                Name = bin.Name
            };
            return fb;
        }
    }
}
