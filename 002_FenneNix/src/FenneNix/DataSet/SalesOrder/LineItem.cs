/*
 * Abstract base for order line items. Its members are virtual so that kit subclasses can replace
 * Quantity with a value derived from child rows, and Quantity is left out of load and save.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public abstract class LineItem : IAORecord
    {
        public LineItem()
        { }

        public virtual int Id { get; set; }

        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        public virtual short LineNo { get; set; }

        public virtual EntityRef ItemRef { get; set; }

        public virtual string Description { get; set; }

        [NCExcludeFromLoad, NCExcludeFromSave]
        [UIHint("Quantity")]
        [Display(ResourceType = typeof(FenneNix.Resources.PropertyNames))]
        public virtual decimal Quantity { get; set; }

        public virtual List<CustomFieldData> CustomFields { get; set; }
    }
}
