/*
 * Describes one custom field defined on a table, mapped by NC column attributes onto stored
 * columns such as NCTable, NCField and QBField. Validation attributes take their messages and
 * labels from resource classes. Selections are excluded from both load and save, so they have to
 * be filled separately. A new instance starts as a string field of size 50, with empty record info
 * and an empty selection list.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
	[Serializable()]
	public class CustomFieldDefinition : IAORecord
	{
		[NCColumn( Name="TableID" )]
		public int Id { get; set; }
		[NCRecordInfoColumns(ModifiedDate = "DateTimeModified")]
		public RecordInfoDetail RecordInfo { get; set; }
		[NCColumn( Name="NCTable" )]
		public string TableName { get; set; }
		//The custom field name. This cannot be empty.
		[NCColumn( Name = "NCField" )]
		[Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
		public string Name { get; set; }
		//Field Label
		[NCColumn( Name="QBField" )]
		[Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
		public string Caption { get; set; }
		[NCColumn( Name="NCFieldTypeID")]
		[Display( ResourceType = typeof( Resources.PropertyNames ))]
		[Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
		public DataTypeEnum DataType { get; set; }
		/// <summary>
		/// Backing value for FieldSize, which the getter can overwrite.
		/// </summary>
		int fd;
		[Display( ResourceType = typeof( Resources.PropertyNames ))]
		[Range(5, 1000, ErrorMessageResourceName = "Range", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
		public int FieldSize { get {
				// Reading FieldSize on a memo field replaces the stored size with 4001 and returns
				// that. For example, setting 200 and then changing DataType to ncMemo makes the
				// next read return 4001, and the 200 is lost.
				if( DataTypeEnum.ncMemo == DataType )
					fd = 4001;
				return fd;
				} set {
				fd = value;
				} }
		//Specify if plus and minus sign is valid.
		public bool AllowNegative { get; set; }
		//Specify if the field is required.
		[Display( ResourceType = typeof( Resources.PropertyNames ))]
		public bool IsRequired { get; set; }
		[NCExcludeFromSave]
		[NCExcludeFromLoad]
		public List<CustomFieldSelection> Selections{ get; set; }

		public CustomFieldDefinition()
        {
				DataType = DataTypeEnum.ncString;
				// Set after DataType is set to ncString, so the getter keeps 50 rather than
				// forcing the memo size.
				FieldSize = 50;
				RecordInfo = new RecordInfoDetail();
				Selections = new List<CustomFieldSelection>();
        }

	}
}
