/*
 * Defines a role and its per-record-type permission exceptions, plus the checks that read them. A
 * role with no exception for a record type holds every right on it. Otherwise the exception's
 * Factor, passed to RoleHelper.HasRight, decides, and property exceptions narrow that for single
 * properties. Record types numbered 101 to 110 are folded into Item before each lookup.
 * RoleService serializes the exceptions into JsonExceptions on save and restores them on load.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web.Script.Serialization;
using FenneNix.Resources;
using FenneNix.Services;
using Newtonsoft.Json;

namespace FenneNix
{
    [NCDisplayHint(
        ValueProperty = nameof(Id),
        TextProperty = nameof(Name)
    )]
    public class Role : AOEntity
    {
        /// <summary>
        /// Starts with an empty exception list, so a new role passes every GetHasRight check.
        /// </summary>
        public Role()
        {
            RecordTypeExceptions = new List<RecordTypeException>();
        }

        [NCRecordInfoColumns(
            CreatedDate = nameof(CreatedDate),
            ModifiedDate = nameof(ModifiedDate),
            CreatedBy = nameof(CreatedBy),
            ModifiedBy = nameof(ModifiedBy)
        )]
        [Display(ResourceType = typeof(PropertyNames))]
        public override RecordInfoDetail RecordInfo
        {
            get { return base.RecordInfo; }
            set { base.RecordInfo = value; }
        }

        /// <summary> Is custom </summary>
        [Display(ResourceType = typeof(PropertyNames))]
        public bool IsCustom { get; set; }

        /// <summary> Name </summary>
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = nameof(ValidationErrors.Required), ErrorMessageResourceType = typeof(ValidationErrors)),
        StringLength(50, ErrorMessageResourceName = nameof(ValidationErrors.MaxStringLen), ErrorMessageResourceType = typeof(ValidationErrors)),
        Display(ResourceType = typeof(PropertyNames))]
        public string Name { get; set; }

        /// <summary> Description </summary>
        [StringLength(255, ErrorMessageResourceName = nameof(ValidationErrors.MaxStringLen), ErrorMessageResourceType = typeof(ValidationErrors)),
        Display(ResourceType = typeof(PropertyNames))]
        public string Description { get; set; }

        /// <summary> ScriptIgnore json Exceptions </summary>
        [ScriptIgnore]
        public string JsonExceptions { get; set; }

        /// <summary> RecordTypeExceptions </summary>
        [NCExcludeFromSave, NCExcludeFromLoad]
        public List<RecordTypeException> RecordTypeExceptions { get; set; }

        public RoleTypeEnum Type { get; set; }

        /// <summary> Can manage profile lists</summary>
        [Display(ResourceType = typeof(PropertyNames))]
        public bool CanManageProfileLists { get; set; }

        /// <summary> Can edit actovotu history.</summary>
        [Display(ResourceType = typeof(PropertyNames))]
        public bool CanEditActivityHistory { get; set; }

        /// <summary>
        /// Grants the right when there is no exception list or no exception for the type; otherwise
        /// the first matching exception's Factor decides.
        /// </summary>
        public bool GetHasRight(RecordTypeEnum rType, RoleRightsEnum right)
        {
            if (RecordTypeExceptions == null)
            {
                return true;
            }

            // setting all item groups as Item
            var itype = (int) rType;
            // Record types with values 101 to 110 share the Item exception; for example, a value
            // of 105 is checked against the Item entry.
            if (itype >= 101 && itype <= 110)
            {
                rType = RecordTypeEnum.Item;
            }

            var exceptions = from r in RecordTypeExceptions where r.RecordType == rType select r;
            if (exceptions.Count() == 0)
            {
                return true;
            }
            // Only the first exception for a type counts, and later duplicates for the same type
            // are ignored.
            return RoleHelper.HasRight(exceptions.First().Factor, right);
        }

        /// <summary>
        /// Property-level check: the record-type right must hold first. After that, the first
        /// property exception named propertyName decides, and without one the record-type result
        /// stands.
        /// </summary>
        public bool GetHasRight(RecordTypeEnum rType, RoleRightsEnum right, string propertyName)
        {
            if (RecordTypeExceptions == null)
            {
                return true;
            }

            // setting all item groups as Item
            var itype = (int) rType;
            if (itype >= 101 && itype <= 110)
            {
                rType = RecordTypeEnum.Item;
            }

            var exceptions = from r in RecordTypeExceptions where r.RecordType == rType select r;
            if (exceptions.Count() == 0)
            {
                return true;
            }

            var rte = exceptions.First();

            // Failing the record-type right returns false even when a property exception would
            // grant it.
            if (RoleHelper.HasRight(rte.Factor, right))
            {
                if (rte.PropertyExceptions == null)
                {
                    return true;
                }
                // Property names are compared exactly, case included.
                var propertyExceptions = from r in rte.PropertyExceptions where r.PropertyName == propertyName select r;

                if (propertyExceptions.Count() == 0)
                {
                    return true;
                }
                return RoleHelper.HasRight(propertyExceptions.First().Factor, right);
            }
            return false;
        }

        /// <summary>The properties of the record type on which the role lacks the right (its property exceptions without it).</summary>
        public List<string> GetRoleRecordTypeExcludedProperties(RecordTypeEnum rType, RoleRightsEnum right)
        {
            // setting all item groups as Item
            var itype = (int) rType;
            // Same Item folding as GetHasRight, so both methods pick the same exception.
            if (itype >= 101 && itype <= 110)
            {
                rType = RecordTypeEnum.Item;
            }
            // A null list, no exception for the type, or no property exceptions all give an empty
            // list.
            var rte = RecordTypeExceptions == null ? null : RecordTypeExceptions.FirstOrDefault(r => r.RecordType == rType);
            if (rte == null || rte.PropertyExceptions == null)
            {
                return new List<string>();
            }
            // The record type's own Factor is not consulted here, so a property that grants the
            // right is left out even when the whole type lacks it.
            return rte.PropertyExceptions.Where(p => !RoleHelper.HasRight(p.Factor, right)).Select(p => p.PropertyName).ToList();
        }
    }

    /// <summary>
    /// One record type's permission Factor with optional per-property overrides; the constructor
    /// starts with an empty override list.
    /// </summary>
    public class RecordTypeException
    {
        public RecordTypeException()
        {
            PropertyExceptions = new List<PropertyException>();
        }

        public RecordTypeEnum RecordType { get; set; }

        public short Factor { get; set; }

        public List<PropertyException> PropertyExceptions { get; set; }
    }

    public class PropertyException
    {
        public string PropertyName { get; set; }

        /// <summary>
        /// Replaces the record type's Factor for this one property in the property-level
        /// GetHasRight.
        /// </summary>
        public short Factor { get; set; }
    }
}
