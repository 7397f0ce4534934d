/*
 * Describes one report column: the property and data source it reads, how it is summarized,
 * pivoted and labeled, and whether it is shown. ReportDataSourceKey packs a source key and an
 * optional join key separated by '?', which SourceKey and JoinKey split apart.
 */
using System;
using Newtonsoft.Json;
using System.Web.Script.Serialization;

namespace FenneNix
{
  /// <summary>
  /// Summary description for ReportColumn
  /// </summary>
  public class ReportColumn
  {
    public ReportColumn()
    {
      Show = true;
      SummaryType = ColumnSummaryTypeEnum.None;
      PivotColumn = PivotColumnEnum.Row;
    }
    public string PropertyName { get; set; }

    public string ReportDataSourceKey { get; set; }
    public string Alias { get; set; }
    public ColumnSummaryTypeEnum SummaryType { get; set; }
    public DisplayDateIntervalEnum DateDisplayInterval { get; set; }
    public PivotColumnEnum PivotColumn { get; set; }

    public string SourceKey
    {
      get { return ReportDataSourceKey.Split('?')[0];  }
    }

    public string JoinKey
    {
      get 
      {
        // For "orders?customer" this yields "customer"; without a '?' the split has one element,
        // so the result is empty.
        var sourceKeys =  this.ReportDataSourceKey.Split('?');
        if (sourceKeys.Length < 2 || sourceKeys[1] == null) 
          return string.Empty;

        return sourceKeys[1];
      }
    }

    public string Formula { get; set; }

    public bool Show { get; set; }

    public bool IsSection { get; set; }

    public bool IsPointer { get; set; }

    public string Caption { get; set; }

    public string Key { get; set; }

    public string SectionKey { get; set; }

  }
}
