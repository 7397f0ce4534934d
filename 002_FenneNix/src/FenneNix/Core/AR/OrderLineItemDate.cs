/*
 * Represents one dated delivery split of an order line, mapped to SOID-prefixed columns with its
 * own Id, DocNo, TranType, ItemRef and LineNo. The constructor seeds PromiseDate with the current
 * local time, and the PromiseDate override only maps it to SOIDShipDate. QuantityUnfilled follows
 * the same rule as in OrderLineItem. IsCleared here is neither loaded nor saved, so it stays false
 * unless code sets it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class OrderLineItemDate : LineItemShipDate, IAORecord
    {
        public OrderLineItemDate(){
            this.PromiseDate = DateTime.Now;
        }

        [UIHint("Quantity")]
        [NCColumn("SOIDQuantity")]
        [Range(0, Double.MaxValue, ErrorMessageResourceName = "Range",
               ErrorMessageResourceType = typeof(FenneNix.Resources.ValidationErrors))]
        public override decimal Quantity { get; set; }

        [UIHint("Quantity")]
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public virtual decimal QuantityFilled { get; internal set; }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromImport]
        [NCReadOnly]
        [UIHint("Quantity")]
        public decimal QuantityUnfilled {
            get
            {
                // Example: Quantity 5 and QuantityFilled 2 give 3; a cleared split gives 0.
                if (this.IsCleared)
                    return 0;

                if (this.QuantityFilled > this.Quantity)
                    return 0;

                return this.Quantity - this.QuantityFilled;
            }
        }

        public virtual List<CustomFieldData> CustomFields {get;set;}

        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        public virtual string CustomFieldTable { get { return "tblSalesOrderShipDate"; } }

        [UIHint("Date")]
        [NCColumn("SOIDShipDate")]
        public override DateTime PromiseDate { get { return base.PromiseDate; } set { base.PromiseDate = value; } }

        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        public bool IsCleared { get; set; }

        [NCColumn("SOIDCntr")]
        public virtual int Id { get; set; }

        [NCExcludeFromLayout]
        [NCColumn("SOIDSOID")]
        public int DocNo { get; set; }

        [NCExcludeFromLayout]
        [NCColumn("SOIDSOTranTypeID")]
        public RecordTypeEnum TranType { get; set; }

        [NCExcludeFromLayout]
        [NCJoinField(TableName="ItemInventory",  ForeignKey = "SOIDSOIItemID", PrimaryKey = "NCItemInventoryID", PrimaryName = "FullName", 
                      Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Item)]
        public EntityRef ItemRef { get; set; }

        [NCExcludeFromLayout]
        [NCColumn("SOIDSOIDisplayOrder")]
        public int LineNo { get; set; }

    }
}
