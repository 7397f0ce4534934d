/*
 * Models one component of a kit item: its item reference, type, name, and child lists of
 * selections and rules. The constructor fills both lists and ItemRef, so the query members can run
 * on a new instance. GetSelected and SelectedCount look only at KitSelectionForSale entries in
 * Selections. HasLinkedSelections and GetDefaultSelection scan every entry, and
 * GetDefaultSelection refuses YesNo components.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace FenneNix
{
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "Name", ChildOfProperty = "ItemRef")]
    public class KitComponent : IAORecord
    {
        /// <summary>
        /// Selections must stay non-null because the query members call LINQ on it directly, and a
        /// null list throws ArgumentNullException.
        /// </summary>
        public KitComponent()
        {
            Selections = new List<KitSelection>();
            Rules = new List<KitRule>();
            IsActive = true;
            ItemRef = new EntityRef();
            IsPrintable = true;
        }

        [NCColumn(Name = "KitComponentID")]
        public int Id { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [Required(AllowEmptyStrings = false, ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [NCJoinField(TableName = "ItemInventory", ForeignKey = "KitItemID", PrimaryKey = "NCItemInventoryID", PrimaryName = "FullName", Type = JoinTypeEnum.Inner, RecordType = RecordTypeEnum.Item)]
        public EntityRef ItemRef { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [NCColumn(Name = "ComponentType")]
        public KitCompTypeEnum Type { get; set; }

        [UIHint("TextArea")]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public string Description { get; set; }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        [NCReadOnly]
        [NCExcludeFromImport]
        public short DisplayOrder { get; set; }

        [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(Resources.ValidationErrors))]
        [NCColumn(Name = "ComponentName")]
        public String Name { get; set; }
        
        /// <summary>
        /// The getter always returns true and the setter discards its value, so the constructor's
        /// assignment and any bound value leave it true; JsonIgnore keeps it out of Newtonsoft
        /// JSON.
        /// </summary>
        [NCExcludeFromLayout]
        [NCExcludeFromRole]
        [JsonIgnore]
        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public bool IsPrintable { get { return true; } set { } }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public bool IsActive { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        public List<KitSelection> Selections { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        public List<KitRule> Rules { get; set; }

        [NCExcludeFromSave]
        public KitSelectionForSale GetSelected()
        {
            // Returns the first selected entry in list order, or null when none is selected, so
            // any later selected entries are ignored.
            return Selections.OfType<KitSelectionForSale>().Where(s => s.IsSelected).FirstOrDefault();
        }

        [NCExcludeFromImport]
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        internal int SelectedCount
        {
            get
            {
                // Counts every selected for-sale entry, with no de-duplication; three for-sale
                // entries with two selected give 2, and plain KitSelection entries never count.
                return Selections.OfType<KitSelectionForSale>().Where(k => k.IsSelected).Select(k => k.Id).Count();
            }
        }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromImport]
        [NCExcludeFromLayout]
        internal bool HasLinkedSelections
        {
            get
            {
                // Tests only HasValue, so a BOMComponentId of 0 still counts as linked.
                return Selections.Where(s => s.BOMComponentId.HasValue).Count() != 0;
            }
        }

        internal KitSelection GetDefaultSelection()
        {
            // A YesNo component throws before the search; any other type yields the first
            // IsDefault entry in list order, or null.
            if (Type == KitCompTypeEnum.YesNo)
                throw new InvalidOperationException();

            return Selections.Where(s => s.IsDefault).FirstOrDefault();
        }
    }
}
