namespace FenneNix
{
    /// <summary>
    /// Base class for all display items.
    /// </summary>
    public class DisplayUnit : IDisplayUnit
    {
        public DisplayUnit()
        {
            // A default width of 20 percent means five default-sized units fill one row.
            Size = 20;
        }

        /// <summary>
        /// The row that this property will display on.  
        /// This is used when there are multiple properties in a single row.
        /// </summary>
        public virtual int Row { get; set; }

        /// <summary>
        /// The column that this property will display on.  
        /// </summary>
        public virtual int Column { get; set; }

        /// <summary>
        /// The type of display unit (property, label, or widget
        /// </summary>
        public DisplayUnitTypeEnum Type { get; set; }

        /// <summary>
        /// The size is a percentage that this element will occupy.  It defaults to 20%.
        /// </summary>
        public int Size { get; set; }

        /// <summary>
        /// Identifies the element used to identify the input. Typically a label.
        /// </summary>
        public TagEnum LabelTag { get; set; }

        /// <summary>
        /// Whether to display the label text of this element.
        /// </summary>
        public bool ShowLabel { get; set; }

        /// <summary>
        /// The text to appear on the label.
        /// </summary>
        public string Caption { get; set; }

        public bool IsUsed { get; set; }

        /// <summary>Where and how the unit stands on a label (the label designer's units; TemplateProcessorModel lays them out).</summary>
        public LabelTemplateDesign LabelDesign { get; set; }
    }

    public class DisplayLabel : DisplayUnit
    {
        public DisplayLabel()
        {
            Type = DisplayUnitTypeEnum.Label;
            LabelTag = TagEnum.label;
        }

        /// <summary>
        /// If true then the label and the data for it will be on the same line.
        /// </summary>
        public bool IsInline { get; set; }

        public bool IncludeCopyBillTo { get; set; }
        public string For { get; set; }

    }

    public class DisplayProperty : DisplayUnit
    {
        /// <summary>
        /// Data units show their label by default; the DisplayUnit base leaves ShowLabel false.
        /// </summary>
        public DisplayProperty()
        {
            Type = DisplayUnitTypeEnum.Data;
            Orientation = OrientationEnum.Horizontal;
            ShowLabel = true;
            LabelTag = TagEnum.label;
        }

        /// <summary>
        /// Whether or not the property on the class represents a standard business rule or system defined fields, or if the field has special attributes set for it.
        /// </summary>
        public bool IsSystemDefined { get; set; }

        /// <summary>
        /// If the property represents a foreign key, then this defines the information about the target or sources relations.
        /// </summary>
        public LinkInfo Link { get; set; }

        /// <summary>
        /// The name of the property on the corresponding class that this display refers to.
        /// </summary>
        public string PropertyName { get; set; }

        /// <summary>
        /// Whether we are allowing horizontal or vertical position for the label and textbox control.
        /// </summary>
        public OrientationEnum Orientation { get; set; }

        /// <summary>
        /// If true then the label and the data for it will be on the same line.
        /// </summary>
        public bool IsInline { get; set; }

        /// <summary>
        /// If true then the control will not be editable via the interface
        /// </summary>
        public bool Disabled { get; set; }

        /// <summary>
        /// If true then the field must have a value.
        /// </summary>
        public bool Required { get; set; }

        /// <summary>
        /// To indicate whether the field is hidden from the user.
        /// </summary>
        public bool IsHidden { get; set; }

        /// <summary>
        /// If set to true we will show the data of this property (this property will be inside the parent display, 
        /// and this property is wanted to be a label for the parent so we want the label to have the data represented as it should
        /// </summary>
        public bool ShowDataLabel { get; set; }

       public int DisplayOrderToFormEdit { get; set; }
    }

    public class DisplayComposite : DisplayUnit
    {
        /// <summary>
        /// Composites default to vertical children and show even when blank. SubItems starts empty,
        /// not null, so children can be added at once.
        /// </summary>
        public DisplayComposite()
        {
            Type = DisplayUnitTypeEnum.Composite;
            ShowIfBlank = true;
            Orientation = OrientationEnum.Vertical;
            SubItems = new System.Collections.Generic.List<DisplayUnit>();
            PropertyIsClass = false;
        }

       

        /// <summary>
        /// This colleciton will contain child display units.
        /// </summary>
        public System.Collections.Generic.List<DisplayUnit> SubItems { get; set; }

        /// <summary>
        /// The name of the property on the corresponding class that this display refers to.
        /// </summary>
        public string PropertyName { get; set; }

        /// <summary>
        /// If we need to display in a format different than the standard string value of the class, then we will put that here.
        /// </summary>
        public string DisplayAs { get; set; }

        /// <summary>
        /// Whether we are allowing horizontal or vertical position for the child display items.
        /// </summary>
        public OrientationEnum Orientation { get; set; }

        /// <summary>
        /// Whether we should show this item if it does not have a value (non-null or non-empty).
        /// </summary>
        public bool ShowIfBlank { get; set; }

        /// <summary>
        /// Whether the target property is a class or a property.
        /// </summary>
        public bool PropertyIsClass { get; set; }
    }

    public class DisplayGrid : DisplayUnit
    {
        public DisplayGrid()
        {
            Type = DisplayUnitTypeEnum.RelatedList;
            LayoutType = LayoutTypeEnum.ChildList;
            LayoutSubType = LayoutSubTypeEnum.None;
        }

        /// <summary>
        /// Grids are pinned to row 1 and column 1. Any assigned value is stored as 1, and reads
        /// always return 1.
        /// </summary>
        public override int Column { get { return 1; } set { base.Column = 1; } }

        public override int Row { get { return 1; } set { base.Row = 1; } }

        public LayoutTypeEnum LayoutType { get; set; }

        /// <summary>
        /// Used for styling the grid container (Horizontal, Vertical, Default)
        /// </summary>
        public LayoutSubTypeEnum LayoutSubType { get; set; }
        public RecordTypeEnum RecordType { get; set; }
        public ListLayourEditorEnums CombinedTabTypes { get; set; }


    }

    public class DisplayCards : DisplayGrid
    {
        public DisplayCards()
        {
            // Repeats the RelatedList type that DisplayGrid already sets; only LayoutType differs.
            Type = DisplayUnitTypeEnum.RelatedList;
            LayoutType = LayoutTypeEnum.CardList;
        }
        /// <summary>
        /// Card lists override with plain auto-properties, so row and column are stored again
        /// instead of pinned to 1.
        /// </summary>
        public override int Column { get; set; }
        public override int Row { get; set; }
    }

    public class DisplayItemsGrid : DisplayGrid
    {
        public DisplayItemsGrid()
        {
            // Keeps DisplayGrid's RelatedList type and pinned row and column; only the layout
            // changes.
            LayoutType = LayoutTypeEnum.DocItems;
        }
    }

    public class DisplayWidgetChart : DisplayUnit
    {
        public DisplayWidgetChart()
        {
            // Chart itself is not created here and stays null until assigned.
            Type = DisplayUnitTypeEnum.Widget;
            WidgetType = WidgetTypeEnum.Chart;
        }
        public WidgetTypeEnum WidgetType { get; set; }
        public Chart Chart { get; set; }
        public ChartTypeEnum ChartType { get; set; }
        public ChartSourceEnum Source { get; set; }
        public ChartGroupByEnum GroupBy { get; set; }
        public DateMacroEnum DateFilter { get; set; }
        public ChartUnitEnum Unit { get; set; }
        public int ParentId { get; set; }
        public int SavedReportId { get; set; }
    }

    /// <summary>
    /// Only WidgetType is set here; all other defaults come from DisplayWidget.
    /// </summary>
    public class DisplayWidgetItemStats : DisplayWidget
    {
        public DisplayWidgetItemStats()
        {
            WidgetType = WidgetTypeEnum.ItemStats;
        }
    }

    public class DisplayDocSummary : DisplayUnit
    {
        /// <summary>
        /// SummaryItems is not initialized and stays null until assigned.
        /// </summary>
        public System.Collections.Generic.List<DisplayUnit> SummaryItems { get; set; }
        public DisplayDocSummary() { }
    }
    public class DisplayShippingEstimator : DisplayUnit
    {
        public DisplayShippingEstimator() { }
    }
    public class DisplayRecurrenceWidget : DisplayUnit
    {
        public DisplayRecurrenceWidget() { }
    }
    public class DisplayInviteesWidget : DisplayUnit
    {
        public DisplayInviteesWidget() { }
    }
    public class DisplayList : DisplayUnit
    {
        /// <summary>
        /// DisplayListString is not initialized and stays null until assigned.
        /// </summary>
        public System.Collections.Generic.List<string> DisplayListString { get; set; }
        public DisplayList() { }
    }

    public class DisplayItemPrices : DisplayWidget
    {
        public DisplayItemPrices()
        {
            WidgetType = WidgetTypeEnum.ItemPrices;
            // Quantity and ExchangeRate start at 1, a neutral factor. UomConversionRate is not set
            // and starts at 0.
            Quantity = 1;
            ExchangeRate = 1;
            Orientation = OrientationEnum.Horizontal;
        }

        public EntityRef ItemRef { get; set; }
        public decimal ExchangeRate { get; set; }
        public EntityRef CurrencyRef { get; set; }
        public decimal UomConversionRate { get; set; }

        /// <summary>
        /// Whether we are allowing horizontal or vertical position for the child display items.
        /// </summary>
        public OrientationEnum Orientation { get; set; }

        /// <summary>
        /// For some calculations on contract prices we need to know what the quantity is.
        /// </summary>
        public decimal Quantity { get; set; }
        public bool IsDynamic { get; set; }

        public EntityRef CustomerRef { get; set; } //This is set only for printing or email 
    }
}
