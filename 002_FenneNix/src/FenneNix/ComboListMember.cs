using System;

namespace FenneNix
{
    /// <summary>
    /// This used to be a direct member of ComboList, but we've taken that direct relationship
    /// out. This entity is thereby orphaned.
    /// </summary>
    [Obsolete]
    public class ComboListMember
    {
        public RecordTypeEnum RecordType { get; set; }
        /// <summary>
        /// For the type (above), this is whether the record is the primary or just a possible
        /// pick. We could choose to display that in the UI somehow.
        /// </summary>
        public bool IsPrimary { get; set; }
        /// <summary>
        /// Stored as given: nothing here checks that JoinToProperty names a property of JoinToType.
        /// </summary>
        public RecordTypeEnum JoinToType { get; set; }
        /// <summary>
        /// May be null or empty; no validation is applied.
        /// </summary>
        public string JoinToProperty { get; set; }
    }
}
