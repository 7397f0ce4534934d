/*
 * Describes charts: Chart holds one chart's settings and its data points, MultiColumnChart holds
 * tabular data with named columns, and ChartData is a single captioned value at a date key. Chart
 * links to a saved report through SavedReportRef, and DisplayWidgetChart carries a similar set of
 * settings for display.
 */
using System;
using System.Collections.Generic;

namespace FenneNix
{
    public class Chart : IAORecord
    {
        /// <summary>
        /// Data starts as an empty list so points can be added at once, and the chart type defaults
        /// to Bar.
        /// </summary>
        public Chart()
        {
            Data = new List<ChartData>();
            ChartType = ChartTypeEnum.Bar;
        }
        public int Id { get; set; }

        /// <summary>
        /// Only Id, ChartType, GroupByType, UnitType, SavedReportRef and the three Guid keys lack
        /// these exclusion attributes.
        /// </summary>
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public List<ChartData> Data { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public string Title { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public string vAxisTitle { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public string hAxisTitle { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public string Col1Name { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public string Col2Name { get; set; }
        public ChartTypeEnum ChartType { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public ChartSourceEnum Source { get; set; }
        public ChartGroupByEnum GroupByType { get; set; }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public DateMacroEnum DateFilter { get; set; }
        public ChartUnitEnum UnitType { get; set; }
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public int ParentId { get; set; }
        [NCJoinField(TableName = "SavedReport", ForeignKey = "SaveReportId", PrimaryKey = "Id", PrimaryName = "Name", Type = JoinTypeEnum.Left, RecordType = RecordTypeEnum.SavedReport)]
        public EntityRef SavedReportRef { get; set; }

        public Guid? X_Key { get; set; }
        public Guid? Y_Key { get; set; }
        public Guid? Filter_Key { get; set; }

    }

    public class MultiColumnChart
    {
        /// <summary>
        /// No constructor creates either list, so both are null until set.
        /// </summary>
        public List<string> Columns { get; set; }
        public List<object[]> RowData { get; set; }
        public string Title { get; set; }
        public string Col1Name { get; set; }
    }

    public class ChartData
    {
        public string Caption { get; set; }
        public DateTime Date { get; set; } //This is the key/bucket for each series of data, could be a number(in form of date) if not a time series chart.
        public decimal Value { get; set; }
    }


}
