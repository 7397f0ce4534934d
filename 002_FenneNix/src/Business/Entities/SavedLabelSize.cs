/*
 * Describes a stored label sheet layout: page size, margins, the grid of rows and columns, label
 * size and pitch, and the fill direction. Validation comes from attributes using shared resource
 * messages. The IsSystem flag is what SavedLabelSizeService checks before any delete, and
 * RecordInfo maps audit fields to named columns.
 */
using System;
using System.ComponentModel.DataAnnotations;
using FenneNix.Resources;

namespace FenneNix
{
    [NCDisplayHint (ValueProperty = "Id", TextProperty = "Name")]
    public class SavedLabelSize : AOEntity
    {
        public SavedLabelSize()
            : base()
        {
            // New sizes fill down each column before moving across unless the caller changes this.
            ColumnDirection = ColumnDirectionEnum.DownThenAccross;
        }

       [Required(AllowEmptyStrings=false, ErrorMessageResourceName="Required", ErrorMessageResourceType=typeof(ValidationErrors) )]
       [Display(ResourceType = typeof(PropertyNames))]
       public string Name { get; set; }

       /// <summary>
       /// PageWidth is the only dimension limited by a range: values outside 1 to 20 fail
       /// validation. The other decimals carry only the Required and Numeric checks.
       /// </summary>
       [Range(1, 20, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(ValidationErrors))]
       [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
       [Display(ResourceType = typeof(PropertyNames))]
       [Numeric]
       public decimal PageWidth { get; set; }

       /// <summary>
       /// There is no upper or lower limit here, unlike PageWidth.
       /// </summary>
       [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
       [Display(ResourceType = typeof(PropertyNames))]
       [Numeric]
       public decimal PageHeight { get; set; }

       [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
       [Display(ResourceType = typeof(PropertyNames))]
       [Numeric]
       public decimal LeftMargin { get; set; }

       [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
       [Display(ResourceType = typeof(PropertyNames))]
       [Numeric]
       public decimal TopMargin { get; set; }

       /// <summary>
       /// Rows and Columns are short values, so they hold the counts of the grid on the sheet.
       /// </summary>
       [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
       [Display(ResourceType = typeof(PropertyNames))]
       [Numeric]
       public short Rows { get; set; }

       [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
       [Display(ResourceType = typeof(PropertyNames))]
       [Numeric]
       public short Columns { get; set; }

       [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
       [Display(ResourceType = typeof(PropertyNames))]
       [Numeric]
       public decimal LabelWidth { get; set; }

       [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
       [Display(ResourceType = typeof(PropertyNames))]
       [Numeric]
       public decimal LabelHeight { get; set; }

       [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
       [Display(ResourceType = typeof(PropertyNames))]
       [Numeric]
       public decimal HorizantalPitch { get; set; }

       [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
       [Display(ResourceType = typeof(PropertyNames))]
       [Numeric]
       public decimal VerticalPitch { get; set; }

       /// <summary>
       /// This property has no validation attributes; its value comes from the constructor default
       /// or from the caller.
       /// </summary>
       public ColumnDirectionEnum ColumnDirection { get; set; }

       /// <summary>
       /// When this is true, SavedLabelSizeService.Delete throws CannotDeleteSystemRecord instead
       /// of deleting.
       /// </summary>
       public bool IsSystem { get; set; }

       /// <summary>
       /// Maps the created and modified timestamps and users to the CreatedDateTime,
       /// ModifiedDateTime, UserCreated and UserLastModified columns.
       /// </summary>
       [NCRecordInfoColumns(CreatedDate = "CreatedDateTime", ModifiedDate = "ModifiedDateTime", CreatedBy = "UserCreated", ModifiedBy = "UserLastModified")]
       public override RecordInfoDetail RecordInfo { get; set; }

       /// <summary>
       /// This is a required string kept alongside the UnitOfMeasurement enum below; each one is
       /// validated separately.
       /// </summary>
       [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
       public string LabelUOM { get; set; }

       [Display(ResourceType = typeof(PropertyNames))]
       public UnitOfMeasurementEnum UnitOfMeasurement { get; set; }
    }
}
