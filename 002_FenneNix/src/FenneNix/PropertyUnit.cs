/*
 * Holds the metadata for one model property as used by lists, filters, sorting, search, drop-downs
 * and inline editing. Most derived flags are read-only getters that compare ParentDataType,
 * ChildDataType and ParentProperty case-insensitively against fixed names such as "entityref",
 * "string" and "boolean". DropDownSourceType is not a pure getter, because reading it can
 * overwrite DropDownSourceName.
 */
using System;
using System.Collections.Generic;

namespace FenneNix
{
    public class PropertyUnit : IPropertyUnitBase
    {
        /// <summary>
        /// Child-side strings start empty so the getters can call Length and ToLower on them.
        /// ParentDataType and ParentProperty get no default and must be set before most derived
        /// flags are read.
        /// </summary>
        public PropertyUnit()
        {
            ChildDataType = string.Empty;
            ChildProperty = string.Empty;
            DropDownSourceName = string.Empty;
            AppendedProps = new List<AppendedProp>();
        }
        public bool IsRequired { get; set; }
        public bool IsEnum { get; set; }

        public string ParentProperty { get; set; }
        public string ChildProperty { get; set; } 
        public RecordTypeEnum RecordType { get; set; }
        public string Key { get; set; }
        public string DisplayName { get; set; }
        public string ParentDataType { get; set; }
        public string ChildDataType { get; set; }

        public bool IsValueProperty { get; set; }
        public bool IsTextProperty { get; set; }

        

        public bool IsExcludedFromLoad { get; set; }        
        public string UIHint { get; set; }

        public bool IsExcludedFromRole { get; set; }
        public bool IsExcludedFromImport { get; set; }
        public bool IsExcludeFromSave { get; set; }
        public int DisplayOrder { get; set; }

        public RecordTypeEnum AutoCompleteLookupType { get; set; }
        
        /// <summary>
        /// Cases are checked in order: enum, then boolean or entityref parent type, then custom
        /// fields with a source name already set, and otherwise none.
        /// </summary>
        public DropDownTypeSourceEnum DropDownSourceType
        {
            get
            {
                if (IsEnum)
                {
                    // For an enum, the child type is used when present, or else the parent type.
                    // For example, ParentDataType "OrderStatus" with an empty child gives the
                    // source name "OrderStatus".
                    DropDownSourceName = ChildDataType.Length == 0 ? ParentDataType : ChildDataType;
                    return DropDownTypeSourceEnum.system;
                }

                switch (ParentDataType.ToLower())
                {
                    case "boolean":
                        DropDownSourceName = "bool";
                        return DropDownTypeSourceEnum.system;
                    case "entityref":
                        return DropDownTypeSourceEnum.dynamic;
                }

                // Custom fields count as drop-downs only when DropDownSourceName was already set
                // elsewhere.
                if (ParentProperty == "CustomFields" && DropDownSourceName.Length != 0)
                    return DropDownTypeSourceEnum.customfield;

                return DropDownTypeSourceEnum.none;
            }
        }


        public string DropDownSourceName { get; set; }
        /// <summary>
        /// Hidden filters are dropped first. An entityref's Name child is dropped next, and the
        /// rest follow the load exclusion.
        /// </summary>
        public bool IncludeInFilters
        {
            get
            {
                if (IsHiddenFilter)
                    return false;
                if (ParentDataType.ToLower() == "entityref" && ChildProperty == "Name")
                    return false;
                return !IsExcludedFromLoad;
            }
        }

        public bool IncludeInColumns
        {
            get
            {
                // Only the Id child of an entityref is kept out of the columns, and every other
                // property is included.
                if (ParentDataType.ToLower() == "entityref" && ChildProperty == "Id")
                    return false;
                return true;
            }
        }

        public bool IncludeInSortBy
        {
            get
            {

                return !IsExcludedFromLoad;
            }
        }

        public bool IncludeInSearchBy
        {
            get
            {
                // A property is searchable when either data type is "string" or the parent
                // property is "DocNo" in any case.
                if (ParentDataType.ToLower() == "string" || ChildDataType.ToLower() == "string" || ParentProperty.ToLower() == "docno")
                    return true;
                return false;
            }
        }

        public bool IsHiddenFilter { get; set; }

        public bool IsDateTime
        {
            get { return ParentDataType.ToLower() == "datetime" || ChildDataType.ToLower() == "datetime"; }
        }

        public bool IsEntityRef
        {
            get { return ParentDataType.ToLower() == "entityref" || ParentDataType.ToLower() == "LineItemSaleTaxCodeRef".ToLower(); }
        }

        public bool IsBool
        {
            get
            {
                // Unlike the other getters, this one replaces null type names with empty strings
                // before comparing them, which also changes the stored values.
                if (ParentDataType == null) ParentDataType = string.Empty;
                if (ChildDataType == null) ChildDataType = string.Empty;

                return ParentDataType.ToLower() == "boolean" || ChildDataType.ToLower() == "boolean";
            }
        }
        public int? StringLen { get; set; }

        public bool IsCustomField
        {
            get { return ParentProperty == "CustomFields"; }
        }
        public DataTypeEnum DateType { get; set; }
        public bool IsReadOnly { get; set; }
        public bool IsParentContainer { get; set; }
        public string CustomCaption { get; set; }
        public string Caption
        {
            get
            {
                // A non-empty custom caption overrides the display name.
                if (string.IsNullOrEmpty(CustomCaption))
                    return DisplayName;
                else
                    return CustomCaption;
            }
        }

        public List<AppendedProp> AppendedProps { get; set; }

        public RecordTypeEnum DataModelType { get; set; }

        internal InlineEditDirectiveEnum InLineEditDirective { get; set; }
        /// <summary>
        /// An explicit directive wins: overrideattributes allows editing even for read-only
        /// properties, and exclude forbids it. Without one, the property is editable only if it is
        /// neither read-only nor excluded from save.
        /// </summary>
        public bool IsInLineEditable
        {
            get
            {
                if (InLineEditDirective == InlineEditDirectiveEnum.overrideattributes)
                    return true;
                else if (InLineEditDirective == InlineEditDirectiveEnum.exclude)
                    return false;
                else
                    return !IsReadOnly && !IsExcludeFromSave;
            }
        }
    }
}
