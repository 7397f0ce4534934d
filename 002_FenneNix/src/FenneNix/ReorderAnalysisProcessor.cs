/*
 * Runs one reorder analysis and writes its result rows to the database. Run removes the item rows
 * of the analysis's earlier run and saves a new result header. It collects candidate item ids from
 * a stored procedure and, for the Deficiency and Required options, keeps only ids that have
 * requirements within the horizon. It saves a row for each kept id, then has stored procedures
 * fill quantities, bills of material, history, item details and lead times in a set order. Last,
 * it stamps finish times and deletes rows that fail the ShowItemWhenOption test. The helpers read
 * _session, ROA and Results, which Run sets before calling them.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace FenneNix
{
    /// <summary>
    /// Run stores the session, the analysis and the new result header in instance members that
    /// every private helper reads, so an instance holds the state of its latest run.
    /// </summary>
    internal class ReorderAnalysisProcessor
    {
        /// <summary>
        /// Set at the start of Run; helpers use it for the user's current date and to build
        /// services.
        /// </summary>
        private SessionInfo _session;
        /// <summary>
        /// Returns the saved header; the result items exist only as database rows keyed by the
        /// header's Id. If there are no candidate items, only the header and the timestamps are
        /// written.
        /// </summary>
        public ReorderAnalysisResult Run(SessionInfo session, ReorderAnalysis roa)
        {
            _session = session;
            // Every service and helper gets this one connection, and the finally block closes it
            // after success or an exception.
            DBConn db = _session.GetDBContext();
            ROA = roa;

            ReorderAnalysisResultService ReorderAnalysisResultService = new ReorderAnalysisResultService(_session);
            ReorderAnalysisResultService.DB = db;

            ReorderAnalysisResultItemService ReorderAnalysisResultItemService = new ReorderAnalysisResultItemService(_session);
            ReorderAnalysisResultItemService.DB = db;

            try
            {

                //Her run gives a new result even if there is older record. We need to delete the items of the woyaus loads
                int OldRoiirId = ReorderAnalysisResultItemService.GetRunId(roa.Id);
                // A run id of 0 means there is no earlier run; any other id has its result item
                // rows removed before this run adds its own.
                if (OldRoiirId != 0)
                    db.ExecNonQuery($"delete from {ReorderAnalysisResultItemService.TableName} where ROIRId = {OldRoiirId}");


                // Save returns the stored header, whose Id every later step uses as ROIRId to find
                // this run's rows.
                Results = new ReorderAnalysisResult
                {
                    ReorderAnalysisRef = new EntityRef() { Id = roa.Id },
                    StartedDateTime = _session.GetUserCurrentDateTime(),
                    UserCreated = _session.UserName,
                };

                // Copying the start time onto ROA lets the update below cast it to DateTime
                // without a null value.
                ROA.StartedDateTime = Results.StartedDateTime;
                Results = ReorderAnalysisResultService.Save(Results);

                ReorderAnalysisService ReorderAnalysisService = new ReorderAnalysisService(_session);

                Dictionary<string, object> values = new Dictionary<string, object>();
                // GetSaveDateTime turns the user's time into the stored form. FinishedDateTime is
                // written as null, so the analysis shows a start with no finish until the end of
                // Run stamps it.
                values.Add("StartedDateTime", _session.GetSaveDateTime((DateTime)ROA.StartedDateTime));
                values.Add("FinishedDateTime", null);
                ReorderAnalysisService.UpdateMultiple(ROA.Id, values);

                // Candidates come from the record type, group, vendor, class and first-location
                // filters, before any requirement check.
                List<int> filteredItems = PopulateItemsByFilters(db);

                if (filteredItems.Count > 0)
                {

                    List<int> itemsForResult = new List<int>();
                    // Both options keep only ids that the required-items procedure returns for the
                    // horizon; every other option keeps all candidates.
                    if (ROA.ShowItemWhenOption == ShowItemWhenOptionEnum.Deficiency || ROA.ShowItemWhenOption == ShowItemWhenOptionEnum.Required)
                    {
                        //calculate others according to their date requirements.
                        itemsForResult = FilterItemListWhenRequired(filteredItems, db);
                    }
                    else
                    {
                        itemsForResult.AddRange(filteredItems);
                    }

                    //Add to Result Items ()
                    foreach (ReorderAnalysisResultItem ResultItem in
                        filteredItems.Join(itemsForResult,
                        f => f, r => r,
                        (f, r) => new ReorderAnalysisResultItem { ROIRId = Results.Id, ItemRef = new EntityRef() { Id = f }, ShowItemWhenOption = ROA.ShowItemWhenOption }))
                    {
                        // Join yields one row per matching pair in filteredItems order. If id 7
                        // appears twice in filteredItems and once in itemsForResult, two rows are
                        // saved for it.
                        ReorderAnalysisResultItemService.Save(ResultItem);
                    }


                    // The three quantity updates run before DrillDownBoms, which loads this run's
                    // assembly rows and branches on their Deficiency. Item details and lead times
                    // are filled after the BOM rows exist.
                    UpdateAvailable(db);
                    UpdateRequired(db);
                    UpdateOnOrder(db);
                    DrillDownBoms(db);
                    UpdateHistorical(db);
                    PopulateItemDetails(db);
                    if (ROA.LeadTimeOption != LeadTimeOptionEnum.None)
                        PopulateLeadTimes(db);
                }

                // One timestamp serves as both the finish time and the last-results time.
                ROA.LastResultsDateTime = _session.GetUserCurrentDateTime();
                ROA.FinishedDateTime = ROA.LastResultsDateTime;

                values.Clear();
                values.Add("FinishedDateTime", _session.GetSaveDateTime((DateTime)ROA.FinishedDateTime));
                values.Add("LastResultsDateTime", _session.GetSaveDateTime((DateTime)ROA.LastResultsDateTime));
                ReorderAnalysisService.UpdateMultiple(ROA.Id, values);


                values.Clear();
                values.Add("FinishedDateTime", _session.GetSaveDateTime((DateTime)ROA.FinishedDateTime));
                // The result header gets the same finish time as the analysis.
                ReorderAnalysisResultService.UpdateMultiple(Results.Id, values);

                // Pruning runs after every quantity is filled. Any option other than the three
                // below deletes nothing.
                if (ROA.ShowItemWhenOption == ShowItemWhenOptionEnum.ReorderPoint)
                {
                    // Removes rows with a reorder point of 0 and rows where stock covers it.
                    // Available 5, OnOrder 3 and ReorderPoint 10 give 5 + 3 - 10 = -2, so that row
                    // stays.
                    db.ExecNonQuery($"delete from  ReorderAnalysisResultItem where ((ReorderPoint = 0) OR (Available + OnOrder -[ReorderPoint] >= 0)) and [ROIRId] = {Results.Id}");
                }
                else
                    if (ROA.ShowItemWhenOption == ShowItemWhenOptionEnum.Required)
                {
                    // Rows with no requirement in the horizon are dropped.
                    db.ExecNonQuery($"delete from  ReorderAnalysisResultItem where [Required] = 0 and [ROIRId] = {Results.Id}");
                }
                else
                    if (ROA.ShowItemWhenOption == ShowItemWhenOptionEnum.Deficiency)
                {
                    // Keeps only rows whose available plus on-order is below required. Available
                    // 4, OnOrder 2 and Required 10 give -4, so that row stays.
                    db.ExecNonQuery($"delete from  ReorderAnalysisResultItem where Available + OnOrder -[Required] >= 0 and [ROIRId] = {Results.Id}");
                }
                return Results;
            }
            finally
            {
                // Runs on both return and exception paths.
                DBFunc.HandleCloseConnection(db);
            }
        }

        /// <summary>
        /// Header of the current run; its Id links every result item row.
        /// </summary>
        private ReorderAnalysisResult Results { get; set; }
        /// <summary>
        /// The analysis settings that drive every helper; Run also writes its timestamps here.
        /// </summary>
        private ReorderAnalysis ROA { get; set; }

        /// <summary>
        /// Populates the plausible(adheres to the conditions but not the item defficiencies) item list according to the rules
        /// Item groups, vendors, classes
        /// </summary>
        /// <param name="db"></param>
        /// <returns>Returns a list of ItemId</returns>
        private List<int> PopulateItemsByFilters(DBConn db)
        {
            // A filter with no reference is sent as the SQL literal null; otherwise its numeric id
            // is sent.
            string ig = ROA.ItemGroupRef.IsNullOrZero() ? "null" : ROA.ItemGroupRef.Id.ToString();
            string ven = ROA.VendorRef.IsNullOrZero() ? "null" : ROA.VendorRef.Id.ToString();
            string cls = ROA.ClassRef.IsNullOrZero() ? "null" : ROA.ClassRef.Id.ToString();

            string lc = "null";
            // Only the first location is passed here, while the quantity helpers pass every
            // location joined with commas.
            if (ROA.LocationFilter.Count > 0)
                lc = ROA.LocationFilter.FirstOrDefault().ToString();

            // 1 only for the ReorderPoint option, 0 for all others.
            string ShowReorderPointOnlyItems = "0";
            if (ROA.ShowItemWhenOption == ShowItemWhenOptionEnum.ReorderPoint)
                ShowReorderPointOnlyItems = "1";

            // Arguments are positional: record type, group, vendor, class, location, reorder-point
            // flag.
            string sql = $"exec sp_GetROA_PrelimItemsList_ELVODEX {(int)ROA.RecordType},{ig},{ven},{cls},{lc},{ShowReorderPointOnlyItems}";

            List<int> filteredItems = new List<int>();
            using (SqlDataReader reader = db.ExecReader(sql))
            {

                while (reader.Read())
                {
                    // Each row adds one id, with 0 as the fallback value given to DBInt32Value.
                    filteredItems.Add(DBFunc.DBInt32Value(reader, "NCItemInventoryID", 0));
                }
            }

            return filteredItems;
        }

        /// <summary>
        /// The horizon defaults to NumberOfPeriods months; the switch overrides this for day, week,
        /// quarter and year. Two weeks gives today plus 14 days.
        /// </summary>
        private List<int> FilterItemListWhenRequired(List<int> filteredItems, DBConn db)
        {
            DateTime currentD = _session.GetUserCurrentDateTime().Date;
            DateTime key = currentD.AddMonths(ROA.NumberOfPeriods);
            switch (ROA.IntervalType)
            {
                case DisplayDateIntervalEnum.day: key = currentD.AddDays(ROA.NumberOfPeriods); break;
                case DisplayDateIntervalEnum.week: key = currentD.AddDays(ROA.NumberOfPeriods * 7); break;
                case DisplayDateIntervalEnum.quarter: key = currentD.AddMonths(ROA.NumberOfPeriods * 3); break;
                case DisplayDateIntervalEnum.year: key = currentD.AddYears(ROA.NumberOfPeriods); break;
            }
            // Adding a day and taking off a minute makes the end 23:59 on the horizon day, so that
            // whole day is included.
            string Tdate = DBFunc.FixDate(key.AddDays(1).AddMinutes(-1));

            string lc = "null";
            if (ROA.LocationFilter.Count > 0)
            {
                // Location ids 4 and 9 become "4,9", which FixString quotes; with no locations the
                // literal null is sent.
                lc = string.Join(",", ROA.LocationFilter);
            }

            var ii = "null";
            if (filteredItems.Count > 0)
            {
                // Caller ids 3, 8 and 12 become "3,8,12"; the list passed in is never empty here
                // because Run checks its count first.
                ii = string.Join(",", filteredItems);
            }

            //sp_GetRequiredItemsForROA (@1Tdate datetime, @locations nvarchar(max), @items nvarchar(max))
            string sql = $"exec sp_GetRequiredItemsForROA_ELVODEX {Tdate}, {(lc == "null" ? lc : DBFunc.FixString(lc, false))}, {(ii == "null" ? ii : DBFunc.FixString(ii, false))}";
            List<int> AvailableItems = new List<int>();
            using (SqlDataReader reader = db.ExecReader(sql))
            {
                while (reader.Read())
                {
                    // The returned ids come only from the procedure's rows, so an id that has no
                    // requirement in the horizon drops out.
                    AvailableItems.Add(DBFunc.DBInt32Value(reader, "ItemID", 0));
                }
            }
            return AvailableItems;
        }

        /// <summary>
        /// Fills the available quantity on this run's rows for the chosen locations.
        /// </summary>
        private void UpdateAvailable(DBConn db)
        {
            int _id = Results.Id;

            string lc = "null";
            if (ROA.LocationFilter.Count > 0)
            {
                lc = string.Join(",", ROA.LocationFilter);
            }

            //sp_UpdateAvailableForROA (@ROIId int, @Locations nvarchar(max))
            db.ExecNonQuery(string.Format("exec sp_UpdateAvailableForROA_ELVODEX {0}, " + (lc == "null" ? "{1}" : "'{1}'"), _id, lc));
        }
        /// <summary>
        /// Fills on-order quantities up to 23:59 on the same horizon day that
        /// FilterItemListWhenRequired computes.
        /// </summary>
        private void UpdateOnOrder(DBConn db)
        {
            DateTime currentD = _session.GetUserCurrentDateTime().Date;
            DateTime toDate = currentD.AddMonths(ROA.NumberOfPeriods);
            switch (ROA.IntervalType)
            {
                case DisplayDateIntervalEnum.day: toDate = currentD.AddDays(ROA.NumberOfPeriods); break;
                case DisplayDateIntervalEnum.week: toDate = currentD.AddDays(ROA.NumberOfPeriods * 7); break;
                case DisplayDateIntervalEnum.quarter: toDate = currentD.AddMonths(ROA.NumberOfPeriods * 3); break;
                case DisplayDateIntervalEnum.year: toDate = currentD.AddYears(ROA.NumberOfPeriods); break;
            }

            int _id = Results.Id;
            string Tdate = DBFunc.FixDate(toDate.AddDays(1).AddMinutes(-1));

            string lc = "null";
            if (ROA.LocationFilter.Count > 0)
            {
                lc = string.Join(",", ROA.LocationFilter);
            }
            //sp_UpdateOnOrderForROA (@ROIId, @Tdate, @locations)
            db.ExecNonQuery(string.Format("exec sp_UpdateOnOrderForROA_ELVODEX {0}, {1}, " + (lc == "null" ? "{2}" : "'{2}'"), _id, Tdate, lc));
        }
        /// <summary>
        /// Fills required quantities up to the horizon end, which is the same date rule as
        /// UpdateOnOrder.
        /// </summary>
        private void UpdateRequired(DBConn db)
        {
            DateTime currentD = _session.GetUserCurrentDateTime().Date;
            DateTime key = currentD.AddMonths(ROA.NumberOfPeriods);
            switch (ROA.IntervalType)
            {
                case DisplayDateIntervalEnum.day: key = currentD.AddDays(ROA.NumberOfPeriods); break;
                case DisplayDateIntervalEnum.week: key = currentD.AddDays(ROA.NumberOfPeriods * 7); break;
                case DisplayDateIntervalEnum.quarter: key = currentD.AddMonths(ROA.NumberOfPeriods * 3); break;
                case DisplayDateIntervalEnum.year: key = currentD.AddYears(ROA.NumberOfPeriods); break;
            }
            int _id = Results.Id;
            string Tdate = DBFunc.FixDate(key.AddDays(1).AddMinutes(-1));

            string lc = "null";
            if (ROA.LocationFilter.Count > 0)
            {
                lc = string.Join(",", ROA.LocationFilter);
            }

            //sp_UpdateRequiredForROA (@ROIId, @Tdate, @locations)
            db.ExecNonQuery(string.Format("exec sp_UpdateRequiredForROA_ELVODEX {0}, {1}, " + (lc == "null" ? "{2}" : "'{2}'"), _id, Tdate, lc));

        }
        /// <summary>
        /// Fills historical figures over a past window that is as long as the forward horizon.
        /// </summary>
        private void UpdateHistorical(DBConn db)
        {
            DateTime currentD = _session.GetUserCurrentDateTime().Date;
            DateTime key = currentD.AddMonths(ROA.NumberOfPeriods);
            switch (ROA.IntervalType)
            {
                case DisplayDateIntervalEnum.day: key = currentD.AddDays(ROA.NumberOfPeriods); break;
                case DisplayDateIntervalEnum.week: key = currentD.AddDays(ROA.NumberOfPeriods * 7); break;
                case DisplayDateIntervalEnum.quarter: key = currentD.AddMonths(ROA.NumberOfPeriods * 3); break;
                case DisplayDateIntervalEnum.year: key = currentD.AddYears(ROA.NumberOfPeriods); break;
            }



            // Both branches below replace these starting values.
            DateTime sdate = DateTime.MinValue;
            DateTime edate = DateTime.MaxValue;
            if (ROA.HistoricalOption == HistoricalOptionEnum.Comparative)
            {
                // Comparative uses the same window one year back: from today minus a year to the
                // horizon end minus a year.
                sdate = currentD.AddYears(-1);
                edate = key.AddYears(-1);
            }
            else
            {
                edate = currentD.AddDays(-1);
                // currentD - key is negative for a positive period count, so a 30-day horizon
                // gives a window from 31 days ago to yesterday.
                sdate = edate.AddDays((currentD - key).TotalDays);
            }
            // The end moves to 23:59 so its last day is counted in full.
            edate = edate.AddDays(1).AddMinutes(-1);

            int _id = Results.Id;
            string Fdate = DBFunc.FixDate(sdate);
            string Tdate = DBFunc.FixDate(edate);

            string lc = "null";
            if (ROA.LocationFilter.Count > 0)
            {
                lc = string.Join(",", ROA.LocationFilter);
            }
            //sp_UpdateHistoricalForROA(@ROIId int, @fromdate datetime, @todate datetime, @locations nvarchar(max)
            db.ExecNonQuery(string.Format("exec sp_UpdateHistoricalForROA_ELVODEX {0}, {1}, {2} , " + (lc == "null" ? "{3}" : "'{3}'"), _id, Fdate, Tdate, lc));
        }
        /// <summary>
        /// Fills item details on this run's rows, passing the default lead time, the vendor filter
        /// and only the first location.
        /// </summary>
        private void PopulateItemDetails(DBConn db)
        {
            string ROAId = Results.Id.ToString();
            short DefaultLeadTime = ROA.DefaultLeadTime;
            string ven = ROA.VendorRef.IsNullOrZero() ? "null" : ROA.VendorRef.Id.ToString();

            string lc = "null";
            if (ROA.LocationFilter.Count > 0)
                lc = ROA.LocationFilter.FirstOrDefault().ToString();

            string ShowReorderPointOnlyItems = "0";
            if (ROA.ShowItemWhenOption == ShowItemWhenOptionEnum.ReorderPoint)
                ShowReorderPointOnlyItems = "1";

            //sp_PopulateItemDetailsForROA (@recordType int, @roaid int, @defaultLeadTime smallint, @vendor int, @location int, @ReorderPoint int)

            string sql = $"exec sp_PopulateItemDetailsForROA_ELVODEX {(int)ROA.RecordType},{ROAId},{DefaultLeadTime},{ven},{lc},{ShowReorderPointOnlyItems}";
            db.ExecNonQuery(sql);
        }
        /// <summary>
        /// Runs only when LeadTimeOption is not None, with the same first-location and
        /// reorder-point rules as PopulateItemDetails.
        /// </summary>
        private void PopulateLeadTimes(DBConn db)
        {
            string ROAId = Results.Id.ToString();
            short DefaultLeadTime = ROA.DefaultLeadTime;

            string lc = "null";
            if (ROA.LocationFilter.Count > 0)
                lc = ROA.LocationFilter.FirstOrDefault().ToString();

            string ShowReorderPointOnlyItems = "0";
            if (ROA.ShowItemWhenOption == ShowItemWhenOptionEnum.ReorderPoint)
                ShowReorderPointOnlyItems = "1";

            string sql = $"exec sp_PopulateLeadTimesForROA_ELVODEX {ROAId},{DefaultLeadTime},{lc},{ShowReorderPointOnlyItems}";
            db.ExecNonQuery(sql);
        }

        /// <summary>
        /// Takes this run's rows with ItemType 45 as first-level assemblies and walks each BOM with
        /// factor 1. It adds component demand into travellingList, saves its parts and assemblies,
        /// then deletes rows whose inventory type differs from the RecordType code.
        /// </summary>
        private void DrillDownBoms(DBConn db)
        {
            ReorderAnalysisResultItemService ResultITemService = new ReorderAnalysisResultItemService(_session);
            ResultITemService.DB = db;

            ResultITemService.IgnoreDataConversion = true;
            List<FilterField> fields = new List<FilterField>();
            fields.Add(new FilterField()
            {
                IsHidden = true,
                PropertyName = "ROIRId",
                FilterValueArray = Results.Id.ToString()
            });

            fields.Add(new FilterField()
            {
                IsHidden = true,
                PropertyName = "ItemType",
                FilterValueArray = string.Format("{0}", 45)
            });

            List<ReorderAnalysisResultItem> firslLevelAssemblies = ResultITemService.List(fields);
            List<ReorderAnalysisResultItem> travellingList = new List<ReorderAnalysisResultItem>();
            // The first-level rows start the shared list, so a component that is also a top-level
            // item adds to the existing row.
            travellingList.AddRange(firslLevelAssemblies);

            BOMService BOMService = new BOMService(_session);
            BOMService.DB = db;

            foreach (ReorderAnalysisResultItem assembly in firslLevelAssemblies)
            {
                BOM bom = BOMService.LoadAll(assembly.ItemRef.Id);
                DrillDownBomRecurvice(bom, 1, assembly, travellingList, db);
            }

            // Saves existing and new rows alike, so first-level rows are written again with any
            // Required added by other assemblies.
            foreach (var part in travellingList.Where(t => t.ItemType == ItemTypeEnum.Part || t.ItemType == ItemTypeEnum.Assembly))
            {
                part.ROIRId = Results.Id;
                ResultITemService.Save(part);
            }

            // Keeps only rows whose item NCItemTypeID is 10 for a purchase order or 45 for any
            // other record type.
            string sql = "DELETE FROM ReorderAnalysisResultItem FROM ReorderAnalysisResultItem INNER JOIN     ItemInventory ON ReorderAnalysisResultItem.ItemId = ItemInventory.NCItemInventoryID     inner join tblMakeUseType  ON ItemInventory.MakeUseTypeID = tblMakeUseType.MakeUseTypeID  WHERE  ReorderAnalysisResultItem.ROIRId = " + Results.Id.ToString() + " AND ItemInventory.NCItemTypeID <> " + (ROA.RecordType == RecordTypeEnum.PurchaseOrder ? "10" : "45");
            db.ExecNonQuery(sql);
        }

        /// <summary>
        /// Adds component demand to result rows, recursing into sub-assemblies; factor is the
        /// quantity of the current assembly per unit of its top-level assembly.
        /// </summary>
        private void DrillDownBomRecurvice(BOM bom, decimal factor, ReorderAnalysisResultItem parent, List<ReorderAnalysisResultItem> travellingList, DBConn db)
        {

            ReorderAnalysisResultItemService ResultITemService = new ReorderAnalysisResultItemService(_session);
            ResultITemService.DB = db;

            ResultITemService.IgnoreDataConversion = true;
            List<FilterField> fields = new List<FilterField>();

            BOMService BOMService = new BOMService(_session);
            BOMService.DB = db;

            // A parent with no deficiency adds nothing, and neither does anything below it.
            if (parent.Deficiency > 0)
            {

                foreach (var comp in bom.Steps.SelectMany(c => c.Components).Where(v => (v.ItemType == ItemTypeEnum.Assembly || v.ItemType == ItemTypeEnum.Part)))
                {
                    // Purchase orders take parts and assemblies; work orders take only assemblies.
                    if (ROA.RecordType == RecordTypeEnum.PurchaseOrder || (ROA.RecordType == RecordTypeEnum.WorkOrder && comp.ItemType == ItemTypeEnum.Assembly))
                    {
                        // Reusing a found row makes a component used by several assemblies add up
                        // on one row.
                        ReorderAnalysisResultItem nextLevel = travellingList.Where(i => i.ItemRef.Id == comp.ItemRef.Id).FirstOrDefault();
                        if (nextLevel == null)
                        {
                            //Search in the database
                            fields.Clear();
                            fields.Add(new FilterField()
                            {
                                IsHidden = true,
                                PropertyName = "ROIRId",
                                FilterValueArray = Results.Id.ToString()
                            });

                            fields.Add(new FilterField()
                            {
                                IsHidden = true,
                                PropertyName = "ItemRef.Id",
                                FilterValueArray = comp.ItemRef.Id.ToString()
                            });
                            nextLevel = ResultITemService.Load(fields);
                            // With no stored row for this run, a new row is made and its
                            // quantities are read fresh.
                            if (nextLevel == null || nextLevel.Id == 0)
                            {
                                nextLevel = new ReorderAnalysisResultItem() { ItemRef = comp.ItemRef, ItemType = comp.ItemType, ShowItemWhenOption = ROA.ShowItemWhenOption };
                                travellingList.Add(nextLevel);
                                // This sets Required from the database, and the line after the if
                                // then adds this component's share on top.
                                PopulateCriticalQuantities(nextLevel, db);
                            }
                            else
                                travellingList.Add(nextLevel);
                        }
                        // A one-time component adds QuantityPer once. Otherwise Deficiency 4,
                        // factor 1 and QuantityPer 2 add 8.
                        nextLevel.Required += comp.IsOneTime ? comp.QuantityPer : parent.Deficiency * factor * comp.QuantityPer;
                        if (comp.ItemType == ItemTypeEnum.Assembly)
                        {
                            BOM nextLevelBom = BOMService.LoadAll(comp.ItemRef.Id);
                            // The child's own row becomes the parent, and the factor grows: factor
                            // 1 times QuantityPer 2 passes 2 down.
                            DrillDownBomRecurvice(nextLevelBom, factor * comp.QuantityPer, nextLevel, travellingList, db);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills Available, OnOrder and Required for a component row created during BOM expansion,
        /// using the same horizon end as the update helpers.
        /// </summary>
        private void PopulateCriticalQuantities(ReorderAnalysisResultItem item, DBConn db)
        {

            DateTime currentD = _session.GetUserCurrentDateTime().Date;
            DateTime toDate = currentD.AddMonths(ROA.NumberOfPeriods);
            switch (ROA.IntervalType)
            {
                case DisplayDateIntervalEnum.day: toDate = currentD.AddDays(ROA.NumberOfPeriods); break;
                case DisplayDateIntervalEnum.week: toDate = currentD.AddDays(ROA.NumberOfPeriods * 7); break;
                case DisplayDateIntervalEnum.quarter: toDate = currentD.AddMonths(ROA.NumberOfPeriods * 3); break;
                case DisplayDateIntervalEnum.year: toDate = currentD.AddYears(ROA.NumberOfPeriods); break;
            }
            string Tdate = DBFunc.FixDate(toDate.AddDays(1).AddMinutes(-1));

            string lc = "null";
            if (ROA.LocationFilter.Count > 0)
            {
                lc = string.Join(",", ROA.LocationFilter);
            }

            InventoryService IService = new InventoryService(_session);
            List<FilterField> fields = new List<FilterField>();
            fields.Add(new FilterField()
            {
                IsHidden = true,
                PropertyName = "ItemRef.Id",
                FilterValueArray = item.ItemRef.Id.ToString()
            });

            // With no location filter, inventory is listed for the item across all locations.
            if (lc != "null")
                fields.Add(new FilterField()
                {
                    IsHidden = true,
                    PropertyName = "LocationRef.Id",
                    Operator = FilterOpEnum.ncIn,
                    FilterValueArray = lc
                });

            List<Inventory> Inventories = IService.List(fields);
            // The sum over an empty list is 0.
            item.Available = Inventories.Sum(i => i.Available);

            //sp_GetOnOrderByItem (@1todate datetime, @locations nvarchar(max), @item int)
            object val1 = db.ExecScalar($" exec sp_GetOnOrderByItem_ELVODEX {Tdate}, {(lc == "null" ? lc : DBFunc.FixString(lc, false))}, {item.ItemRef.Id}");
            // A null scalar leaves OnOrder at its current value.
            if (val1 != null) item.OnOrder = Convert.ToDecimal(val1);

            //sp_GetRequiredItemsForROA (@1Tdate datetime, @locations nvarchar(max), @items nvarchar(max))
            object val2 = db.ExecScalar($" exec sp_GetRequiredItemsForROA_ELVODEX {Tdate}, {(lc == "null" ? lc : DBFunc.FixString(lc, false))}, {item.ItemRef.Id}");
            // This sets Required outright; the BOM step then adds demand to it.
            if (val2 != null) item.Required = Convert.ToDecimal(val2);
        }
    }
}
