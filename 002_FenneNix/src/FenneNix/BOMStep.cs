/*
 * One step of a bill of materials, stored with BOMProcessID as its key and BOMID naming its parent
 * BOM. The step's process and description come from a join on tblProcess, and its location is
 * reached through that process row. Components are child BOMComponent records matched on their
 * BOMStepId, and the cost fields are read but not saved, with TotalCost summed from them.
 */
namespace FenneNix
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using FenneNix.Resources;

    [NCCompositeClass(ChildType = RecordTypeEnum.BOMComponent, JoinedOn = new string[] { "Id=BOMStepId" })]
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "StepRef.Name", ChildOfProperty="BOMId")]   
    public class BOMStep : IAORecord
    {
        // Components starts as an empty list, and new steps start active.
        public BOMStep()
        {
            Components = new List<BOMComponent>();
            IsActive = true;
        }
        [NCColumn(Name = "BOMProcessID")]
		[NCReadOnly]
		[Display(ResourceType = typeof(PropertyNames))]
		public int Id { get; set; }

		// Filled by whoever creates the step, as CreateBomStruture does with the new BOM's Id.
		[NCColumn(Name = "BOMID")]
		[NCReadOnly]
		[NCExcludeFromRole]
		[Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
		public int BOMId { get; set; }

		[Display(ResourceType = typeof(PropertyNames))]
		[NCJoinField(TableName = "tblProcess", ForeignKey = "ProcessID", PrimaryKey = "ProcessID", PrimaryName = "ProcessName", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Step)]
		[Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
		public EntityRef StepRef { get; set; }

	    [Display(ResourceType = typeof(PropertyNames))]
		[NCExcludeFromImport]
        public short DisplayOrder { get; set; }

		// Must be zero or more; the unit it counts in is set by UomRef.
		[Display(ResourceType = typeof(PropertyNames))]
		[Range(0d, Int32.MaxValue, ErrorMessageResourceType = typeof(ValidationErrors), ErrorMessageResourceName = "Range")]
		public decimal TimeToComplete { get; set; }

		[Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
		[Display(ResourceType = typeof(PropertyNames))]
		[NCJoinField(TableName = "tblUnitOfMeasure", ForeignKey = "TimeUOMID", PrimaryKey = "UOMID", PrimaryName = "UOMShort", PrimaryDesc = "UOMMeasure", Type = JoinTypeEnum.Inner)]
		public EntityRef UomRef { get; set; }

	    [NCExcludeFromImport]
		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		[NCExcludeFromLayout]
		public List<BOMComponent> Components { get; set; }

		[NCExcludeFromImport]
		[NCExcludeFromSave]
		[Display(ResourceType = typeof(PropertyNames))]
		[NCJoinFieldExtension(PropertyName = "StepRef", FieldName = "ProcessDescription")]
		public string Description { get; set; }

		// Joined through StepRef: the process row's LocationID picks the tblLocations row, so a
		// step's location follows its process.
		[NCExcludeFromImport]
		[NCExcludeFromSave]
		[Display(ResourceType = typeof(PropertyNames))]
		[NCJoinedJoinField(TableName = "tblLocations", ForeignKey = "LocationID", PrimaryKey = "LocID", PrimaryName = "LocLocation", Type = JoinTypeEnum.Inner, SourceProperty = "StepRef", RecordType = RecordTypeEnum.Location)]
		public EntityRef LocationRef { get; set; }

	    [NCExcludeFromImport]
		[NCExcludeFromSave]
		[UIHint("Cost")]
		public decimal PartsCost { get; set; }

		[NCExcludeFromImport]
		[NCExcludeFromSave]
		[UIHint("Cost")]
		public decimal NonPartsCost { get; set; }

		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		[UIHint("Cost")]
		[NCExcludeFromImport]
		public decimal TotalCost { get { return (PartsCost + NonPartsCost); } }

		[Display(ResourceType = typeof(PropertyNames))]
		public bool IsActive { get; set; }
	}
}
