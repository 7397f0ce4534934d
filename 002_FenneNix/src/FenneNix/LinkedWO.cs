/*
 * Models a work order linked as a dependency, with a description, a work order reference, an
 * expected date, an item group, a quantity and a status. The status starts at Waiting and governs
 * whether the entry can be edited. Join attributes describe how the work order and item group
 * references are resolved.
 */
using FenneNix.Resources;
using System;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public class LinkedWO : Dependency
    {
        public LinkedWO()
        {
            this.StatusType = StatusTypeEnum.Waiting;
        }

        [Display(ResourceType = typeof(PropertyNames))]
        public string Description { get; set; }

        [NCJoinField(TableName = "tblWorkOrder", ForeignKey = "WODocNo", PrimaryKey = "NCVendorID", PrimaryName = "DocNo",
              Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.WorkOrder)]
        public EntityRef WORef { get; set; }
        
        /// <summary>
        /// Not nullable, unlike LinkedPO's ETA, so it always holds a date; if never set, it is
        /// DateTime.MinValue.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [UIHint("Date")]
        public DateTime ETA { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "tblMakeUseType", ForeignKey = "MakeUseTypeID", PrimaryKey = "MakeUseTypeID",
        PrimaryName = "MakeUseTypeName", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.ItemGroup)]
        public EntityRef ItemGroupRef { get; set; }

        public bool IsNew { get; set; }
        /// <summary>
        /// Required and must be at least 0, with its range message keyed to QuantityRequired.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        [CustomRange(Minimum = 0, PropertyName = "QuantityRequired")] 
        public override decimal Quantity { get => base.Quantity; set => base.Quantity = value; }
        public StatusTypeEnum StatusType { get; set; }

       
        #region Computed Values
        /// <summary>
        /// A new record is always editable. A saved one becomes read-only only when its status
        /// value is strictly greater than Processing, so Processing itself stays editable.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                if (IsNew) return false;
                return StatusType > StatusTypeEnum.Processing;
            }
        }
        #endregion


        #region Old Values

        public decimal MakeTime { get; set; }
        public bool IsConfigBOM { get; set; }
        #endregion
    }
}
