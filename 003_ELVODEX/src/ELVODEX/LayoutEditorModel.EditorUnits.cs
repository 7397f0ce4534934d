/*
 * Plain data holders for a layout editor: an abstract unit carrying layout type, display and a
 * drag flag, one subclass wrapping a single property, another holding child property and display
 * lists, plus a class of four UI strings.
 */
using System.Collections.Generic;
using FenneNix;

namespace ELVODEX
{
    public partial class LayoutEditorModel : GenericEditorModel<SavedLayout>
    {
        
    }

    public class LayoutEditorUIElements
    {
        public string AvailableSelects { get; set; }
        public string SelectedColumns { get; set; }
        public string FilterSelects { get; set; }
        public string RecordTypeName { get; set; }
    }

    public abstract class LayoutEditorUnit
    {
        public LayoutTypeEnum LayoutType { get; set; }
        public DisplayUnit Display { get; set; }

        public bool IsDrag { get; set; }
    }

    

    public class SinglePropertyLayoutEditorUnit : LayoutEditorUnit
    {
        public SinglePropertyLayoutEditorUnit()
        {
        }

        public PropertyUnit Prop { get; set; }
    }

    public class CompositePropertyLayoutEditorUnit : LayoutEditorUnit
    {
        /// <summary>
        /// Both lists start empty, so children can be added at once without null checks, though the
        /// public setters can still replace them with null.
        /// </summary>
        public CompositePropertyLayoutEditorUnit()
        {
            ChildDisplays = new List<DisplayProperty>();
            ChildProps = new List<PropertyUnit>();
        }

        public List<PropertyUnit> ChildProps { get; set; }
        public List<DisplayProperty> ChildDisplays { get; set; }
    }
}
