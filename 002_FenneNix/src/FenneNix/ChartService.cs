/*
 * Builds the data behind dashboard charts. A caller passes a widget request or a Chart to GetData,
 * which stores it in the shared _chart field and sends it to the bar loader or the pie loader by
 * chart type. Each loader either runs a saved report or builds a SQL query for the chart's source.
 * It then reads the rows into ChartData entries, sets the title, and closes the session database
 * context in a finally block. Pie charts keep the six largest rows and fold the rest into one
 * extra slice, while bar charts get one entry for each date interval in the filter range.
 * GetChartsForPage uses ChartAppMenu link rows to return the charts tied to a menu, in display
 * order.
 */
using FenneNix.Resources;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace FenneNix
{
    /// <summary>
    /// List, which GetChartsForPage calls on this instance, is inherited, and the constructor
    /// points the base class at the refChart table keyed by Id.
    /// </summary>
    public class ChartService : DataServiceAttributes<Chart>
    {
        /// <summary>
        /// Holds the chart being filled. Both GetData overloads replace it before loading, and both
        /// loaders read and write it, so one instance should not run two loads at the same time.
        /// </summary>
        private Chart _chart;

        public ChartService(SessionInfo session) : base(session, "refChart", "Id", RecordTypeEnum.Chart, true)
        {
        }

        /// <summary>
        /// Copies the shared properties into a new Chart, then maps Unit and GroupBy by hand
        /// because their names differ on Chart (UnitType, GroupByType).
        /// </summary>
        public Chart GetData(DisplayWidgetChart request)
        {
            _chart = new Chart();
            ReflectionHelper.CopyCommonProperties<DisplayWidgetChart, Chart>(request, _chart);
            _chart.UnitType = request.Unit;
            _chart.GroupByType = request.GroupBy;
            LoadChartData();
            return _chart;
        }

        /// <summary>
        /// Fills the given chart in place and returns that same object. The loaders append to Data,
        /// so any entries already in it stay ahead of the new ones.
        /// </summary>
        public Chart GetData(Chart chart)
        {
            _chart = chart;
            LoadChartData();
            return _chart;
        }

        private void LoadChartData()
        {
            // Only Bar goes to the bar loader. Every other chart type is loaded as pie data.
            switch (_chart.ChartType)
            {
                case ChartTypeEnum.Bar:
                    LoadBarData();
                    break;

                default:
                    LoadPieData();
                    break;
            }
        }

        private void LoadPieData()
        {
            // These defaults match the Caption and [Value] aliases in the built-in queries below.
            // The saved-report branch replaces them with the aliases of the chosen report columns.
            var capKey = "Caption";
            var valueKey = "Value";
            DB = AppSession.GetDBContext();
            try
            {
                SqlDataReader dataReader = null;
                // A saved report is used only when the reference is set and its Id is nonzero.
                // Otherwise the chart's Source decides which query is built.
                if (_chart.SavedReportRef != null && _chart.SavedReportRef.Id != 0)
                {
                    var reportService = new SavedReportService(AppSession);
                    var savedReport = reportService.Load(_chart.SavedReportRef.Id);
                    var report = new NCReport(AppSession, savedReport);
                    dataReader = report.RunReport(DB);
                    // The caption and value columns are the report columns whose Key matches X_Key
                    // and Y_Key. Their aliases become the reader field names used in the loop
                    // below.
                    var captionColumn = report.Columns.Where(c => c.Key == _chart.X_Key.Value.ToString()).FirstOrDefault();
                    var valueColumn = report.Columns.Where(c => c.Key == _chart.Y_Key.Value.ToString()).FirstOrDefault();
                    capKey = captionColumn.Alias;
                    valueKey = valueColumn.Alias;
                    _chart.Title = savedReport.Name;
                }
                else
                {
                    // Date filter on the chart's DateFilter macro. Each group-by branch sets its
                    // table and field before BuildFilter renders the clause.
                    FilterField filter = new FilterField()
                    {
                        IsHidden = true,
                        FieldType = DataTypeEnum.ncDatetime,
                        DateMacro = _chart.DateFilter
                    };
                    var command = new StringBuilder();
                    // Computed once for the source. When it is not empty it starts with " AND ",
                    // so it can follow the date filter in the WHERE clause.
                    var additionalFilter = AddAdditionalFilters(_chart.Source);
                    switch (_chart.Source)
                    {
                        case ChartSourceEnum.NetSales:
                            switch (_chart.GroupByType)
                            {
                                case ChartGroupByEnum.Item:
                                    filter.TableName = "tblShipDoc";
                                    filter.FieldName = "SDDate";
                                    // Sums price times quantity per shipped item and sorts largest
                                    // first. The descending order matters because the reader loop
                                    // keeps only the first six rows as separate slices.
                                    command.AppendLine(" SELECT     ItemInventory.FullName as Caption, SUM(Sdiprice * sdiquantity) AS [Value] ");
                                    command.AppendLine(" FROM         tblShipDoc INNER JOIN ");
                                    command.AppendLine("  tblShipDocItem ON tblShipDoc.SDID = tblShipDocItem.SDISDID AND tblShipDoc.SDTranType = tblShipDocItem.SDISDTranTypeID INNER JOIN ");
                                    command.AppendLine("  ItemInventory ON tblShipDocItem.SDISOILItemID = ItemInventory.NCItemInventoryID WHERE ");
                                    command.AppendLine(filter.BuildFilter(false, AppSession));
                                    if (additionalFilter.Length > 0)
                                        command.AppendLine(additionalFilter);
                                    // A nonzero ParentId limits the results to that one customer's
                                    // ship documents.
                                    if (_chart.ParentId != 0)
                                        command.AppendLine(" AND tblShipDoc.SDCustomerID = " + _chart.ParentId.ToString());
                                    command.AppendLine(" GROUP BY ItemInventory.FullName ");
                                    command.AppendLine(" order by [Value] desc");
                                    _chart.Title = ChartWords.TopItems + "-" + ResourceHelper.GetEnumDisplayValue(_chart.DateFilter);
                                    break;

                                case ChartGroupByEnum.Customer:
                                    filter.TableName = "tblShipDoc";
                                    filter.FieldName = "SDDate";
                                    // The value per customer is SDAmount minus both tax amounts,
                                    // plus the discount, minus the ship price. For example, 100 -
                                    // 5 - 3 + 2 - 4 gives 90.
                                    command.AppendLine(" SELECT     Customer.FullName AS Caption,  sum(SDAmount- SDFedTaxAmount-SDStateTaxAmount+ SDDiscountAmount- SDShipPrice) as [Value]");
                                    command.AppendLine("FROM  tblShipDoc INNER JOIN Customer ON tblShipDoc.SDCustomerID = Customer.NCCustomerID WHERE");
                                    command.AppendLine(filter.BuildFilter(false, AppSession));
                                    if (additionalFilter.Length > 0)
                                        command.AppendLine(additionalFilter);
                                    if (_chart.ParentId != 0)
                                        command.AppendLine(" AND tblShipDoc.SDCustomerID = " + _chart.ParentId.ToString());
                                    command.AppendLine(" group by Customer.FullName ");
                                    command.AppendLine(" order by [Value] desc");
                                    _chart.Title = ChartWords.TopCustomers + "-" + ResourceHelper.GetEnumDisplayValue(_chart.DateFilter);
                                    break;

                                // Any other group-by, or any other source below, throws
                                // NotSupportedException. The finally block still closes the
                                // connection.
                                default: throw new NotSupportedException();
                            }
                            dataReader = DB.ExecReader(command.ToString());
                            break;
                        default: throw new NotSupportedException();
                    }
                }

                if (dataReader != null)
                {
                    // cnt counts rows, data totals every row, and dataval totals only the six rows
                    // kept as separate slices.
                    var cnt = 0;
                    decimal data = 0;
                    decimal dataval = 0;
                    using (dataReader)
                    {
                        while (dataReader.Read())
                        {
                            cnt++;
                            // Example with rounded values 50, 40, 30, 20, 10, 5, 3, 2: the first
                            // six become slices summing to 155, data reaches 160, and an "all
                            // others" slice of 5 is added after the loop.
                            if (cnt > 6)
                            {
                                data += Math.Round(DBFunc.DBDecimalValue(dataReader, valueKey), 0);
                            }
                            else
                            {
                                var d = new ChartData();
                                d.Caption = DBFunc.DBStringValue(dataReader, capKey);
                                d.Value = Math.Round(DBFunc.DBDecimalValue(dataReader, valueKey), 0);
                                dataval += d.Value;
                                data += d.Value;
                                _chart.Data.Add(d);
                            }
                        }
                    }
                    // When the total equals the sum of the kept slices, no extra slice is added.
                    // This happens when there are six rows or fewer, or when the remaining rows
                    // sum to zero.
                    if (data - dataval != 0)
                    {
                        var d = new ChartData();
                        d.Caption = ChartWords.AllOthers;
                        d.Value = data - dataval;
                        _chart.Data.Add(d);
                    }
                }
            }
            finally
            {
                // Runs on success and on any exception, including the NotSupportedException cases.
                DBFunc.HandleCloseConnection(DB);
            }
        }

        private void LoadBarData()
        {
            // Monthly by default. The saved-report branch replaces it with the x-axis column's
            // DateDisplayInterval.
            var dateinterval = DisplayDateIntervalEnum.month;
            DB = AppSession.GetDBContext();
            var data = new List<ChartData>();
            try
            {
                if (_chart.SavedReportRef != null && _chart.SavedReportRef.Id != 0)
                {
                    var reportService = new SavedReportService(AppSession);
                    var savedReport = reportService.Load(_chart.SavedReportRef.Id);
                    var report = new NCReport(AppSession, savedReport);
                    var dataReader = report.RunReport(DB);
                    var xAxisField = report.Columns.Where(c => c.Key == _chart.X_Key.Value.ToString()).FirstOrDefault();
                    var yAxisField = report.Columns.Where(c => c.Key == _chart.Y_Key.Value.ToString()).FirstOrDefault();
                    // The report filter chosen by Filter_Key supplies the date macro. It
                    // overwrites _chart.DateFilter, so the interval padding below uses the
                    // report's date range.
                    var filterField = report.Filters.Fields.Where(c => c.Key == _chart.Filter_Key.Value.ToString()).FirstOrDefault();
                    _chart.Title = savedReport.Name;
                    _chart.DateFilter = filterField.DateMacro;
                    dateinterval = xAxisField.DateDisplayInterval;
                    using (dataReader)
                    {
                        while (dataReader.Read())
                        {
                            var d = new ChartData();
                            d.Date = DBFunc.DBDateValue(dataReader, xAxisField.Alias, DateTime.Now);
                            d.Value = Math.Round(DBFunc.DBDecimalValue(dataReader, yAxisField.Alias), 0);
                            data.Add(d);
                        }
                    }
                }
                else
                {
                    FilterField filter = new FilterField()
                    {
                        FieldType = DataTypeEnum.ncDatetime,
                        DateMacro = _chart.DateFilter
                    };
                    var command = new StringBuilder();
                    var additionalFilter = AddAdditionalFilters(_chart.Source);
                    switch (_chart.Source)
                    {
                        case ChartSourceEnum.SalesOrders:
                            filter.TableName = "tblSalesOrder";
                            filter.FieldName = "SOOrderDate";
                            command.AppendLine(" SELECT      sum(SOAmount- SOFedTaxAmount-SOStateTaxAmount+ SODiscountAmount- SOShipPrice) as SubTotal,");
                            // Rows are grouped and ordered by dbo.fn_EndOfMonth of the order date.
                            // That value comes back as UsageDate and is matched against interval
                            // dates after the query.
                            command.AppendLine(" dbo.fn_EndOfMonth(SOOrderDate)  as UsageDate");
                            command.AppendLine(" FROM         tblSalesOrder WHERE     (SOTranTypeID = 7) AND ");
                            command.AppendLine(filter.BuildFilter(false, AppSession));
                            if (additionalFilter.Length > 0)
                                command.AppendLine(additionalFilter);
                            // A nonzero ParentId limits the sales orders to that customer.
                            if (_chart.ParentId != 0)
                                command.AppendLine(" AND tblSalesOrder.SOCustomerID = " + _chart.ParentId.ToString());
                            command.AppendLine(" group by dbo.fn_EndOfMonth(SOOrderDate)  ");
                            command.AppendLine(" order by dbo.fn_EndOfMonth(SOOrderDate)  ");

                            _chart.Title = ChartWords.SalesOrders + "-" + ResourceHelper.GetEnumDisplayValue(_chart.DateFilter);
                            break;

                        case ChartSourceEnum.NetSales:
                            filter.TableName = "tblShipDoc";
                            filter.FieldName = "SDDate";
                            command.AppendLine(" SELECT      sum(SDAmount- SDFedTaxAmount-SDStateTaxAmount+ SDDiscountAmount- SDShipPrice) as SubTotal,");
                            // Same shape as the sales-order query, so the shared reader loop can
                            // read SubTotal and UsageDate from either query.
                            command.AppendLine(" dbo.fn_EndOfMonth(SDDate)  as UsageDate");
                            command.AppendLine(" FROM        tblShipDoc  WHERE ");
                            command.AppendLine(filter.BuildFilter(false, AppSession));
                            if (additionalFilter.Length > 0)
                                command.AppendLine(additionalFilter);
                            if (_chart.ParentId != 0)
                                command.AppendLine(" AND tblShipDoc.SDCustomerID = " + _chart.ParentId.ToString());
                            command.AppendLine(" group by dbo.fn_EndOfMonth(SDDate) ");
                            command.AppendLine(" order by dbo.fn_EndOfMonth(SDDate) ");
                            _chart.Title = ChartWords.Sales + "-" + ResourceHelper.GetEnumDisplayValue(_chart.DateFilter);
                            break;
                    }

                    // The using block disposes the connection after reading, and
                    // HandleCloseConnection in the finally block runs as well.
                    using (DB.Connection)
                    {
                        using (var dataReader = DB.ExecReader(command.ToString()))
                        {
                            while (dataReader.Read())
                            {
                                var d = new ChartData();
                                d.Date = DBFunc.DBDateValue(dataReader, "UsageDate", DateTime.Now);
                                d.Value = Math.Round(DBFunc.DBDecimalValue(dataReader, "SubTotal"), 0);
                                data.Add(d);
                            }
                        }
                    }
                }

                // Built from the final DateFilter, which for saved reports is the macro copied
                // from the report filter. It supplies the interval numbers and the first
                // interval's date.
                DateIntervalInfo dateinfo = new DateIntervalInfo(_chart.DateFilter, AppSession);
                var nums = dateinfo.GetNumberSequence(dateinterval);
                var startdate = dateinfo.GetLowerBoundDate(dateinterval);

                // Left join from each interval number n to the rows whose Date equals
                // GetNextInterval(interval, start, n - 1) exactly. Intervals without a row get 0,
                // and a date shared by two rows produces two entries. Example: nums 1, 2, 3 with a
                // single row on the second interval's date worth 500 gives values 0, 500, 0.
                var query = from n in nums
                            join n_d in data
                             on dateinfo.GetNextInterval(dateinterval, startdate, n - 1) equals n_d.Date into n_d_join
                            from ndata in n_d_join.DefaultIfEmpty()
                            select new ChartData()
                            {
                                Date = dateinfo.GetNextInterval(dateinterval, startdate, n - 1),
                                Value = ndata == null ? 0 : ndata.Value
                            };
                // Appended after any entries the chart already had. The caption loop below then
                // rewrites every entry's caption from its Date.
                _chart.Data.AddRange(query);
                foreach (var d in _chart.Data)
                {
                    // Abbreviated month, a hyphen, then the two-digit year, formatted with the
                    // current culture.
                    d.Caption = d.Date.ToString("MMM-yy");
                }
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
        }

        /// <summary>
        /// Returns an empty string for sources other than SalesOrders and NetSales. Sales orders
        /// use SOShipFromID and SOSalesRepID, while ship documents use SDLocID and SDSalesRepID.
        /// Example: NetSales with a location filter of 3 and 5 gives " AND SDLocID IN (3,5)".
        /// </summary>
        private string AddAdditionalFilters(ChartSourceEnum source)
        {
            var str = String.Empty;
            if ((source == ChartSourceEnum.SalesOrders || source == ChartSourceEnum.NetSales))
            {
                // Each part is added only when its session list is non-null and not empty. The
                // sales-rep part is appended after any location part.
                if (AppSession.LocationFilter != null
                    && AppSession.LocationFilter.Count() > 0)
                    str = " AND " + (source == ChartSourceEnum.SalesOrders ? "SOShipFromID" : "SDLocID") + " IN (" + String.Join(",", AppSession.LocationFilter) + ")";
                if (AppSession.SalesRefFilter != null
                    && AppSession.SalesRefFilter.Count() > 0)
                    str += " AND " + (source == ChartSourceEnum.SalesOrders ? "SOSalesRepID" : "SDSalesRepID") + " IN (" + String.Join(",", AppSession.SalesRefFilter) + ")";
            }
            return str;
        }

        public List<Chart> GetChartsForPage(int menuid)
        {
            // Reads link rows from refChartAppMenu keyed by Id. The MenuId filter limits them to
            // the requested menu.
            var lk = new DataServiceNonFields<ChartAppMenu>(AppSession, "refChartAppMenu", "Id", false);
            var filters = new List<FilterField>();
            filters.Add(new FilterField()
            {
                IsHidden = true,
                FieldName = "MenuId",
                FilterValueArray = menuid.ToString()
            });
            var links = lk.List(filters);
            // The same list is reused for the chart query, so the menu filter has to be removed
            // first.
            filters.Clear();
            // Example: links with ChartId 4 and 9 give "4,9", which feeds the ncIn filter on Id
            // below.
            var chartids = String.Join(",", links.Select(c => c.ChartId).ToArray());
            filters.Add(new FilterField()
            {
                IsHidden = true,
                PropertyName = "Id",
                Operator = FilterOpEnum.ncIn,
                FilterValueArray = chartids
            });
            // Joining back to the links gives the DisplayOrder sort. A chart linked twice to the
            // same menu comes back twice.
            var charts = from c in this.List(filters) join
                         m in links on c.Id equals m.ChartId
                         orderby m.DisplayOrder
                         select c;
            return charts.ToList();
        }
    }
    /// <summary>
    /// One row per chart-to-menu link, with the position the chart takes on that menu.
    /// GetChartsForPage reads these rows.
    /// </summary>
    public class ChartAppMenu : IAORecord
    {
        public int Id { get; set; }
        public int ChartId { get; set; }
        public int MenuId { get; set; }
        public int DisplayOrder { get; set; }
    }

}
