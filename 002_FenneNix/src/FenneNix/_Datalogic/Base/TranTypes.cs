/*
 * Describes a transaction type: its names, display order, list, line and lot factors, and
 * sync-queue position. refTranTypeService binds it to the refTranType source, keyed by TxnTypeID.
 * Instances compare by SyncQOrder, so a list of them sorts into sync order.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class TranType : IComparable
    {
        public Int16 TxnTypeID { get; set; }
        public string TxnTypeName { get; set; }
        public string TxnTypeQBName { get; set; }
        public Int16 TxnTypeDisplayOrder { get; set; }
        public Int16 TxnTypeActive { get; set; }
        public string ObjName { get; set; }
        public bool IsTxn { get; set; }
        public Int16 ListID { get; set; }
        public string ListName { get; set; }
        public Int16 LineFactor { get; set; }
        public Int16 LotFactor { get; set; }
        public Int16 SyncQOrder { get; set; }
        public string RoleGroup { get; set; }
        public string NCTable { get; set; }

        /// <summary>
        /// Compares on SyncQOrder alone, ascending. For example, orders 3 and 1 compare as
        /// positive, so the 1 comes first. A null argument returns 1, so null sorts ahead of any
        /// instance.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null) return 1;

            TranType otherSyncItem = obj as TranType;
            return this.SyncQOrder.CompareTo(otherSyncItem.SyncQOrder);
        }

        public Int16 ParentTxnTypeId { get; set; }
    }

    public class refTranTypeService : DataServiceNonFields<TranType>
    {
        public refTranTypeService(SessionInfo session)
            : base(session, "refTranType", "TxnTypeID")
        { }
    }
}
