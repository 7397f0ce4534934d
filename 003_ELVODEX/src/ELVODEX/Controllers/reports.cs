/*
 * Serves the report screens: the report list, new-report setup, running and viewing a report, CSV
 * export, and an AJAX report designer. Page actions build a model, and if that fails they log the
 * error and redirect to the notification controller with a session key for the message. Designer
 * actions have no server-side state of their own: each one rebuilds the report from the posted
 * "model" JSON through GetModel, applies one change and returns JSON. A UIException becomes a
 * message shown as is, and any other error is logged and replaced by a generic one. preview writes
 * the serialized report into Session under Identifier[2] and stores that key under
 * "nc_report_key_to_export", which exportListToCSV reads and removes when called with id 0.
 */
using FenneNix;
using FenneNix.Resources;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Mvc;

namespace ELVODEX.Controllers
{
    /// <summary>
    /// Every action except exportListToCSV catches its own failures and returns either a redirect
    /// or a Notification, so callers get an HTTP response rather than an unhandled error.
    /// </summary>
    public class reportsController : Controller
    {
        private string _key { get; set; }

        /// <summary>
        /// Shows the list of reports; ReportsListModel does its own loading in its constructor, so
        /// the try block only covers construction.
        /// </summary>
        [HttpGet]
        public ActionResult Index()
        {
            // variable init
            ReportsListModel model = null;
            Notification notification = null;

            try
            {
                model = new ReportsListModel();
            }
            catch (Exception e)
            {
                Loggers.ApplicationLogger.Error(e, e.Message);
                // The LayoutEnum.Public notification is built from the exception; the view is
                // never rendered with a null model because this branch redirects instead.
                notification = SessionHelper.GetNotification(e, LayoutEnum.Public);
            }

            // The notification is non-null only when the try block threw, and then model is still
            // null, so this check decides between the error page and the view.
            if (notification != null)
            {
                return RedirectToAction("Index", "notification",
                           new { key = SessionHelper.SaveNotificationInSession(notification) });
            }

            return View(model);
        }

        /// <summary>
        /// Builds the model for starting a new report; both construction and LoadLists are inside
        /// the try, so a failure in either sends the user to the notification page.
        /// </summary>
        [HttpGet]
        public ActionResult NewReport()
        {
            // variable init
            Notification notification = null;
            NewReportModel model = null;

            try
            {
                model = new NewReportModel();
                // LoadLists must run after construction because the view relies on the lists it
                // fills.
                model.LoadLists();
                
            }
            catch (Exception e)
            {
                Loggers.ApplicationLogger.Error(e, e.Message);
                notification = SessionHelper.GetNotification(e, LayoutEnum.Public);
            }

            if (notification != null)
            {
                return RedirectToAction("Index", "notification",
                           new { key = SessionHelper.SaveNotificationInSession(notification) });
            }

            return View(model);
        }

        /// <summary>
        /// Runs a report and streams every row of its data reader into an in-memory CSV file.
        /// Column headers are written once from the first row, and section columns are placed in
        /// front of the grid columns on every line. Exceptions are rethrown, so unlike the other
        /// actions a failure here reaches the MVC error pipeline instead of the notification page.
        /// </summary>
        public ActionResult exportListToCSV(int id)
        {
            ViewReportModel model = null;
            ReportViewer rptView = null;

            // Every value, including the last on a line, is followed by this delimiter, so each
            // CSV line ends with a trailing comma.
            string delimeter = ",";
            StringBuilder reportDataAsCsv = new StringBuilder();
            // Counts only the header line; it becomes 1 after the first row and keeps the header
            // from being written again.
            int rowCount = 0;

            // Holds the sections in effect for the current row and carries them over to later rows
            // until a row starts a new set.
            var sections = new List<ReportSection>();
            
            try
            {
                // id 0 means "export the last preview": the session key written by preview selects
                // the serialized report kept in Session.
                if (id == 0 && Session["nc_report_key_to_export"] != null)
                {
                    model = new ViewReportModel(id, Session["nc_report_key_to_export"].ToString());
                    // The key is removed after one use, so a second export with id 0 falls through
                    // to the else branch with an empty key.
                    Session.Remove("nc_report_key_to_export");
                }
                else
                {
                    model = new ViewReportModel(id, "");
                }

                // RunReport must run before Viewer and ReportData are read, because it prepares
                // both.
                model.RunReport();
                rptView = model.Viewer;

                // extract the viewer headers
                var rptViewerHeaders = rptView.GetGridHeaders();

                // The finally makes sure FinishReport runs even when reading a row or building the
                // CSV throws, and the exception is still passed on.
                try
                {
                    // The using disposes the data reader when the loop ends or throws, before
                    // FinishReport runs.
                    using (model.ReportData)
                    {
                        // output record fields
                        while (model.ReportData.Read())
                        {
                            // The viewer must be positioned on the current row before sections,
                            // section details or grid values are asked for.
                            rptView.SetDataRow(model.ReportData);

                            var activeSections = rptView.GetStartedSections();

                            // Sections are replaced only when this row starts at least one; a row
                            // that starts none keeps the previous row's sections. For example, if
                            // row 1 starts A and B and row 2 starts nothing, row 2 is still
                            // written with the A and B columns.
                            if (activeSections.Count() > 0) { sections.Clear(); }

                            // Sections are kept in RunOrder so that header columns and row values
                            // are inserted in the same order.
                            foreach (var sect in activeSections.OrderBy(o => o.RunOrder))
                            {
                                sections.Add(sect);
                            }


                            // viewer controls
                            var viewerControls = rptView.Controls.Join(rptViewerHeaders, f => f.Caption, h => h, (f, h) => f);


                            // column headers only
                            if (rowCount == 0)
                            {
                                // The header layout uses only the sections in effect on the first
                                // row. If the reader returns no rows, this block never runs and
                                // the file is empty with no header line.
                                if (sections.Count != 0)
                                {
                                    // Starts from the grid controls that matched a header caption,
                                    // with Join keeping the order of rptView.Controls, and then
                                    // inserts section columns in front of them.
                                    var newColumns = viewerControls.ToList();

                                    var newColumnHeadIdx = 0;
                                    // The insert index keeps rising across sections. With section
                                    // A holding header h1 and detail d1, and section B holding
                                    // header h2, the columns become h1, d1, h2 and then the grid
                                    // columns.
                                    foreach (var section in sections)
                                    {
                                        var sectionUnits = rptView.GetSectionDetails(section, model.ReportData);

                                        foreach (var head in sectionUnits.Units.Where(x => x.IsHeader))
                                        {
                                            // The control is found by the unit's Alias; each
                                            // section puts its header units before its detail
                                            // units.
                                            newColumns.Insert(newColumnHeadIdx, rptView.Controls.FirstOrDefault(x => x.Alias == head.Alias));
                                            newColumnHeadIdx++;
                                        }
                                        foreach (var detail in sectionUnits.Units.Where(x => !x.IsHeader))
                                        {
                                            newColumns.Insert(newColumnHeadIdx, rptView.Controls.FirstOrDefault(x => x.Alias == detail.Alias));
                                            newColumnHeadIdx++;
                                        }
                                    }

                                    viewerControls = newColumns;
                                }

                                foreach (var ctrl in viewerControls)
                                {
                                    // Only captions go into the header line, and each one passes
                                    // through SanitizePrintValue before it is written.
                                    reportDataAsCsv.Append(ListModelHelper.SanitizePrintValue(ctrl.Caption)).Append(delimeter);
                                }

                                // Ends the header line. rowCount is then 1, so the header is not
                                // written again for later rows.
                                reportDataAsCsv.AppendLine();
                                rowCount++;
                            }

                            // build the grid for output
                            var reportPage = rptView.GetGridValues(model.ReportData, true).ToList();

                            // Row values are inserted with the same section order and the same
                            // header-before-detail order as the header line, so each value lines
                            // up under its column caption.
                            if (sections.Count != 0)
                            {
                                var newrowHeadIdx = 0;
                                foreach (var section in sections)
                                {
                                    var sectionUnits = rptView.GetSectionDetails(section, model.ReportData);

                                    foreach (var head in sectionUnits.Units.Where(x => x.IsHeader))
                                    {
                                        reportPage.Insert(newrowHeadIdx, head.Value);
                                        newrowHeadIdx++;
                                    }
                                    foreach (var detail in sectionUnits.Units.Where(x => !x.IsHeader))
                                    {
                                        reportPage.Insert(newrowHeadIdx, detail.Value);
                                        newrowHeadIdx++;
                                    }
                                }
                            }

                            foreach (var d in reportPage)
                            {
                                // Every cell passes through SanitizePrintValue before it is
                                // appended.
                                reportDataAsCsv.Append(ListModelHelper.SanitizePrintValue(d)).Append(delimeter);
                            }

                            reportDataAsCsv.AppendLine();
                        }
                    } //close data reader  
                }
                finally
                {
                    model.FinishReport();
                }

                //Now we need to export this data
                var csvReport = reportDataAsCsv.ToString();
                // Encoding.UTF8.GetBytes returns the encoded text without a byte order mark.
                var fileAsBytes = Encoding.UTF8.GetBytes(csvReport);
                // The file name is the report name, an underscore and the UTC time as 14 digits
                // (year, month, day, hour, minute, second).
                var reportName = model.Report.Name.ToString() + "_" + DateTime.UtcNow.ToString("yyyyMMddHHmmss") + ".csv";
                var mimetype = "text/csv";

                return File(fileAsBytes, mimetype, reportName);
            }
            catch (Exception)
            {
                // Rethrows the exception with its stack trace kept; nothing is logged here.
                throw;
            }
        }

        /// <summary>
        /// Runs a saved report by id, or a report kept in Session when a key is given, and renders
        /// it; a failure in construction or RunReport goes to the notification page.
        /// </summary>
        public ActionResult ViewReport(int id = 0, string key = "")
        {
            // variable init
            Notification notification = null;
            ViewReportModel model = null;

            try
            {
                model = new ViewReportModel(id, key);
                model.RunReport();
            }
            catch (Exception e)
            {
                Loggers.ApplicationLogger.Error(e, e.Message);
                notification = SessionHelper.GetNotification(e, LayoutEnum.Public);
            }

            if (notification != null)
            {
                return RedirectToAction("Index", "notification",
                           new { key = SessionHelper.SaveNotificationInSession(notification) });
            }
            
            return View(model);
        }

        /// <summary>
        /// Builds a drill-down "details" report from a posted parent report and extra filters. It
        /// stores the serialized result in Session and returns the session key, Identifier[2], as
        /// JSON.
        /// </summary>
        public JsonResult ViewDetails(FormCollection formCollection)
        {
            Notification notification = null;
            CustomizeReportModel model = null;

            try
            {
                // newFilters is a JSON array of FilterField that is applied on top of the posted
                // parent report.
                var newFilters = JsonHelper.ToObjectAuto<List<FilterField>>(formCollection["newFilters"]);


                // Convert.ToInt32 turns a missing field (null) into 0, while non-numeric text
                // throws and is turned into a notification by the catch.
                var detailsReportId = Convert.ToInt32(formCollection["detailsreportid"]);
                // Group id 0, an empty key and two false flags, unlike CustomizeReport, which
                // passes true as the last argument.
                model = new CustomizeReportModel(0, detailsReportId, "", false, false);

                var report = JsonHelper.ToObjectAuto<NCReport>(formCollection["model"]);

                model.BuildDetailsReport(newFilters, report);

                var reportAsJson = JsonHelper.ToJSONAuto(model.Data);
                // The session entry is keyed by the report's own Identifier[2], so a later request
                // holding that key can load this report from Session.
                Session[model.Data.Identifier[2]] = reportAsJson;


            }
            catch (Exception e)
            {
                Loggers.ApplicationLogger.Error(e, e.Message);
                notification = SessionHelper.GetNotification(e, LayoutEnum.Public);
            }

            if (notification != null)
            {
                // On failure the client gets the Notification object in place of the key string,
                // so it has to tell the two response shapes apart.
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            
            return Json(model.Data.Identifier[2], JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Opens the designer for a report group, an existing report or a session-stored report.
        /// The refresh flag is passed straight to the model constructor.
        /// </summary>
        public ActionResult CustomizeReport(int groupId = 0, int reportId = 0, string key = "", bool refresh = false)
        {
            // variable init
            Notification notification = null;
            CustomizeReportModel model = null;

            try
            {
                model = new CustomizeReportModel(groupId, reportId, key, refresh, true);
            }
            catch (Exception e)
            {
                Loggers.ApplicationLogger.Error(e, e.Message);
                notification = SessionHelper.GetNotification(e, LayoutEnum.Public);
            }

            if (notification != null)
            {
                return RedirectToAction("Index", "notification",
                           new { key = SessionHelper.SaveNotificationInSession(notification) });
            }

            return View(model);
        }

        /// <summary>
        /// Deletes a saved report after a role check and, for users who are not admins, an
        /// ownership check. Success and failure both end in a redirect: back to the list on
        /// success, to the notification page on failure.
        /// </summary>
        public ActionResult deleteReport(int id)
        {
            // variable init
            Notification notification = null;
            AppPageModel model = null;

            try
            {
                model = new AppPageModel();

                // A non-empty message means the role may not delete custom reports; throwing it
                // makes the message reach the notification page.
                var checkRoleDelete = SessionHelper.GetCheckRoleDeleteMsg(model.AppSession.RoleId, RecordTypeEnum.CustomReport, null);
                if (checkRoleDelete.Length != 0)
                {
                    throw new Exception(checkRoleDelete);
                }

                var db = new SavedReportService(model.AppSession);

                // Admins skip the ownership check and may delete any user's report.
                if (model.AppSession.RoleId != SystemConsts.AdminRoleId)
                {
                    var report = db.Load(id);
                    // The owner is compared only when Load returns a report with a non-zero Id.
                    if (report.Id != 0)
                    {
                        if (report.UserId != model.AppSession.AOId)
                        {
                            throw new Exception(Resources.UIMsgs.CannotEditDeleteAnotherUsersReport);
                        }
                    }
                }

                // Runs only if no check above threw.
                db.Delete(id);
            }
            catch (Exception e)
            {
                Loggers.ApplicationLogger.Error(e, e.Message);
                notification = SessionHelper.GetNotification(e, LayoutEnum.Public);
            }

            if (notification != null)
            {
                return RedirectToAction("Index", "notification",
                           new { key = SessionHelper.SaveNotificationInSession(notification) });
            }

            return RedirectToAction("Index");
        }

        /// <summary>
        /// Adds a column to the report being designed. An empty propertyName instead switches to a
        /// table-toggle refresh that returns the whole serialized report in the result's Model.
        /// </summary>
        public JsonResult addColumn(FormCollection formCollection)
        {
            Notification notification = null;
            AddRemoveColumnsResults model = null;

            try
            {
                var reportModel = GetModel(formCollection);

                // A missing form field gives null, and reading Length on it throws, which ends in
                // the generic error message rather than a crash.
                if (formCollection["propertyName"].Length == 0)
                {
                    model = new AddRemoveColumnsResults();
                    reportModel.Refresh = true;
                    // Refresh is set before ToggleTables so that the model rebuilds its table
                    // data.
                    reportModel.ToggleTables(model);
                    // The client receives the full report JSON, which it must send back as "model"
                    // on its next call.
                    model.Model = JsonHelper.ToJSONAuto(reportModel.Data);
                }
                else
                {
                    model = reportModel.AddColum(formCollection["propertyName"], formCollection["datasource"]);
                }
            }
            catch (UIException e)
            {
                notification = new Notification { Message = e.Message, Layout = LayoutEnum.None };
            }
            catch (Exception e)
            {
                Loggers.ApplicationLogger.Error(e, e.Message);
                notification = new Notification { Message = ValidationErrors.UnknowError, Layout = LayoutEnum.None };
            }

            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }

            return Json(model, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Adds the table named in datasource to the report and returns the add/remove result.
        /// </summary>
        public JsonResult addTable(FormCollection formCollection)
        {
            Notification notification = null;
            AddRemoveColumnsResults model = null;

            try
            {
                var reportModel = GetModel(formCollection);

                model = reportModel.AddTable(formCollection["datasource"]);
            }
            catch (UIException e)
            {
                notification = new Notification { Message = e.Message, Layout = LayoutEnum.None };
            }
            catch (Exception e)
            {
                Loggers.ApplicationLogger.Error(e, e.Message);
                notification = new Notification { Message = ValidationErrors.UnknowError, Layout = LayoutEnum.None };
            }

            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }

            return Json(model, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Returns the join options for the given data source as select-list items. There is no
        /// UIException catch here, so any error comes back as the generic message and is logged.
        /// </summary>
        public JsonResult getJoins(FormCollection formCollection)
        {
            Notification notification = null;
            List<SelectListItem> model = null;

            try
            {
                var reportModel = GetModel(formCollection);

                model = reportModel.GetJoins(formCollection["datasource"]);
            }
            catch (Exception e)
            {
                Loggers.ApplicationLogger.Error(e, e.Message);
                notification = new Notification { Message = ValidationErrors.UnknowError, Layout = LayoutEnum.None };
            }

            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }

            return Json(model, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Returns the section options for the posted report; like getJoins, every error becomes
        /// the generic message.
        /// </summary>
        public JsonResult getSections(FormCollection formCollection)
        {
            Notification notification = null;
            List<SelectListItem> model = null;

            try
            {
                var reportModel = GetModel(formCollection);

                model = reportModel.GetSections();
            }
            catch (Exception e)
            {
                Loggers.ApplicationLogger.Error(e, e.Message);
                notification = new Notification { Message = ValidationErrors.UnknowError, Layout = LayoutEnum.None };
            }

            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            
            return Json(model, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Removes the column identified by datasource from the posted report.
        /// </summary>
        public JsonResult deleteColumn(FormCollection formCollection)
        {
            Notification notification = null;
            AddRemoveColumnsResults model = null;

            try
            {
                var reportModel = GetModel(formCollection);

                model = reportModel.DeleteColum(formCollection["datasource"]);
            }
            catch (UIException e)
            {
                notification = new Notification { Message = e.Message, Layout = LayoutEnum.None };
            }
            catch (Exception e)
            {
                Loggers.ApplicationLogger.Error(e, e.Message);
                notification = new Notification { Message = ValidationErrors.UnknowError, Layout = LayoutEnum.None };
            }

            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            
            return Json(model, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Removes the table named in datasource, together with whatever the model drops with it,
        /// and returns the add/remove result.
        /// </summary>
        public JsonResult deleteTable(FormCollection formCollection)
        {
            Notification notification = null;
            AddRemoveColumnsResults model = null;

            try
            {
                var reportModel = GetModel(formCollection);
                
                model = reportModel.DeleteTable(formCollection["datasource"]);
            }
            catch (UIException e)
            {
                notification = new Notification { Message = e.Message, Layout = LayoutEnum.None };
            }
            catch (Exception e)
            {
                Loggers.ApplicationLogger.Error(e, e.Message);
                notification = new Notification { Message = ValidationErrors.UnknowError, Layout = LayoutEnum.None };
            }

            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            
            return Json(model, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Stores the current designer report in Session so the preview page and CSV export can run
        /// it without saving it to the database. On success it returns only true.
        /// </summary>
        public JsonResult preview(FormCollection formCollection)
        {
            Notification notification = null;
            var model = true;
            CustomizeReportModel reportModel = null;
            try
            {
                reportModel = GetModel(formCollection);
                
                // FixReport runs before serialization so that the stored report is the corrected
                // one, matching what saveReport would store.
                reportModel.FixReport();

                var reportAsJson = JsonHelper.ToJSONAuto(reportModel.Data);
                // Session key and report id are the same value, Identifier[2], so ViewReport can
                // be called with it as key.
                Session[reportModel.Data.Identifier[2]] = reportAsJson;

                //Save this report in cache for faster export
                Session["nc_report_key_to_export"] = reportModel.Data.Identifier[2];


            }
            catch (UIException e)
            {
                notification = new Notification { Message = e.Message, Layout = LayoutEnum.None };
            }
            catch (Exception e)
            {
                Loggers.ApplicationLogger.Error(e, e.Message);
                notification = new Notification { Message = ValidationErrors.UnknowError, Layout = LayoutEnum.None };
            }

            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }

            return Json(model, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Swaps join oj for join nj in the posted report; like getJoins, it catches only
        /// Exception, so user-facing messages are replaced with the generic one.
        /// </summary>
        public JsonResult changeJoin(FormCollection formCollection)
        {
            Notification notification = null;
            AddRemoveColumnsResults model = null;

            try
            {
                var reportModel = GetModel(formCollection);

                model = reportModel.ChangeJoin(formCollection["oj"], formCollection["nj"]);
            }
            catch (Exception e)
            {
                Loggers.ApplicationLogger.Error(e, e.Message);
                notification = new Notification { Message = ValidationErrors.UnknowError, Layout = LayoutEnum.None };
            }

            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            
            return Json(model, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Saves the designer report: it creates a new SavedReport when reportId is 0, and
        /// otherwise overwrites the user's own report. Returns the saved id, or a Notification on
        /// failure.
        /// </summary>
        public JsonResult saveReport(FormCollection formCollection)
        {
            Notification notification = null;
            int savedReportId = 0;

            try
            {
                var reportModel = GetModel(formCollection);

                reportModel.FixReport();

                // The posted reportId only decides between creating and updating; the record that
                // gets updated is chosen by Identifier[1] below.
                var reportId = Convert.ToInt32(formCollection["reportId"]);

                var newReportName = formCollection["newReportName"];

                var db = new SavedReportService(reportModel.AppSession);
                SavedReport srpt = null;

                if (reportId == 0)
                {
                    // A new report belongs to the current user and to the group in Identifier[0],
                    // and is marked active and custom.
                    srpt = new SavedReport
                    {
                        UserId = reportModel.AppSession.AOId,
                        GroupingRef = new EntityRef { Id = Convert.ToInt32((reportModel.Data.Identifier[0])) },
                        IsActive = true,
                        IsCustom = true,
                        Name = newReportName,
                        RenderType = reportModel.Data.RenderType
                    };
                }
                else
                {
                    srpt = db.Load(Convert.ToInt32(reportModel.Data.Identifier[1]));

                    // Here any user, admins included, gets a UIException when the loaded report
                    // belongs to someone else, so the message is shown to them.
                    if (srpt.UserId != reportModel.AppSession.AOId)
                    {
                        throw new UIException(Resources.UIMsgs.CannotEditDeleteAnotherUsersReport);
                    }
                }

                // RptJson is set after FixReport, so the stored JSON holds the corrected
                // definition.
                srpt.RptJson = JsonHelper.ToJSONAuto(reportModel.Data);

                savedReportId = db.Save(srpt).Id;
            }
            catch (UIException e)
            {
                notification = new Notification { Message = e.Message, Layout = LayoutEnum.None };
            }
            catch (Exception e)
            {
                Loggers.ApplicationLogger.Error(e, e.Message);
                notification = new Notification { Message = ValidationErrors.UnknowError, Layout = LayoutEnum.None };
            }

            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }

            return Json(savedReportId, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Adds a filter on propertyName from datasource and returns the updated report definition
        /// for the client to send back next time.
        /// </summary>
        public JsonResult addFilter(FormCollection formCollection)
        {
            Notification notification = null;
            CustomizeReportModel reportModel = null;

            try
            {
                reportModel = GetModel(formCollection);

                reportModel.AddFilter(formCollection["propertyName"], formCollection["datasource"]);
            }
            catch (UIException e)
            {
                notification = new Notification { Message = e.Message, Layout = LayoutEnum.None };
            }
            catch (Exception e)
            {
                Loggers.ApplicationLogger.Error(e, e.Message);
                notification = new Notification { Message = ValidationErrors.UnknowError, Layout = LayoutEnum.None };
            }

            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }

            // reportModel is non-null here because a failed GetModel always sets a notification
            // and returns above.
            return Json(reportModel.Data, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Adds a sort on propertyName from datasource; the third argument is passed as false.
        /// </summary>
        public JsonResult addSort(FormCollection formCollection)
        {
            Notification notification = null;
            CustomizeReportModel reportModel = null;

            try
            {
                reportModel = GetModel(formCollection);

                reportModel.AddSort(formCollection["propertyName"], formCollection["datasource"], false);
            }
            catch (UIException e)
            {
                notification = new Notification { Message = e.Message, Layout = LayoutEnum.None };
            }
            catch (Exception e)
            {
                Loggers.ApplicationLogger.Error(e, e.Message);
                notification = new Notification { Message = ValidationErrors.UnknowError, Layout = LayoutEnum.None };
            }

            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            
            return Json(reportModel.Data, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Removes the sort identified by propertyName and returns the updated report definition.
        /// </summary>
        public JsonResult deleteSort(FormCollection formCollection)
        {
            Notification notification = null;
            CustomizeReportModel reportModel = null;

            try
            {
                reportModel = GetModel(formCollection);

                reportModel.DeleteSort(formCollection["propertyName"]);
            }
            catch (UIException e)
            {
                notification = new Notification { Message = e.Message, Layout = LayoutEnum.None };
            }
            catch (Exception e)
            {
                Loggers.ApplicationLogger.Error(e, e.Message);
                notification = new Notification { Message = ValidationErrors.UnknowError, Layout = LayoutEnum.None };
            }

            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }

            return Json(reportModel.Data, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Assigns the field propertyName from datasource to a section and returns the updated
        /// definition.
        /// </summary>
        public JsonResult assignSection(FormCollection formCollection)
        {
            Notification notification = null;
            CustomizeReportModel reportModel = null;

            try
            {
                reportModel = GetModel(formCollection);

                reportModel.AssignSection(formCollection["propertyName"], formCollection["datasource"]);
            }
            catch (UIException e)
            {
                notification = new Notification { Message = e.Message, Layout = LayoutEnum.None };
            }
            catch (Exception e)
            {
                Loggers.ApplicationLogger.Error(e, e.Message);
                notification = new Notification { Message = ValidationErrors.UnknowError, Layout = LayoutEnum.None };
            }

            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }

            return Json(reportModel.Data, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Moves the sort identified by key to position newindex; non-numeric newindex throws
        /// FormatException, which becomes the generic error.
        /// </summary>
        public JsonResult moveSort(FormCollection formCollection)
        {
            Notification notification = null;
            CustomizeReportModel reportModel = null;

            try
            {
                reportModel = GetModel(formCollection);

                reportModel.MoveSort(formCollection["key"], Convert.ToInt32(formCollection["newindex"]));
            }
            catch (UIException e)
            {
                notification = new Notification { Message = e.Message, Layout = LayoutEnum.None };
            }
            catch (Exception e)
            {
                Loggers.ApplicationLogger.Error(e, e.Message);
                notification = new Notification { Message = ValidationErrors.UnknowError, Layout = LayoutEnum.None };
            }

            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }

            return Json(reportModel.Data, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Moves the column identified by key to position newindex, with the same newindex
        /// conversion rules as moveSort.
        /// </summary>
        public JsonResult moveColumn(FormCollection formCollection)
        {
            Notification notification = null;
            CustomizeReportModel reportModel = null;

            try
            {
                reportModel = GetModel(formCollection);

                reportModel.MoveColum(formCollection["key"], Convert.ToInt32(formCollection["newindex"]));
            }
            catch (UIException e)
            {
                notification = new Notification { Message = e.Message, Layout = LayoutEnum.None };
            }
            catch (Exception e)
            {
                Loggers.ApplicationLogger.Error(e, e.Message);
                notification = new Notification { Message = ValidationErrors.UnknowError, Layout = LayoutEnum.None };
            }

            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }

            return Json(reportModel.Data, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Changes how the report is rendered. Casting the int to ReportRenderTypeEnum does not
        /// check that the value is defined, so any number reaches ChangeRenderType.
        /// </summary>
        public JsonResult changeType(FormCollection formCollection)
        {
            Notification notification = null;
            CustomizeReportModel reportModel = null;

            try
            {
                reportModel = GetModel(formCollection);

                reportModel.ChangeRenderType((ReportRenderTypeEnum)Convert.ToInt32(formCollection["type"]));
            }
            catch (UIException e)
            {
                notification = new Notification { Message = e.Message, Layout = LayoutEnum.None };
            }
            catch (Exception e)
            {
                Loggers.ApplicationLogger.Error(e, e.Message);
                notification = new Notification { Message = ValidationErrors.UnknowError, Layout = LayoutEnum.None };
            }

            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }

            return Json(reportModel.Data, JsonRequestBehavior.AllowGet);
        }
        
        /// <summary>
        /// Rebuilds the designer model from the JSON in the "model" field; this is the only way
        /// designer actions get report state, so each call must post the full current definition.
        /// </summary>
        private CustomizeReportModel GetModel(FormCollection formCollection)
        {
            var report = JsonHelper.ToObjectAuto<NCReport>(formCollection["model"]);
            
            return new CustomizeReportModel(report);
        }

        /// <summary>
        /// Builds an unsaved SavedReport named "Preview" from the current designer data and puts
        /// the object itself, not JSON, into Session under "PreviewModelToExport".
        /// </summary>
        private void SavePreviewInCacheForExport(CustomizeReportModel model)
        {
            var saveService = new SavedReportService
               (model.AppSession);

            SavedReport srpt = null;
            
            srpt = new SavedReport
            {
                UserId = model.AppSession.AOId,
                GroupingRef = new EntityRef { Id = Convert.ToInt32((model.Data.Identifier[0])) },
                IsActive = true,
                IsCustom = true,
                Name = "Preview",
                RenderType = model.Data.RenderType
            };

            srpt.RptJson = JsonHelper.ToJSONAuto(model.Data);

            Session["PreviewModelToExport"] = srpt;
        }
    }
}
