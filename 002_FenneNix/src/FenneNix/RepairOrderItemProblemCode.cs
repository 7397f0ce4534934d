/*
 * Holds one problem-code row for a repair order item, with attributes giving each property's
 * column, display resource and limits; ProblemCodeRef is declared as a left join from
 * ROIPCProblemCodeID to tblProblemCode's ID, named by Description.
 */
using System;
using System.Collections.Generic;

namespace FenneNix
{
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "Id")]
    public class RepairOrderItemProblemCode : IAORecord
    {
        /// <summary>
        /// Both exclusions sit on a getter-only property, which cannot receive a loaded value
        /// anyway.
        /// </summary>
        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        public string CustomFieldTable
        {
            get
            {
                // Same table name the service passes to its base constructor; keep the two in
                // step.
                return "tblRepairOrderItemProblemCode";
            }
        }

        public List<CustomFieldData> CustomFields { get; set; }

        [NCColumn("ROIPCID")]
        [System.ComponentModel.DataAnnotations.Display(ResourceType = typeof(Resources.PropertyNames))]
        public int Id { get; set; }

		/// <summary>
		/// Column ROIPCROIID holds the owning item's id; it is hidden from layout but, unlike
		/// CustomFieldTable, carries no load or save exclusion.
		/// </summary>
		[NCColumn("ROIPCROIID")]
		[NCExcludeFromLayout]
		public int ParentId { get; set; }

        [NCJoinField(TableName = "tblProblemCode", ForeignKey = "ROIPCProblemCodeID", PrimaryKey = "ID", PrimaryName = "Description", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.ProblemCode)]
        [System.ComponentModel.DataAnnotations.Display(ResourceType = typeof(Resources.PropertyNames))]
        public EntityRef ProblemCodeRef { get; set; }

		[NCColumn("ROIPCDisplayOrder")]
		[System.ComponentModel.DataAnnotations.Display(ResourceType = typeof(Resources.PropertyNames))]
		public int DisplayOrder { get; set; }

		/// <summary>
		/// Capped at 4000 characters with the MaxStringLen message, while Comments below has no
		/// length cap.
		/// </summary>
		[NCColumn("ROIPCDescription")]
		[System.ComponentModel.DataAnnotations.UIHint("TextArea")]
		[System.ComponentModel.DataAnnotations.StringLength(4000, ErrorMessageResourceType = typeof(Resources.ValidationErrors), ErrorMessageResourceName = "MaxStringLen")]
		[System.ComponentModel.DataAnnotations.Display(ResourceType = typeof(Resources.PropertyNames))]
		public string Description { get; set; }


		[NCColumn("ROIPCComments")]
		[System.ComponentModel.DataAnnotations.UIHint("TextArea")]
		[System.ComponentModel.DataAnnotations.Display(ResourceType = typeof(Resources.PropertyNames))]
		public string Comments { get; set; }
	}

}
