/*
 * Abstract base for order line items that adds a document number, transaction type, shipped
 * quantity, clearing flags and unit-of-measure fields to LineItem. QuantityUnfilled is derived
 * from Quantity, QuantityFilled and IsCleared rather than stored. Subclasses override the virtual
 * members to attach their own column mappings.
 */
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public abstract class OrderLineItem : LineItem
    {
        public virtual int DocNo { get; set; }

        public virtual RecordTypeEnum TranType { get; set; }

        [NCExcludeFromSave]
        [UIHint("Quantity")]
        public virtual decimal QuantityFilled { get; internal set; }

        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        [NCExcludeFromImport]
        [NCReadOnly]
        [UIHint("Quantity")]
        public decimal QuantityUnfilled
        {
            get 
            {
                // A cleared line counts as fully handled. Example: Quantity 10 and QuantityFilled
                // 4 give 6, QuantityFilled 12 gives 0 instead of -2, and any cleared line gives 0.
                if (this.IsCleared)
                    return 0;

                if (this.QuantityFilled > this.Quantity)
                    return 0;

                return this.Quantity - this.QuantityFilled;
            }
            // Empty setter: assignments are discarded, and every read recomputes the value.
            protected set { }
        }

        public virtual string LineInstructions { get; set; }

        public virtual string CustomFieldTable { get; set; }

        public virtual EntityRef UomRef { get; set; }

        public virtual decimal UomConversionRate { get; set;}

        public virtual bool IsCleared { get; set; }

        public virtual bool IsManuallyCleared { get; set; }

        [NCExcludeFromLayout]
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public virtual bool QuantityIsEditable
        {
            // Always true here; because it is virtual, a subclass may return false.
            get { return true; }
        }

        [NCJoinFieldExtension(FieldName = "NCItemTypeID", PropertyName = "ItemRef")]
        [NCExcludeFromSave]
        [NCReadOnly]
        public virtual ItemTypeEnum ItemType { get; set;}

        [NCJoinFieldExtension(FieldName = "MftgPartNumber", PropertyName = "ItemRef")]
        [NCExcludeFromSave]
        [NCReadOnly]
        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        public virtual string ManufacturerPartNo { get; set; }
    }
}
