/*
 * Describes one property for layouts: parent and child property names and data types, record type,
 * key, display name, UI hint, and value, text and enum flags.
 */
namespace FenneNix
{
    public interface IPropertyUnitBase
    {
        string ParentProperty { get; set; }
        string ChildProperty { get; set; }
        RecordTypeEnum RecordType { get; set; }
        string Key { get; set; }
        string DisplayName { get; set; }
        string ParentDataType { get; set; }
        string ChildDataType { get; set; }
        bool IsValueProperty { get; set; }
        bool IsTextProperty { get; set; }
        string UIHint { get; set; }
        /// <summary>
        /// The three Include flags are get-only, so implementers derive them rather than take them
        /// from callers.
        /// </summary>
        bool IncludeInFilters { get; }
        bool IncludeInColumns { get; }
        bool IncludeInSortBy { get; }
        bool IsEnum { get; set; }
        bool IsHiddenFilter { get; set; }
    }   
}
