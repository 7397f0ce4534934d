/*
 * Represents one sales order inside a fulfillment batch, with its customer, ship-to address,
 * promise date and fulfillment lines. Order date and back-order permission are read through the
 * joined sales order and are never saved. The ship document number is read the same way through
 * the batch result. FilledStatus is worked out from Lines once IsLoaded is set, and otherwise
 * returns whatever was last assigned, so callers must fill Lines before setting IsLoaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace FenneNix
{
    public class FulfillmentSalesOrder : IAORecord
    {
        /// <summary>
        /// Backing value returned by FilledStatus only while IsLoaded is false.
        /// </summary>
        private FilledStatusEnum _filledStatus;
        /// <summary>
        /// Lines starts as an empty list so that the sums in FilledStatus work before any lines are
        /// added. On an empty list both sums are 0, which gives None.
        /// </summary>
        public FulfillmentSalesOrder()
        {
            Lines = new List<FulfillmentSOLine>();
        }

        public int Id { get; set; }


        [NCExcludeFromLayout]
        public int BatchShipId { get; set; }


        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCColumn("SODocNo")]
        public int DocNo { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCColumn("SOTranType")]
        public RecordTypeEnum TranType { get; set; }


        /// <summary>
        /// Paired join: the sales order row is matched on both document number and transaction
        /// type, so orders of different types that share a number are not mixed up.
        /// </summary>
        [NCExcludeFromSave, NCExcludeFromLayout]
        [NCParedJoinField(TableName = "tblSalesOrder", ForeignKey = "SODocNo", PrimaryKey = "SOID", PrimaryName = "SOID", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.SalesOrder, SourceForeignKey = "SOTranType", SourcePrimaryKey = "SOTranTypeID")]
        public EntityRef DocRef { get; set; }


        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinField(TableName = "Customer", ForeignKey = "CustomerId", PrimaryKey = "NCCustomerID", PrimaryName = "FullName", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Customer)]
        public EntityRef CustomerRef { get; set; }


        /// <summary>
        /// The address is paired to CustomerRef, so the address sequence number is resolved only
        /// among that customer's addresses.
        /// </summary>
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCParedJoinField(TableName = "tblAddresses", ForeignKey = "SOAddSeq", PrimaryKey = "AddSeqNo", PrimaryName = "AddTitle", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.CustomerAddress, SourceForeignKey = "CustomerId", SourcePrimaryKey = "AddSourceID", PairedToProperty = "CustomerRef")]
        public EntityRef ShipToRef { get; set; }


        /// <summary>
        /// Pulled from the SOOrderDate column of the DocRef join and excluded from save, so a
        /// change here is not written back.
        /// </summary>
        [NCJoinFieldExtension(PropertyName = "DocRef", FieldName = "SOOrderDate")]
        [UIHint("Date")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCExcludeFromSave]
        public DateTime OrderDate { get; set; }

        [NCJoinFieldExtension(PropertyName = "DocRef", FieldName = "SOAllowBackOrder")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCExcludeFromSave]
        public Boolean AllowShipPartial { get; set; }


        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [UIHint("Date")]
        public DateTime PromiseDate { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public FilledStatusEnum FilledStatus
        {
            // For example, allocated quantities summing to 5 with unfilled quantities summing to 2
            // give All. Allocated 3 with unfilled 5 gives Partial. An excluded order, or one with
            // nothing allocated, gives None.
            get
            {
                if (IsLoaded)
                {
                    if (IsExcluded)
                    {
                        return FilledStatusEnum.None; 
                    }
                    var all = this.Lines.Sum(a => a.QuantityAllocated);
                    if (all == 0) { return FilledStatusEnum.None; }

                    // Partial only when total unfilled is strictly greater than total allocated.
                    // If the totals are equal the result is All.
                    if (this.Lines.Sum(a => a.QuantityUnfilled) > all) { return FilledStatusEnum.Partial; }

                    return FilledStatusEnum.All;
                }
                return _filledStatus;
            }
            // The assigned value is kept but ignored while IsLoaded is true.
            set
            {
                _filledStatus = value;
            }
        }


        /// <summary>
        /// Filled by the caller, not by the data layer. Its contents drive FilledStatus.
        /// </summary>
        [NCExcludeFromLoad, NCExcludeFromSave, NCExcludeFromLayout]
        public List<FulfillmentSOLine> Lines { get; set; }


        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public Boolean IsExcluded { get; set; }


        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinField(TableName = "BatchShipResult", ForeignKey = "BatchResultId", PrimaryKey = "Id", PrimaryName = "SDID", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.FulfillmentBatchResult)]
        public EntityRef BatchResultRef { get; set; }


        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCJoinFieldExtension(PropertyName = "BatchResultRef", FieldName = "SDID")]
        [NCExcludeFromSave]
        public int? ShipDocNo { get; set; }



        /// <summary>
        /// Switch that makes FilledStatus compute from Lines instead of returning the stored value.
        /// </summary>
        [NCExcludeFromSave, NCExcludeFromLoad, NCExcludeFromLayout]
        public bool IsLoaded { get; set; }


        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCExcludeFromSave, NCExcludeFromLoad]
        public Address ShipAddress { get; set; }

        /// <summary>
        /// Hands the given lines to a new FulfillmentSOLineFillSOLineService and returns what it
        /// builds. This order's own fields are not used.
        /// </summary>
        public List<FulfillmentSOLineFillSOLine> GetNewLineItemList(List<FulfillmentSOLine> lines)
        {
            var list = new FulfillmentSOLineFillSOLineService();
            return list.GetFulfillmentSOLineFillSOLineServiceObj(lines);
        }
    }
}
