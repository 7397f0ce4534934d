/*
 * Turns one filter condition into a SQL predicate string. A Filter holds FilterField entries plus
 * a logic string. Each field's BuildFilter picks the column text, hands off to BuildInSelectFilter
 * when a sub-select is set, and otherwise derives an operator and value text from FieldType,
 * Operator, DateMacro and FilterValueArray. Macro dates come from BuildValuesForDateMacro, which
 * reads the session that BuildFilter stores first. When a parameter list is passed and the field
 * qualifies, the value goes into a new SQLParameterInfo and the predicate refers to its name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Newtonsoft.Json;
using System.Web.Script.Serialization;


namespace FenneNix
{
  /// <summary>
  /// Summary description for Filter
  /// </summary>
  public class Filter
  {
    public Filter()
    {
      Fields = new List<FilterField>();
    }

    public string FilterLogic { get; set; }
    public List<FilterField> Fields { get; set; }
  }

  public class FilterField
  {
    /// <summary>
    /// Set by BuildFilter and read by BuildValuesForDateMacro, so the macro range can only be built
    /// during a BuildFilter call.
    /// </summary>
    private SessionInfo _session;
    private string _propertyname = string.Empty;

    public FilterField()
    {
      // Defaults give an equality test on a string field, with a month-to-date macro that only
      // matters if FieldType is later set to a date type.
      Operator = FilterOpEnum.ncEqualTo;
      FieldType = DataTypeEnum.ncString;
      DateMacro = DateMacroEnum.monthdodate;
      IsSaved = true;
      ReportDataSourceKey = string.Empty;
      UniqueType = null;
    }

    [JsonIgnoreAttribute]
    [ScriptIgnore]
    public string FieldName { get; set; }

    [JsonIgnoreAttribute]
    [ScriptIgnore]
    public string TableName { get; set; }

    public string PropertyName { get; set; }
    public RecordTypeEnum RecordType { get; set; }
    public FilterOpEnum Operator { get; set; }

    /// <summary>
    /// Comma-separated values; for custom date ranges it is "from,to", and either side may be
    /// empty.
    /// </summary>
    public string FilterValueArray { get; set; }

    public DateMacroEnum DateMacro { get; set; }
    public DataTypeEnum FieldType { get; set; }
    public bool IsSearchBy { get; set; }
    public bool IsHidden { get; set; }
    public string UniqueType { get; set; }

    /// <summary>
    /// gets/sets a flag to mark whether this Filter should be saved.
    /// </summary>
    public bool IsSaved { get; set; }

    /// <summary>
    /// Besides returning the predicate, this may overwrite Operator and DateMacro, so a second call
    /// sees the rewritten state, e.g. a date field using a macro leaves as ncBetween.
    /// </summary>
    public string BuildFilter(bool forStoredProcedure, SessionInfo session, List<SQLParameterInfo> parameters = null)
    {
      _session = session;

      string filterValues = string.Empty;
      string Col = string.Empty;
      string opStr = "=";
      string customDate = string.Empty;

      // For stored procedures the operator block below is skipped, so opStr stays "=".
      if (forStoredProcedure)
        Col = "@" + FieldName;
      else
      {
        if (TableName != null && TableName.Length > 0)
          Col = TableName + "." + FieldName;
        else
          Col = FieldName;
      }

      // A sub-select takes precedence over every other setting, and no parameter is added.
      if (InSelectStatement != null && InSelectStatement.Length > 0)
        return BuildInSelectFilter(Col);

      if (!forStoredProcedure)
      {
        if ((FieldType == DataTypeEnum.ncDate || FieldType == DataTypeEnum.ncDatetime) && Operator != FilterOpEnum.ncIsNull && Operator != FilterOpEnum.ncNotIsNull)
        {
          if (DateMacro == DateMacroEnum.custom || DateMacro == DateMacroEnum.SpecificDate)
          {
            // Traced cases: "X" gives ">= X 00:00"; ",X" splits to ["","X"] and gives "<= X
            // 23:59"; "X," gives ">= X 00:00"; "X,Y" gives BETWEEN X 00:00 and Y 23:59.
            string[] v = FilterValueArray.Split(',');
            if (v.Length == 1)
            {
              Operator = FilterOpEnum.ncGreaterThanOrEqualTo;
              if (DontAddTimePadding)
                customDate = Convert.ToDateTime(v[0]).ToString();
              else
                customDate = Convert.ToDateTime(v[0]).Date.ToShortDateString() + " 00:00";

              opStr = " >= ";
            }
            else if (v[0].Length == 0)
            {
              Operator = FilterOpEnum.ncLessThanOrEqualTo;
              opStr = " <=";
              if (DontAddTimePadding)
                customDate = Convert.ToDateTime(v[1]).ToString();
              else
                customDate = Convert.ToDateTime(v[1]).Date.ToShortDateString() + " 23:59";
            }
            else if (v[1].Length == 0)
            {
              Operator = FilterOpEnum.ncGreaterThanOrEqualTo;
              opStr = " >= ";
              if (DontAddTimePadding)
                customDate = Convert.ToDateTime(v[0]).ToString();
              else
                customDate = Convert.ToDateTime(v[0]).Date.ToShortDateString() + " 00:00";
            }
            else
            {
              opStr = " BETWEEN ";
              Operator = FilterOpEnum.ncBetween;
              // The BETWEEN case always pads to whole days and ignores DontAddTimePadding.
              customDate = Convert.ToDateTime(v[0]).Date.ToShortDateString() + " 00:00," + Convert.ToDateTime(v[1]).Date.ToShortDateString() + " 23:59";
            }
          }
          else if (Operator == FilterOpEnum.ncEqualTo && DontAddTimePadding)
            customDate = Convert.ToDateTime(FilterValueArray).ToString();
          else
          {
            // Any other operator on a date field is replaced by a BETWEEN over the macro's
            // whole-day range.
            opStr = " BETWEEN ";
            Operator = FilterOpEnum.ncBetween;
            customDate = BuildValuesForDateMacro();
          }
        }
        else
        {
          if (Operator == FilterOpEnum.ncGreaterThan)
            opStr = ">";
          else if (Operator == FilterOpEnum.ncLessThan)
            opStr = "<";
          else if (Operator == FilterOpEnum.ncLike)
            opStr = " LIKE ";
          else if (Operator == FilterOpEnum.ncGreaterThanOrEqualTo)
            opStr = " >= ";
          else if (Operator == FilterOpEnum.ncLessThanOrEqualTo)
            opStr = " <=";
          else if (Operator == FilterOpEnum.ncNotEqualTo)
            opStr = " <>";
          else if (Operator == FilterOpEnum.ncIn || Operator == FilterOpEnum.ncNotIn)
          {
            // Date fields switch to the custom macro here so a later call does not expand them as
            // a macro range.
            opStr = (Operator == FilterOpEnum.ncNotIn ? " NOT " : "") + " IN ( ";
            if (FieldType == DataTypeEnum.ncDate || FieldType == DataTypeEnum.ncDatetime)
              DateMacro = DateMacroEnum.custom;
            foreach (string item in FilterValueArray.Split(',').ToArray())
            {
              if (filterValues.Length > 0)
                filterValues += ",";

              decimal num;
              // An item stays raw only on a non-string, non-select field when it parses as an
              // invariant-culture number, e.g. "1,abc" on a numeric field yields 1 raw and abc
              // passed through FixString.
              filterValues += (FieldType == DataTypeEnum.ncString || FieldType == DataTypeEnum.ncSelect || !decimal.TryParse(item, NumberStyles.Float, CultureInfo.InvariantCulture, out num)) ? DBFunc.FixString(item, false) : item;
            }
            filterValues += ")";
          }
          else if (Operator == FilterOpEnum.ncIsNull || Operator == FilterOpEnum.ncNotIsNull)
          {
            // NOT is put before the column, giving "NOT col IS NULL ".
            opStr = " IS NULL ";
            if (Operator == FilterOpEnum.ncNotIsNull)
              Col = " NOT " + Col;
          }
        }
      }

      // Null tests carry no value, so the result ends with the operator text.
      if (Operator == FilterOpEnum.ncIsNull || Operator == FilterOpEnum.ncNotIsNull)
        filterValues = string.Empty;
      else if (FieldType == DataTypeEnum.ncDate || FieldType == DataTypeEnum.ncDatetime)
      {
        if (Operator == FilterOpEnum.ncBetween)
        {
          // customDate holds "from 00:00,to 23:59"; each half is parsed back and formatted by
          // FixDate, joined with AND.
          string[] values = customDate.Split(',');
          filterValues = DBFunc.FixDate(Convert.ToDateTime(values[0])) + " AND " + DBFunc.FixDate(Convert.ToDateTime(values[1]));
        }
        else
          filterValues = DBFunc.FixDate(Convert.ToDateTime(customDate));
      }
      else if (FilterValueArray == null || FilterValueArray.Length == 0)
      {
        // Outside stored procedures an empty value makes the whole predicate just "NULL", with no
        // column or operator.
        if (forStoredProcedure)
          filterValues = "NULL";
        else
          return "NULL";
      }
      else
      {
        if (FieldType == DataTypeEnum.ncYesNo)
        {
          // Yes/no fields are always compared against 0: equal-to true becomes "<> 0", equal-to
          // false becomes "= 0", and not-equal flips both. Other operators leave the value empty.
          bool selectedValue = ReflectionHelper.GetPropertyValueFromString(FilterValueArray, typeof(Boolean));
          switch (Operator)
          {
            case FilterOpEnum.ncEqualTo:
              filterValues = "0";
              if (selectedValue)
                opStr = "<>";
              else
                opStr = "=";
              break;

            case FilterOpEnum.ncNotEqualTo:
              if (selectedValue)
                opStr = "=";
              else
                opStr = "<>";
              filterValues = "0";
              break;
          }
        }
        else
        {
          // IN lists were already built above; LIKE wraps the value in % on both sides before it
          // is passed through FixString.
          if (Operator != FilterOpEnum.ncIn && Operator != FilterOpEnum.ncNotIn)
          {
            if (Operator == FilterOpEnum.ncLike)
            {
              filterValues = "%" + FilterValueArray + "%";
              filterValues = DBFunc.FixString(filterValues, false);
            }
            else
              filterValues = DBFunc.FixString(FilterValueArray, false);
          }
        }
      }

      // Only plain comparisons on visible, non-calculated, non-date, non-yes/no fields with a
      // PropertyName become parameters; everything else keeps the value inline.
      if (!IsCalculatedField && parameters != null && !string.IsNullOrEmpty(PropertyName)
        && !IsHidden && FieldType != DataTypeEnum.ncDate && FieldType != DataTypeEnum.ncDatetime
        && FieldType != DataTypeEnum.ncYesNo
        && Operator != FilterOpEnum.ncIn && Operator != FilterOpEnum.ncNotIn
        && Operator != FilterOpEnum.ncIsNull && Operator != FilterOpEnum.ncNotIsNull
        && Operator != FilterOpEnum.ncBetween)
      {
        // Brackets and dots are rewritten to build an identifier, e.g. TableName "[T]" and
        // PropertyName "Name" give "[T]Name" and then "@fTbName".
        string paramName = string.IsNullOrEmpty(PropertyName)
           ? (TableName + FieldName).Replace('.', '_').Replace('[', 'f').Replace(']', 'b')
           : (TableName + PropertyName).Replace('.', '_').Replace('[', 'f').Replace(']', 'b');
        SQLParameterInfo p = new SQLParameterInfo
        {
          ParameterName = "@" + paramName,
          ParameterValue = filterValues,
          PropertyName = PropertyName
        };
        parameters.Add(p);
        return Col + opStr + p.ParameterName;
      }

      return Col + opStr + filterValues;
    }

    /// <summary>
    /// Asks DateIntervalInfo for the macro's range under the stored session and widens it to whole
    /// days, returned as the comma pair that BuildFilter splits.
    /// </summary>
    private string BuildValuesForDateMacro()
    {
      DateIntervalInfo d = new DateIntervalInfo(this.DateMacro, _session);
      return d.FromDate.Date.ToShortDateString() + " 00:00," + d.ToDate.Date.ToShortDateString() + " 23:59";
    }

    public string ReportDataSourceKey { get; set; }

    /// <summary>
    /// Text before the first '?', e.g. "src?x=1" gives "src"; null or empty gives an empty string.
    /// </summary>
    public string SourceKey
    {
      get
      {
        if (ReportDataSourceKey == null || ReportDataSourceKey.Length == 0)
          return string.Empty;

        return ReportDataSourceKey.Split('?')[0];
      }
    }

    /// <summary>
    /// Reads FilterValueArray as in the custom date branch: a single value fills index 0, a leading
    /// comma fills only index 1, otherwise both are parsed; unfilled slots stay null.
    /// </summary>
    public DateTime?[] GetCustomDatePair()
    {
      DateTime?[] dateArray = new DateTime?[2];
      string[] v = FilterValueArray.Split(',');
      if (v.Length == 1)
        dateArray[0] = Convert.ToDateTime(v[0]);
      else if (v[0].Length == 0)
        dateArray[1] = Convert.ToDateTime(v[1]);
      else
      {
        dateArray[0] = Convert.ToDateTime(v[0]);
        dateArray[1] = Convert.ToDateTime(v[1]);
      }

      return dateArray;
    }

    public string InSelectStatement { get; set; }

    /// <summary>
    /// Each {!...} placeholder, in order of appearance, is replaced by the matching comma-separated
    /// value with single quotes doubled, e.g. "{!a},{!b}" with "x,y" becomes "x,y". With no values
    /// the placeholders stay as written.
    /// </summary>
    private string BuildInSelectFilter(string Col)
    {
      string sql = InSelectStatement;
      string txtRegEx = @"{!(.*?)}";
      System.Text.RegularExpressions.MatchCollection lstMatches = System.Text.RegularExpressions.Regex.Matches(InSelectStatement, txtRegEx);
      int i = 0;
      if (!string.IsNullOrEmpty(FilterValueArray))
      {
        string[] fv = this.FilterValueArray.Split(',');
        foreach (System.Text.RegularExpressions.Match match in lstMatches)
        {
          sql = sql.Replace(match.Value, fv[i].Replace("'", "''"));
          i++;
        }
      }

      // Any operator other than ncNotIn produces IN.
      return string.Format("{0} {1} ({2})"
        , Col
        , Operator != FilterOpEnum.ncNotIn ? "IN" : "NOT IN",
        sql);
    }

    public string FilterDisplayText { get; set; }

    public string Key { get; set; }

    /// <summary>
    /// When set, single-ended ranges and equality keep the exact parsed time instead of widening to
    /// 00:00 or 23:59.
    /// </summary>
    public bool DontAddTimePadding { get; set; }

    public bool IsCalculatedField { get; set; }
  }

  /// <summary>
  /// BuildFilter fills ParameterName, ParameterValue and PropertyName; ParameterType is left unset
  /// there.
  /// </summary>
  public class SQLParameterInfo
  {
    public string ParameterName { get; set; }
    public string ParameterType { get; set; }
    public string ParameterValue { get; set; }
    public string PropertyName { get; set; }
  }
}
