/*
 * One ship-to split of a sales order line: the quantity sent to one address on one promise date.
 * The NC attributes map its columns and joins. QuantityUnfilled is computed and is never stored.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class LineItemShipTo : IAORecord
    {

        [NCColumn("SOILCntr")]
        public int Id { get; set; }
        [NCExcludeFromLayout, NCColumn("SOILSOID")]
        public int DocNo { get; set; }

        [NCExcludeFromLayout, NCColumn("SOILSOTranTypeID")]
        public RecordTypeEnum TranType { get; set; }

        /// <summary>
        /// A left join, so a row whose item is missing from ItemInventory is still returned, with
        /// an empty item reference.
        /// </summary>
        [NCExcludeFromLayout, NCJoinField(TableName = "ItemInventory", ForeignKey = "SOILSOIItemID", 
            PrimaryKey = "NCItemInventoryID", PrimaryName = "FullName", Type = JoinTypeEnum.Left, 
            RecordType = RecordTypeEnum.Item)]
        public EntityRef ItemRef { get; set; }


        // Start SalesOrderItemShipDate references 
        [NCExcludeFromLayout, NCColumn("SOILSOIDisplayOrder")]
        public int LineNo { get; set; }

        [NCExcludeFromLayout, NCColumn("SOILSOIDShipDate")]
        public DateTime PromiseDate { get; set; }

        /// <summary>
        /// The paired join matches SOILAddSeqNo to AddSeqNo and also SOILCustomerID to AddSourceID.
        /// This picks the address of this customer, not just any address with that sequence number.
        /// Because it is an inner join, rows without such an address are dropped.
        /// </summary>
        [NCParedJoinField(TableName = "tblAddresses", ForeignKey = "SOILAddSeqNo",
            PrimaryKey = "AddSeqNo", PrimaryName = "AddTitle", Type = JoinTypeEnum.Inner,
            RecordType = RecordTypeEnum.CustomerAddress, SourceForeignKey = "SOILCustomerID", SourcePrimaryKey = "AddSourceID")]

        public EntityRef ShipToRef { get; set; }
        // End SalesOrderItemShipDate references

        [NCColumn("SOILQuantity")]
        public decimal Quantity { get; set; }

        [NCColumn("SOILShipped")]
        public decimal QuantityFilled { get; set; }

        /// <summary>
        /// Never negative. For example, 5 ordered and 2 shipped gives 3, and 5 ordered and 7
        /// shipped gives 0.
        /// </summary>
        [UIHint("Quantity"), NCExcludeFromSave, NCExcludeFromLoad]
        public decimal QuantityUnfilled
        {
            get
            {
                if (QuantityFilled > Quantity)
                {
                    return 0;
                }
                else
                {
                    return (Quantity - QuantityFilled);
                }
            }
        }

    }
}
