/*
 * File attachment record: EntityId together with RecordType, stored as TranType, identify the
 * record the file belongs to, Path locates the file in storage, and FileGuid is the key it is
 * looked up by. IsAwsHosted decides which file manager AttachmentService uses when deleting it.
 */
namespace FenneNix {
    using FenneNix.Resources;
    using System.ComponentModel.DataAnnotations;
    using System.Web;
    using System.Web.Mvc;
    

    [NCDisplayHint(ValueProperty = "Id", TextProperty = "Name")]
    public class Attachment : IAORecord
    {
        /// <summary>
        /// RecordInfo is created here, so a new attachment never has a null audit block.
        /// </summary>
        public Attachment(){
             RecordInfo = new RecordInfoDetail();
        }
         [NCColumn(Name = "ID")]
        public int Id { get; set; }     
        
        [NCColumn(Name = "EntityID")]
        public int EntityId { get ;set ;}
        
        [NCColumn(Name = "TranType")]
        public RecordTypeEnum RecordType { get; set; }
        
        [Required(ErrorMessageResourceName="Required", ErrorMessageResourceType=typeof(ValidationErrors))]
        [StringLength(50, ErrorMessageResourceName = "MaxStringLen", ErrorMessageResourceType = typeof(ValidationErrors))]
        public string Name { get; set; }

        public string Path { get; set; }

        public bool IsImage { get; set; }

        [NCRecordInfoColumns(CreatedDate = "DateTimeCreated", ModifiedDate = "DateTimeModified", CreatedBy = "CreatedBy", ModifiedBy = "ModifiedBy")]
        public RecordInfoDetail RecordInfo { get; set; }
		[UIHint("TextArea")]
        public string Description { get; set; }

		[Display(ResourceType = typeof(PropertyNames))]
		public int? Size { get; set; }

		public string FileGuid { get; set; }

		public bool IsAwsHosted { get; set; }

	}
}
