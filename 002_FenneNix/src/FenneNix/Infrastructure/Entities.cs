using System;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    /// <summary>Who created and last changed a record, and when.</summary>
    [Serializable]
    public class RecordInfoDetail
    {
        public DateTime? CreatedDate { get; set; }
        public DateTime? ModifiedDate { get; set; }
        public string CreatedBy { get; set; }
        public string ModifiedBy { get; set; }
    }

    /// <summary>A property of an entity as code names it (Count.PropertyMetaData.DocNo.PropertyName).</summary>
    public class EntityPropertyMetaData
    {
        public EntityPropertyMetaData(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; }
    }

    /// <summary>Base of the stored entities: id, active flag and record info.</summary>
    public abstract class AOEntity : IAORecord
    {
        protected AOEntity()
        {
            RecordInfo = new RecordInfoDetail();
            IsActive = true;
        }

        public virtual int Id { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public virtual bool IsActive { get; set; }

        /// <summary>Mapped by the entities that override it with [NCRecordInfoColumns]; no table has a RecordInfo column.</summary>
        [NCExcludeFromLoad, NCExcludeFromSave]
        public virtual RecordInfoDetail RecordInfo { get; set; }

        [NCExcludeFromLoad, NCExcludeFromSave, NCExcludeFromLayout]
        public DateTime? CreatedDate { get { return RecordInfo == null ? null : RecordInfo.CreatedDate; } }
        [NCExcludeFromLoad, NCExcludeFromSave, NCExcludeFromLayout]
        public DateTime? ModifiedDate { get { return RecordInfo == null ? null : RecordInfo.ModifiedDate; } }
        [NCExcludeFromLoad, NCExcludeFromSave, NCExcludeFromLayout]
        public string CreatedBy { get { return RecordInfo == null ? null : RecordInfo.CreatedBy; } }
        [NCExcludeFromLoad, NCExcludeFromSave, NCExcludeFromLayout]
        public string ModifiedBy { get { return RecordInfo == null ? null : RecordInfo.ModifiedBy; } }
    }

    /// <summary>An entity that is synchronised with an accounting application (IntegrationRef holds its id there).</summary>
    public abstract class AOSyncedEntity : AOEntity
    {
        protected AOSyncedEntity()
        {
            IntegrationRef = new ExternalRef();
        }

        public virtual ExternalRef IntegrationRef { get; set; }
    }

    /// <summary>A synced list entity with a flat name.</summary>
    public abstract class AOSimpleSyncedEntity : AOSyncedEntity
    {
        public virtual string Name { get; set; }
    }

    /// <summary>
    /// A synced list entity in a hierarchy: FullName is "Parent:Child", Name the last part, SubLevel the depth.
    /// </summary>
    public abstract class AOComplexSyncedEntity : AOSyncedEntity
    {
        public const char Separator = ':';

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public virtual string Name { get; set; }

        private string fullName;

        /// <summary>"Parent:Child"; a new record not yet given one (an editor posts only its Name) is its Name.</summary>
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public virtual string FullName { get { return string.IsNullOrEmpty(fullName) ? Name : fullName; } set { fullName = value; } }

        /// <summary>The depth in the hierarchy, kept with FullName; no field of a form.</summary>
        [NCExcludeFromLayout]
        public virtual int SubLevel { get; set; }

        /// <summary>FullName of the parent (everything before the last separator); null at the top level.</summary>
        [NCExcludeFromLoad, NCExcludeFromSave, NCExcludeFromLayout]
        public string Parent
        {
            get
            {
                if (string.IsNullOrEmpty(FullName)) return null;
                int i = FullName.LastIndexOf(Separator);
                return i < 0 ? null : FullName.Substring(0, i);
            }
        }
    }

    /// <summary>One finding of an import validation (a row/column of an imported file).</summary>
    public class ValidationResult
    {
        public ValidationMessageSeverityEnum Severity { get; set; }
        public string Message { get; set; }
        public string ErrorCode { get; set; }
        public string PropertyName { get; set; }
        public object Value { get; set; }
        public int RecordIndex { get; set; }
    }

    public class UniqueEntityException : Exception
    {
        public UniqueEntityException(string message) : base(message) { }
    }

    public class ParentComplexEntityException : Exception
    {
        public ParentComplexEntityException(string message, RecordTypeEnum recordType) : base(message)
        {
            RecordType = recordType;
        }
        public RecordTypeEnum RecordType { get; private set; }
    }

    public class ProxyOfARecordException : Exception
    {
        public ProxyOfARecordException(string message, RecordTypeEnum recordType) : base(message)
        {
            RecordType = recordType;
        }
        public RecordTypeEnum RecordType { get; private set; }
    }

    public class PrintNodeException : Exception
    {
        public PrintNodeException(string message) : base(message) { }
    }

    /// <summary>UIHint template names.</summary>
    public static class UIHints
    {
        public const string Date = "Date";
        public const string Amount = "Amount";
        public const string TextArea = "TextArea";
    }

    public static class EntityRefExtensions
    {
        public static bool IsNullOrZero(this EntityRef value)
        {
            return value == null || value.Id == 0;
        }

        public static bool IsNothing(EntityRef value)
        {
            return value == null || (value.Id == 0 && string.IsNullOrEmpty(value.Name));
        }
    }
}
