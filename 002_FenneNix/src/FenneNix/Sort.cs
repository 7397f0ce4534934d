/*
 * Holds a sort specification as a list of SortField entries, each naming a property, direction,
 * record type and optional report data source key. FieldName and TableName carry ScriptIgnore, so
 * JavaScriptSerializer leaves them out.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Web.Script.Serialization;

namespace FenneNix
{
  /// <summary>
  /// Summary description for Sort
  /// </summary>
  public class Sort
  {
    public Sort()
    {
      Fields = new List<SortField>();
    }

    public List<SortField> Fields { get; set; }
  }

  public class SortField
  {
    public SortField()
    {
      Direction = SortDirEnum.Asc;
      ReportDataSourceKey = string.Empty;
    }

    [ScriptIgnore]
    public string FieldName { get; set; }

    [ScriptIgnore]
    public string TableName { get; set; }

    public string PropertyName { get; set; }
    public SortDirEnum Direction { get; set; }

    public RecordTypeEnum RecordType { get; set; }

    public string ReportDataSourceKey { get; set; }

    public string SourceKey
    {
      get
      {
        // A null or empty key gives an empty string without splitting; "sales?region" gives
        // "sales".
        if (ReportDataSourceKey == null || ReportDataSourceKey.Length == 0)
          return string.Empty;

        return ReportDataSourceKey.Split('?')[0];
      }
    }

    public bool IsRequired { get; set; }
    public string Key { get; set; }
  }
}
