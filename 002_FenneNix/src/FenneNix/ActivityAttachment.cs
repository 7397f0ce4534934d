/*
 * Links one activity to one attachment row and carries the attachment's description and file GUID
 * for display. The activity join is inner and the attachment join is left, so a link is listed
 * only when its activity exists, while a missing attachment row still lets the link load.
 */
namespace FenneNix
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using FenneNix.Resources;

    public class ActivityAttachment : IAORecord
    {
        public int Id { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "Activity", ForeignKey = "ActivityId", PrimaryKey = "Id", PrimaryName = "Subject", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Activity)]
        public EntityRef ActivityRef { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [NCJoinField(TableName = "Attachment", ForeignKey = "AttachmentId", PrimaryKey = "ID", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.Attachment)]
        public EntityRef AttachmentRef { get; set; }

        /// <summary>
        /// Read from the joined attachment row and excluded from save, so changing it here does not
        /// change the Attachment table.
        /// </summary>
        [Display(ResourceType = typeof(PropertyNames))]
		[NCExcludeFromSave]
		[NCJoinFieldExtension(PropertyName = "AttachmentRef", FieldName = "Description")]
		public string Description { get; set; }

		[Display(ResourceType = typeof(PropertyNames))]
		[NCExcludeFromSave]
		[NCJoinFieldExtension(PropertyName = "AttachmentRef", FieldName = "FileGuid")]
		public string FileGuid { get; set; }
	}
}
