/*
 * Turns the rows of a report query into grouped, formatted output. The constructor reads an
 * NCReport's columns into section and data-control lists. A caller then passes each SqlDataReader
 * row to SetDataRow to detect group breaks, and asks for grid values, section headers and running
 * or grand totals. GetColumnData is the single formatting path, and for numeric columns it also
 * adds the value to matching running totals, grand totals and a per-row horizontal total, so each
 * formatting call changes shared state. SetDataRow raises each section's IsStarted and IsEnded
 * flags, and GetSectionDetails and GetRunningTotals clear them.
 */
using System;
using System.Collections.Generic;
using FenneNix;
using System.Data.SqlClient;
using System.Linq;
using Resources;

namespace ELVODEX
{
    public class ReportViewer
    {
        /// <summary>
        /// Sum of the numeric values formatted by GetColumnData. GetGridValues zeroes it at the
        /// first pivot column and writes it into the pivot total column.
        /// </summary>
        private decimal _horizantalTotal;
        /// <summary>
        /// Text of the first grid column of the row last passed to GetGridValues, returned by
        /// GetFirstValue.
        /// </summary>
        private string _firstvalue;
        private string _firstkey;
        /// <summary>
        /// Starts at -1 before any row is read. SetDataRow increments it, so 0 means the first row
        /// has just been read.
        /// </summary>
        public int RowIndex { get; set; }
        /// <summary>
        /// Used to set RoleHide on controls whose property this role may not view.
        /// </summary>
        private FenneNix.Role _role;
        private FenneNix.SessionInfo _session;
        private string _filterText = string.Empty;

        public ReportViewer(NCReport reportEngine)
        {
            // Init must run first: it creates the lists that the populate steps fill and loads the
            // role that the RoleHide checks use.
            Init();
            PopulateSections(reportEngine);
            PopulateDataControls(reportEngine);
            DetailsPointer =
                reportEngine.Columns.Where(c => c.IsPointer).FirstOrDefault();
            // Grid columns are the controls not attached to a section. They are counted after
            // PopulateDataControls has set SectionAlias, and the count sizes the arrays built by
            // GetGridValues.
            GridColumns = Controls.Where(c => c.SectionAlias.Length == 0).Count();
            RenderType = reportEngine.RenderType;
            BuildFilterText(reportEngine);
        }

        public string FilterText
        {
            get { return _filterText; }
            
        }
        /// <summary>
        /// Each filter's data source key is cut at the first '?' and matched to a grouping data
        /// source. That source's column with the filter's property name supplies the display name,
        /// enum flag and type. The display texts are joined with commas, so two filters give "A,B".
        /// </summary>
        private void BuildFilterText(NCReport reportEngine)
        {
            var grouping = reportEngine.GetGrouping();
            foreach(FilterField fld in reportEngine.Filters.Fields)
            {
                var dColumn = grouping.DataSources.Where(d => d.Key == fld.ReportDataSourceKey.Split('?')[0]).FirstOrDefault()
                    .Columns.Where(c => c.Key == fld.PropertyName).FirstOrDefault();
                _filterText += (string.IsNullOrEmpty(_filterText) ? "" : ",") + ListModelHelper.BuildFilterDisplayText(fld, new FenneNix.PropertyUnit() { DisplayName = dColumn.DisplayName, IsEnum = dColumn.IsEnum, ParentDataType = dColumn.DataType });
            }
           
        }
        public ReportRenderTypeEnum RenderType { get; set; }
        public bool HasPointer
        {
            get { return DetailsPointer != null; }
        }

        public ReportColumn DetailsPointer { get; set; }

        public List<ReportSection> Sections { get; set; }
        public List<ReportDataControl> Controls { get; set; }

        /// <summary>
        /// DetailsPointer is dereferenced here, so HasPointer must be true before calling. A
        /// missing value reads as an empty string.
        /// </summary>
        public string GetPointerData(SqlDataReader dr)
        {
            return DBFunc.DBStringValue(dr, DetailsPointer.Alias, "");
        }
        public int GridColumns { get; set; }

        /// <summary>
        /// Compares each section column's formatted value with that section's value from the
        /// previous row. A change marks the section both started (header for the new group) and
        /// ended (footer for the old group). On the first row RowIndex is -1, so the flags are set
        /// false instead, and GetStartedSections relies on RowIndex == 0 to open every section.
        /// </summary>
        public void SetDataRow(SqlDataReader dr)
        {
            var merge =
                from s in Sections
                join c in Controls on s.Alias equals c.Alias
                select
                    new { s, c };
            foreach (var m in merge)
            {
                // A NoSomething caption is the default, so an empty group value still gets a
                // label. Numeric section columns are also summarized by this call.
                var data = GetColumnData(m.c, dr[m.s.Alias], String.Format(MiscLabels.NoSomething, m.c.Caption));
                if (m.s.LastValue != data)
                {
                    m.s.IsStarted = RowIndex != -1;
                    m.s.IsEnded = RowIndex != -1;
                }
                m.s.LastValue = data;

            }

            RowIndex++;
        }

        public List<ReportSectionSummary> GrandTotals { get; set; }

        /// <summary>
        /// Sections are returned in reverse list order, so a section declared later closes before
        /// an earlier one. The flags stay raised until GetRunningTotals clears them.
        /// </summary>
        public IEnumerable<ReportSection> GetEndedSections()
        {
            return Sections.Where(s => s.IsEnded).Reverse();
        }

        public IEnumerable<ReportSection> GetStartedSections()
        {
            // RowIndex is 0 right after the first SetDataRow, so every section opens for the first
            // row. After that only changed sections open, and each stays open until
            // GetSectionDetails clears IsStarted.
            return Sections.Where(s => s.IsStarted || RowIndex == 0);
        }

        public string[] GetGridHeaders()
        {

            // Uses the same filter and order as GetGridValues, so the headers line up with the
            // values.
            var columns =
                (from c in Controls
                 where c.SectionAlias.Length == 0
                 select c.Caption).ToArray();
            return columns;
        }

        /// <summary>
        /// Builds one string per grid column for the current row. With escapeString on, and unless
        /// the IgnoreSecurityEscapeString preference is true, string values containing a
        /// formula-like character get a leading apostrophe so spreadsheets treat them as text.
        /// </summary>
        public string[] GetGridValues(SqlDataReader dr, bool escapeString=false)
        {

            var columns = new string[GridColumns];
            // not bothered if we can't find the preference - default to false
            bool ignores = false;
            if (escapeString)
            {
                ignores = (bool)SessionHelper.GetPrefValue("IgnoreSecurityEscapeString", typeof(bool), false);
            }
            int index = 0;
            // The pivot total control is the only control built with PivolCols. Its first entry is
            // the alias of the first pivot value column.
            var pivotControl = Controls.Where(c => c.PivolCols != null).FirstOrDefault();
            string pivotHeader = string.Empty;
            if (pivotControl != null)
            {
                pivotHeader = pivotControl.PivolCols.First();
            }
            bool done = false;
            foreach (var control in Controls.Where(c => c.SectionAlias.Length == 0))
            {
                // The horizontal total is zeroed once, at the first pivot column and before that
                // column's value is read. The total then covers that column and those after it:
                // with pivot columns Jan=3 and Feb=5, it resets at Jan, adds 3, then adds 5, and
                // the total shows 8.
                if (pivotHeader.Length > 0 && !done && control.PivolCols == null)
                {
                    if(pivotHeader==control.Alias)
                    {
                        _horizantalTotal = 0;
                        done = true;
                    }
                    
                }
                if (control.PivolCols == null)
                {
                    var controlData = GetColumnData(control, dr[control.Alias], "");
                    if(escapeString &&ignores==false && control.DataType.ToLower()=="string" && DoesTextContainDangerousExcelCharacters(controlData))
                    {
                        controlData = "'" + controlData;
                    }
                    columns[index] = controlData;
                }
                else
                {
                    // The total column formats the accumulated horizontal sum rather than a reader
                    // value, because its alias is a generated GUID and has no matching reader
                    // column.
                    var controlData = GetColumnData(control, _horizantalTotal, "");
                    if (escapeString && ignores == false && control.DataType.ToLower() == "string" && DoesTextContainDangerousExcelCharacters(controlData))
                    {
                        controlData = "'" + controlData;
                    }
                    columns[index] = controlData;
                }
                // _firstvalue is taken from the value already stored, and is checked for escaping
                // again.
                if (index == 0)
                {
                    _firstvalue = columns[index];
                    if (escapeString && ignores == false && control.DataType.ToLower() == "string" && DoesTextContainDangerousExcelCharacters(_firstvalue))
                    {
                        _firstvalue = "'" + _firstvalue;
                    }

                }
                index++;
            }
            return columns;
        }
        /// <summary>
        /// Checks the whole text, not only its first character, so "A-1" gets a prefix as well as
        /// "=A1".
        /// </summary>
        private bool DoesTextContainDangerousExcelCharacters(string text)
        {
            if(text.Contains('=') || text.Contains('+') ||  text.Contains('-') ||  text.Contains('@') || text.Contains('|') || text.Contains('%') )
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns _firstkey and then _firstvalue; _firstvalue comes from the last GetGridValues
        /// call.
        /// </summary>
        public string[] GetFirstValue()
        {
            return new string[2] { _firstkey, _firstvalue };
        }

        /// <summary>
        /// Builds a fresh details object from the controls attached to this section, for the
        /// current row. The control whose alias equals the section's alias is flagged as the header
        /// and gets the NoSomething default. Value and UnderlyingValue each come from a separate
        /// GetColumnData call, so numeric columns are summarized once per call.
        /// </summary>
        public ReportSectionDetails GetSectionDetails(ReportSection section, SqlDataReader dr)
        {
            section.Details = new ReportSectionDetails();
            var rData =
              from c in Controls
              where c.SectionAlias == section.Alias
              select new
              {
                  Alias = c.Alias,
                  Label = c.Caption,
                  IsHeader = c.Alias == section.Alias,
                  Value =
                       GetColumnData(c, dr[c.Alias],
                        c.Alias == section.Alias ? String.Format(MiscLabels.NoSomething, c.Caption) : ""),
                  UnderlyingValue = GetColumnData(c, dr[c.Alias], ""),
                  Key=c.Key
              };
            var sData = from d in rData
                        select new ReportDataUnit
                        {
                            Alias = d.Alias,
                            Label = d.Label,
                            IsHeader = d.IsHeader,
                            Value = d.Value,
                            UnderlyingValue = d.UnderlyingValue,
                            Key=d.Key

                        };
            // The query is deferred, so the reader values are read and formatted here.
            section.Details.Units.AddRange(sData);

            section.Details.Initialize();

            // Clearing IsStarted keeps the section out of GetStartedSections until its value
            // changes again.
            section.IsStarted = false;
            return section.Details;
        }

        /// <summary>
        /// Left-joins every grid column to the section's running totals by alias, so the result
        /// lines up with GetGridHeaders. Columns without a summary give an empty string, decimals
        /// use their UIHint format, and other types use N0, so 1234 becomes "1,234" in an English
        /// culture. IsEnded is cleared so the footer is produced once.
        /// </summary>
        public string[] GetRunningTotals(ReportSection section)
        {
            var joinRunning = from c in Controls
                              where c.SectionAlias.Length == 0
                              join r in section.RunningTotals
                            on c.Alias equals r.Alias into gj
                              from sub in gj.DefaultIfEmpty()
                              select new
                              {
                                  val = (sub == null ? string.Empty : (c.DataType.ToLower() == "decimal" ? GetDecimalValue(sub.Amount, c.UIHint) : sub.Amount.ToString("N0")))
                              };
            section.IsEnded = false;
            return joinRunning.Select(s => s.val).ToArray();
        }

        /// <summary>
        /// Zeroes this section's totals so the next group starts from 0. Grand totals are separate
        /// objects and keep accumulating.
        /// </summary>
        public void ResetSectionAmounts(ReportSection section)
        {
            foreach (var grouped in section.RunningTotals)
            {
                grouped.Amount = 0;
            }
        }
        /// <summary>
        /// Same layout and formatting as GetRunningTotals, but over the whole report.
        /// </summary>
        public string[] GetGrandTotals()
        {
            var merge =
               from c in Controls.Where(c => c.SectionAlias.Length == 0)
               join g in GrandTotals
             on c.Alias equals g.Alias into gj
               from sub in gj.DefaultIfEmpty()
               select new
               {
                   val = (sub == null ? string.Empty : (c.DataType.ToLower() == "decimal" ? GetDecimalValue(sub.Amount, c.UIHint) : sub.Amount.ToString("N0")))
               };

            return merge.Select(s => s.val).ToArray();
        }

        private void Init()
        {
            _session = SessionHelper.GetSessionInfo();
            Sections = new List<ReportSection>();
            Controls = new List<ReportDataControl>();
            GrandTotals = new List<ReportSectionSummary>();
            // -1 marks that no row has been read yet; SetDataRow depends on this.
            RowIndex = -1;
            _role=SessionHelper.GetRole(_session.RoleId);
        }
        /// <summary>
        /// Returns display text for one value according to the control's type, using defaultValue
        /// where there is nothing to show. Role-hidden controls always give an empty string, before
        /// any summarizing happens.
        /// </summary>
        private string GetColumnData(ReportDataControl control, object value, string defaultValue = "")
        {
            if(control.RoleHide)
            {
                return string.Empty;
            }
            if (control.IsEnum)
            {
                if (value == null)
                {
                    return defaultValue;
                }
                // Enum types are looked up by name in the FenneNix assembly. An unknown name or a
                // DBNull value makes the conversion throw, and the catch returns defaultValue.
                var enumTypeSpec = "FenneNix." + control.DataType + ",FenneNix";
                Type enumType = Type.GetType(enumTypeSpec);
                try
                {
                    return Enum.ToObject(enumType, value).ToString();
                }
                catch
                {
                    return defaultValue;
                }

            }
            else if (value != null && Convert.IsDBNull(value))
            {
                // DBNull numbers show as zero but are not added to any total; other types fall
                // back to defaultValue. A plain null skips this branch, and the Convert calls
                // below treat it as 0, false or empty text.
                switch (control.DataType.ToLower())
                {
                    case "decimal":
                    case "double":
                        {
                            return GetDecimalValue(0, control.UIHint);
                        }

                    case "int":
                    case "int32":
                    case "int16":
                    case "short": return "0";
                    case "bool":
                    case "boolean": return Convert.ToBoolean(false).ToString();
                    default:
                        {
                            return defaultValue;
                        }
                }
            }
            else
            {
                switch (control.DataType.ToLower())
                {
                    case "datetime":
                        // A Date hint shows only the short date, without the session's conversion.
                        // Other datetimes go through the session's display conversion.
                        if (control.UIHint != null && control.UIHint == "Date")
                        {
                            switch (control.UIHint)
                            {
                                // for date fields we do not need the conversion. 
                                default: return Convert.ToDateTime(value).ToShortDateString();
                            }

                        }
                        return _session.GetDisplayDateTime(Convert.ToDateTime(value)).ToString();

                    case "decimal":
                    case "double":
                        {
                            decimal decval;
                            // The value is added to the horizontal total and to every matching
                            // section and grand total before it is formatted.
                            decval = Convert.ToDecimal(value);
                            _horizantalTotal += Convert.ToDecimal(decval);
                            Summarize(control, decval);
                            return GetDecimalValue(decval, control.UIHint);
                        }
                    case "entityref":
                    case "int":
                    case "int32":
                    case "int16":
                    case "short":
                        {
                            int intval;
                            // Entity references are handled as integers here, so they are also
                            // summarized.
                            intval = Convert.ToInt32(value);
                            _horizantalTotal += intval;
                            Summarize(control, intval);
                            return intval.ToString();
                        }
                    case "bool":
                    case "boolean": return Convert.ToBoolean(value).ToString();
                    case "byte":
                        return Convert.ToByte(value).ToString();
                    default:
                        {
                            // Textual
                            return Convert.ToString(value);
                        }
                }
            }
        }

        /// <summary>
        /// Percent rounds to 4 places and then multiplies by 100, so 0.12346 becomes 0.1235 and
        /// then "12.3500". Amount shows two decimals. NegativeAmount negates first, so 5 gives
        /// "-5.00". Any other hint uses the default decimal text.
        /// </summary>
        private string GetDecimalValue(decimal decval, string hint)
        {

            if (hint == "Percent")
            {
                return (Math.Round((Convert.ToDecimal(decval)), 4) * 100).ToString();
            }
            else if (hint == "Amount")
            {
                return Convert.ToDecimal(decval).ToString("N2");

            }
            else if (hint == "NegativeAmount")
            {
                return Convert.ToDecimal(-1 * decval).ToString("N2");

            }
            else if (hint == "Quantity" || hint == "Cost" || hint == "Price" || hint=="SOQuantity")
            {
                // default to the qty decimal pref and then override if cost/price/soqty          
                string prefKey = "QtyDecimal";
                // QtyDecimal is read first as the fallback. A -1 for the specific key means that
                // fallback is used, so CostDecimal -1 with QtyDecimal 3 gives N3. Missing
                // preferences default to 2.
                int defaultPlaces = (int)SessionHelper.GetPrefValue(prefKey, typeof(int), 2);
                switch (hint)
                {
                    case "Cost":
                        prefKey = "CostDecimal";
                        break;
                    case "Price":
                        prefKey = "PriceDecimal";
                        break;
                    case "SOQuantity":
                        prefKey = "SOQtyDecimal";
                        break;
                }

                int decPlaces = (int)SessionHelper.GetPrefValue(prefKey, typeof(int), 2);

                if (decPlaces == -1)
                {
                    decPlaces = defaultPlaces;
                }
                return Convert.ToDecimal(decval).ToString("N" + decPlaces.ToString());
            }


            return decval.ToString();
        }

        /// <summary>
        /// Applies the value to every section running total with the control's alias and to the
        /// matching grand total. Count adds 1 per call only in Document rendering; in other
        /// renderings Count adds the value just as Sum does. Any other summary type changes
        /// nothing.
        /// </summary>
        private void Summarize(ReportDataControl control, decimal value)
        {
            var matches =
                from s in Sections
                from c in s.RunningTotals
                where c.Alias == control.Alias
                select c;


            foreach (var m in matches.Union(from g in GrandTotals
                                            where g.Alias == control.Alias
                                            select g))
            {
                if (control.SummaryType == ColumnSummaryTypeEnum.Count && RenderType == ReportRenderTypeEnum.Document)
                {
                    m.Amount++;
                }
                else if (control.SummaryType == ColumnSummaryTypeEnum.Sum ||
                         (control.SummaryType == ColumnSummaryTypeEnum.Count && RenderType != ReportRenderTypeEnum.Document))
                {
                    m.Amount += value;
                }

            }
        }

        private void PopulateSections(NCReport reportEngine)
        {
            // Sections keep the order of the report columns, which GetEndedSections reverses. Each
            // one starts with IsStarted true.
            var sections = from rCol in reportEngine.Columns
                           where rCol.IsSection
                           select new ReportSection { Alias = rCol.Alias, IsStarted = true, IsEnded = false, Key=rCol.Key };
            Sections.AddRange(sections);
        }

        /// <summary>
        /// Each shown report column is joined to its report data source, then to that source's
        /// grouping data source, then to the grouping column named by PropertyName. A column with
        /// no match at any step gets no control. The caption falls back to the grouping column's
        /// display name.
        /// </summary>
        private void PopulateDataControls(NCReport reportEngine)
        {
            ReportGrouping grouping = reportEngine.GetGrouping();
            if (reportEngine.RenderType != ReportRenderTypeEnum.Pivot)
            {
                var merge=
                    from col in reportEngine.Columns
                    join sourceRef in reportEngine.DataSources 
                    on col.ReportDataSourceKey equals sourceRef.Key  
                    where col.Show
                    from source in grouping.DataSources
                    where source.Key == sourceRef.SourceKey
                    from dCol in source.Columns
                    where dCol.Key == col.PropertyName
                    select new { col, sourceRef, dCol, source };
                var controls = from m in merge select new ReportDataControl
                {
                    Alias = m.col.Alias,
                    DataType = m.dCol.DataType,
                    SummaryType = m.col.SummaryType,
                    UIHint = m.dCol.UIHint,
                    Caption = m.col.Caption != null && m.col.Caption.Length != 0 ? m.col.Caption : m.dCol.DisplayName,
                    DataSourceKey = m.col.ReportDataSourceKey,
                    IsEnum = m.dCol.IsEnum,
                    PropertyName = m.col.PropertyName,
                    Key = m.col.Key,
                    Types=m.source.Types

                };
                Controls.AddRange(controls);
            }
            else
            {
                //no normal replace pivot and add extra controls for pivot cols
                var merge =
                  from col in reportEngine.Columns
                  join sourceRef in reportEngine.DataSources
                  on col.ReportDataSourceKey equals sourceRef.Key
                  where col.Show && col.PivotColumn==PivotColumnEnum.Row 
                  from source in grouping.DataSources
                  where source.Key == sourceRef.SourceKey
                  from dCol in source.Columns
                  where dCol.Key == col.PropertyName
                  select new { col, sourceRef, dCol, source };
                var controls = from m in merge
                               select new ReportDataControl
                               {
                                   Alias = m.col.Alias,
                                   DataType = m.dCol.DataType,
                                   SummaryType = m.col.SummaryType,
                                   UIHint = m.dCol.UIHint,
                                   Caption = m.col.Caption != null && m.col.Caption.Length != 0 ? m.col.Caption : m.dCol.DisplayName,
                                   DataSourceKey = m.col.ReportDataSourceKey,
                                   IsEnum = m.dCol.IsEnum,
                                   PropertyName = m.col.PropertyName,
                                   Key = m.col.Key,
                                   Types = m.source.Types

                               };
                Controls.AddRange(controls);
                // The first shown Column-dimension column is the template copied into every pivot
                // value control and into the total.
                var controlV =
                 (from col in reportEngine.Columns
                 join sourceRef in reportEngine.DataSources
                 on col.ReportDataSourceKey equals sourceRef.Key
                 where col.Show && col.PivotColumn == PivotColumnEnum.Column
                  from source in grouping.DataSources
                  where source.Key == sourceRef.SourceKey
                  from dCol in source.Columns
                  where dCol.Key == col.PropertyName
                  select new ReportDataControl
                  {
                      DataType = dCol.DataType,
                      SummaryType = col.SummaryType,
                      UIHint = dCol.UIHint,
                      DataSourceKey = col.ReportDataSourceKey,
                      IsEnum = dCol.IsEnum,
                      PropertyName = col.PropertyName,
                      Key = col.Key,
                      Types = source.Types
                  }).FirstOrDefault();
                foreach(var s in reportEngine.PivotCols)
                {
                    var vertRow = new ReportDataControl();
                    ReflectionHelper.CopyCommonProperties(controlV, vertRow);
                    // The pivot value itself becomes the alias, so GetGridValues reads the reader
                    // column with that name.
                    vertRow.Alias = s;
                    vertRow.Caption = s;
                    Controls.Add(vertRow);
                }
                var total = new ReportDataControl();
                ReflectionHelper.CopyCommonProperties(controlV, total);
                total.PivolCols = reportEngine.PivotCols;
                // A GUID alias cannot clash with a reader column; GetGridValues finds this control
                // by its PivolCols instead.
                total.Alias = Guid.NewGuid().ToString();
                total.Caption = MiscLabels.Total;
                // add as last column
                Controls.Add(total);

            }
            // set RoleHide property, removing any role-restricted columns from view
            foreach (var control in Controls)
            {
                // A control is hidden when none of its record types grants View on its property.
                // Controls with no property name or no types are left as they are.
                if (!string.IsNullOrEmpty(control.PropertyName) && control.Types != null && control.Types.Count > 0)
                {
                    control.RoleHide = control.Types.Where(x => _role.GetHasRight(DataServiceHelper.GetRecordTypeEnumForRole(x), RoleRightsEnum.View, control.PropertyName)).Count() == 0;
                }
            }
            // Links each column's control to the control named by its SectionKey and copies that
            // control's alias into SectionAlias. Controls left without a section alias form the
            // grid.
            var sectionMetadata =
                from d in reportEngine.Columns
                join cPart in Controls on d.Key equals cPart.Key
                join cSec in Controls on d.SectionKey equals cSec.Key
                select new { cPart, cSec };
            foreach (var m in sectionMetadata)
            {
                m.cPart.SectionAlias = m.cSec.Alias;
            }

            // Summaries are made for shown columns that have a summary type, limited to
            // Column-dimension columns in pivot mode.
            var summaries = reportEngine.Columns.Join(Controls
                , rCol => rCol.Key // the control is linked to the rColumn by the key, not the alias (alias can now be changed by the user)
                  , c => c.Key
                  , (rCol, c) => new { rCol, c })
                  .Where(a => a.rCol.SummaryType != ColumnSummaryTypeEnum.None && a.rCol.Show && (reportEngine.RenderType != ReportRenderTypeEnum.Pivot || (reportEngine.RenderType == ReportRenderTypeEnum.Pivot && a.rCol.PivotColumn == PivotColumnEnum.Column)))
                  .Select(a => new ReportSectionSummary { Alias = a.c.Alias });

            // summaries is a deferred query, so this AddRange and each one below create new
            // summary objects. Grand totals and each section therefore hold their own amounts,
            // which lets ResetSectionAmounts zero one section without touching the others.
            GrandTotals.AddRange(summaries);

            foreach (var section in Sections)
            {
                section.RunningTotals.AddRange(summaries);
            }
        }
    }
}
