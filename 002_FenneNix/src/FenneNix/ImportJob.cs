/*
 * Describes one file import: the source file, the user who ran it, the CSV mapping it used, its
 * record, insert, update and error counts, validation output, and its creation, start and finish
 * times. Attributes mark which properties are displayed, which must be present, and how the user
 * and mapping references join to their tables. Completion is derived from the finish time and is
 * not stored on its own.
 */
using FenneNix.Resources;
using System;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "FileName")]
    public class ImportJob : IAORecord
    {

        /// <summary>
        /// Both references are created at once, so a new job never holds a null UserRef or
        /// MappingRef before its values are filled in.
        /// </summary>
        public ImportJob()
        {
            UserRef = new EntityRef();
            MappingRef = new EntityRef();
        }

        public int Id { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(ValidationErrors))]
        public RecordTypeEnum RecordType { get; set; }

        [NCJoinField(TableName = "User", ForeignKey = "UserId", PrimaryKey = "NCUserID", PrimaryName = "Username", PrimaryDesc = "", Type = JoinTypeEnum.Left)]
        public EntityRef UserRef { get; set; }

        public string FileId { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public string FileName { get; set; }

        public int FileSize { get; set; }

        public int Records { get; set; }
        public int Inserts { get; set; }
        public int Updates { get; set; }
        public int Errors { get; set; }

        public string ValidationJson { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public DateTime? CreatedDateTime { get; set; }

        [Display(ResourceType = typeof(PropertyNames))]
        public DateTime? StartedDateTime { get; set; }
        [Display(ResourceType = typeof(PropertyNames))]
        public DateTime? FinishedDateTime { get; set; }


        [NCJoinField(TableName = "refCSVMapping", ForeignKey = "CSVMappingId",
          PrimaryKey = "Id", PrimaryName = "MappingName", PrimaryDesc = "",
          Type = JoinTypeEnum.Left)]
        [Display(ResourceType = typeof(PropertyNames))]
        public EntityRef MappingRef { get; set; }


        /// <summary>
        /// Reads true exactly when FinishedDateTime has a value. The setter discards whatever is
        /// assigned, so setting false while a finish time exists still reads true.
        /// </summary>
        public bool IsFinished
        {
            get { return FinishedDateTime.HasValue; }
            set { }
        }

        [NCExcludeFromLayout]
        public string ImportCulture { get; set; }
    }
}
