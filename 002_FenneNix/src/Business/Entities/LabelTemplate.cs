/*
 * Describes a saved label template: a SavedTemplateBase record fixed to the label type and HTML
 * format, bound to the record type it prints and, through an inner join, to a saved label size.
 * Attributes supply the validation, the display names, the join and which properties take part in
 * load, save and layouts.
 */
using FenneNix.Resources;
using System;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;

namespace FenneNix
{
    [NCDisplayHint (ValueProperty = "Id", TextProperty= "Name")]
    public class LabelTemplate : SavedTemplateBase
    {
        public LabelTemplate()
        {
            // Set here for every new instance, because LabelTemplateService filters and swaps
            // defaults by this TemplateType value.
            this.TemplateType = TemplateTypeEnum.label;
            this.FormatType = TemplateFormatTypeEmun.Html;
        }

        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        [Display(ResourceType = typeof(PropertyNames))]
        public RecordTypeEnum RecordType { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public bool IncludeLineItems { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public bool IncludeLineItemDetails { get; set; }    //show line item fields on each line

        /// <summary>
        /// Inner join from SavedLabelSizeId to SavedLabelSize.Id, showing Name as the text, so a
        /// template is only loaded together with an existing size.
        /// </summary>
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        [NCJoinField(TableName = "SavedLabelSize", ForeignKey = "SavedLabelSizeId", PrimaryKey = "Id", PrimaryName = "Name",
Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.LabelSize)]
        public EntityRef SavedLabelSizeId { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public bool IsDefault { get; set; }

        public string FormContainerJson { get; set; }

        /// <summary>
        /// Excluded from both load and save, so this flag never round-trips through the table.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        [NCExcludeFromLoad]
        [NCExcludeFromSave]
        public bool RepeatBasedOnProp { get; set; }

        [NCExcludeFromLayout]
        public string PropertyToRepeat { get; set; }
    }
}
