/*
 * An abstract base for inventory ledger records. Id, RecordType, TableId and Quantity carry no
 * load or save exclusion, while the transaction, document, item, reference, bin, location and lot
 * fields are excluded from both. LotOrSerialNo and Quantity are virtual so subclasses can add
 * attributes. ValueAdjustmentFillBinTarget, for example, makes LotOrSerialNo required.
 */
namespace FenneNix
{
    public abstract class InventoryLedgerBase : IAORecord
    {
        public int Id { get; set; }
        public RecordTypeEnum RecordType { get; set; }
        public int TableId { get; set; }
        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        public RecordTypeEnum TranType { get; set; }

        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        public int DocNo { get; set; }

        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        public EntityRef ItemRef { get; set; }

        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        public int Ref1 { get; set; }
        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        public int Ref2 { get; set; }
        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        public int Ref3 { get; set; }

        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        public EntityRef BinRef { get; set; }
        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        public EntityRef LocationRef { get; set; }

        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        public virtual string LotOrSerialNo { get; set; }
        public virtual decimal Quantity { get; set; }
    }
}
