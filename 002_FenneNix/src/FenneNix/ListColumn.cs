namespace FenneNix
{
  /// <summary>
  /// Summary description for ListColumn
  /// </summary>
  public class ListColumn
  {
    public ListColumn()
    {
      // Columns start with a visible label in a label tag, and editable content defaults to Input.
      ShowLabel = true;
      LabelTag = TagEnum.label;
      EditableContentType = UIElementsEnum.Input;
    }

    public string PropertyName { get; set; }
    public int DisplayOrder { get; set; }
    public RecordTypeEnum RecordType { get; set; }
    public TagEnum LabelTag { get; set; }
    public bool ShowLabel { get; set; }
    public bool IsEditable { get; set; }
    public UIElementsEnum EditableContentType { get; set; }

    /// <summary>
    /// gets/sets a flag to indicate that only properties that have changed should be saved.
    /// </summary>
    public bool IfChanges { get; set; }
  }
}
