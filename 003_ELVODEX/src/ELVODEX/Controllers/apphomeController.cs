/*
 * Serves the app home area: the Index and Schedule pages, plus JSON endpoints called by ajax. The
 * endpoints cover reminders, the send-email dialog, custom message templates, calendar and
 * schedule event feeds, the resource (user) list and the getting-started preference. Most actions
 * run their work inside try, turn any exception into a Notification through
 * SessionHelper.GetNotification, and return either that notification or the real payload; the two
 * page actions instead save the notification in session and redirect to the notification
 * controller. The calendar and schedule feeds share AddFilters to build their activity query, and
 * these two and GetResourcesData have no catch, so their exceptions propagate. Partial views are
 * rendered to HTML strings through the base controller's RenderPartialViewToString so JSON replies
 * can carry markup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using FenneNix;

namespace ELVODEX.Controllers
{
    public class apphomeController : RenderToStringController
    {
        //
        // GET: /App/Home/
        public ActionResult Index(int alm = -1)
        {
            AppHomeModel pageModel = null;
            Notification note = null;

            try
            {
                pageModel = new AppHomeModel();

                //If "alm" argument is not provided get Activity List mode from cookie.
                ActivityListModeEnum alm_local;

                // A bad alm value or an unreadable cookie must not fail the page, so this inner
                // catch falls back to TodayPlusOverdue rather than reaching the outer catch.
                try
                {
                    if (alm != -1)
                        alm_local = EnumHelper<ActivityListModeEnum>.ParseInt(alm);
                    else
                        alm_local = pageModel.GetCookiedListMode();
                }
                catch
                {
                    alm_local = ActivityListModeEnum.TodayPlusOverdue;
                }

                // The mode is applied before the open-activity count is loaded; both read from the
                // same model and its AppSession.
                pageModel.ToggleListMode(alm_local);
                pageModel.TotalOpenActivities = new ActivityService(pageModel.AppSession).GetOpenActivityCount(pageModel.AppSession.AOId);
            }
            catch (Exception ex)
            {
                // Layout is set to None after building the notification so the notification page
                // renders without the public layout.
                note = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                note.Layout = LayoutEnum.None;
            }

            if (note != null)
            {
                // The notification is stored in session and only its id travels in the redirect
                // query string.
                return RedirectToAction("Index", "notification", new { noteid = SessionHelper.SaveNotificationInSession(note) });
            }

            return View(pageModel);
        }

        //Called via ajax request
        public JsonResult reminderList(Paging paging = null)
        {
            INCList model = null;
            Notification note = null;
            // Reminders are requested as RecordTypeEnum.Reminder even though the rows are
            // activities, which is why the result is later cast to NCListModel<Activity>.
            var listType = RecordTypeEnum.Reminder; // 002 serves the reminders as Reminder (activities, ActivityService)

            try
            {
                SessionInfo sess = SessionHelper.GetSessionInfo();

                // Temporary sessions get the same "empty" reply the client receives when there is
                // nothing to show, so no list is built for them.
                if (sess.IsTemporary)
                {
                    note = new Notification { Message = "empty" };
                    return base.Json(note, JsonRequestBehavior.AllowGet); 
                }

                // Form List results;
                if (sess.LoginId != 0 && !SystemVariables.IsDebug)
                {
                    model = ListModelHelper.GetListModel(listType);
                    
                    HttpCookie cookie = new HttpCookie("reminderClosed");
                    // The value read from the request cookie replaces the freshly constructed one;
                    // when the request has no "reminderClosed" cookie the flag passed on is false.
                    // A cookie value that is not "True" or "False" makes Convert.ToBoolean throw,
                    // which ends in the catch below.
                    cookie = Request.Cookies["reminderClosed"];

                    // Parameters must be loaded before paging is applied and before LoadListData,
                    // because the data load uses both.
                    if (SessionHelper.ShowReminder(cookie != null ? Convert.ToBoolean(cookie.Value) : false))
                    {
                        model.LayoutType = LayoutTypeEnum.FormList;
                        model.LoadListParameters(false);

                        // Client paging only replaces the model's paging when it carries a
                        // positive record count, so a first request without paging keeps the
                        // defaults from LoadListParameters.
                        if (paging != null && paging.TotalRecords > 0)
                            model.Pagings = paging;

                        model.LoadListData();

                        // The reminder session state is updated only after data was actually
                        // loaded for display.
                        SessionHelper.UpdateReminderSession();
                    }

                    // An empty list returns the "empty" message instead of rendering an empty
                    // child list; the cast throws if the model is not an activity list, which
                    // lands in the catch.
                    if (((NCListModel<Activity>)model).List.Count() == 0)
                    {
                        note = new Notification { Message = "empty" };
                        return Json(note, JsonRequestBehavior.AllowGet);
                    }
                }
                else
                {
                    note = new Notification { Message = "empty" };
                    return Json(note, JsonRequestBehavior.AllowGet);
                }
            }
            catch (Exception ex)
            {
                // Errors are returned as JSON, not redirected, because this action is called by
                // ajax.
                note = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                note.Layout = LayoutEnum.None;
            }

            if (note != null)
            {
                return Json(note, JsonRequestBehavior.AllowGet);
            }

            // The rendered child list HTML is attached to the model so one JSON reply carries both
            // the list data and its markup.
            model.HTML = RenderPartialViewToString("~/Views/Shared/_ChildList.cshtml",  model);
            return Json(model, JsonRequestBehavior.AllowGet);
        }

        //Called via ajax request
        public ActionResult reminderAction(bool dismisAll, bool snooze, int snoozeMinutes, List<int> ids)
        {
            Notification note = null;

            try
            {
                //Perform original Notify Action
                ActivityService ActService = new ActivityService(SessionHelper.GetSessionInfo());
                // TakeReminderAction gets all four client values unchanged; which of dismiss,
                // snooze or the id list applies is decided inside the service.
                ActService.TakeReminderAction(dismisAll, snooze, snoozeMinutes, ids);

                // The success message is wrapped in an Exception only to reuse GetNotification for
                // building the reply.
                note = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.RecordUpdated), LayoutEnum.Public);
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                note = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }

            return Json(note, JsonRequestBehavior.AllowGet);
        }

        //Called via ajax request
        public JsonResult gSendEmail(int id, string type, List<int> defaultAttachments = null)
        {
            Notification note = null;
            string html = "";

            try
            {
                var sendEmailModel = new SendEmailModel();
                sendEmailModel.AppSession = SessionHelper.GetSessionInfo();

                // The string type from the client is mapped to a RecordTypeEnum; that value is
                // stored as ParentType and also passed to GetData.
                var recordType = DataServiceHelper.GetRecordType(type);

                sendEmailModel.ParentId = id;
                sendEmailModel.ParentType = (int)recordType;
                // A missing attachment list becomes an empty list so the view can iterate it
                // without a null check.
                sendEmailModel.DefaultAttachments = defaultAttachments ?? new List<int>();

                //set up email addresses
                sendEmailModel.GetData(recordType, id);

                html = RenderPartialViewToString("~/Views/Shared/_SendEmail.cshtml", sendEmailModel);

            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                // The reply carries the generic error text rather than the exception's message;
                // the details go only to the log.
                note = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.GenericError), LayoutEnum.Public);
            }


            if (note != null)
            {
                return Json(note, JsonRequestBehavior.AllowGet);
            }

            // On success the reply is the rendered dialog HTML as a JSON string, not a model.
            return Json(html, JsonRequestBehavior.AllowGet);
           }

        //Called via ajax
        [HttpGet]
        public JsonResult getSendEmailUsers()
        {
            Notification note = null;
            IEnumerable<SelectListItem> data = null;
            try
            {
                // Users for the dialog come from SendEmailModel built on the current session, and
                // the list is returned in SelectListItem form.
                SendEmailModel sendEmailModel = new SendEmailModel(SessionHelper.GetSessionInfo());
                data = sendEmailModel.GetUsers();
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                note = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }

            if (note != null)
            {
                return Json(note, JsonRequestBehavior.AllowGet);
            }

            return Json(data, JsonRequestBehavior.AllowGet);
        }

        //Called via ajax
        public JsonResult getSendEmailAddresses(List<int> ids, string type)
        {
            Notification note = null;
            var data = new List<string>();

            try
            {
				// The service is resolved by record type and held as dynamic, so GetEmailsByIds is
				// bound at run time; a service without that method throws a binder exception that
				// the catch turns into the generic error.
				dynamic service = DataServiceHelper.GetService(DataServiceHelper.GetRecordType(type), SessionHelper.GetSessionInfo());

                data = service.GetEmailsByIds(ids);
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                note = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.GenericError), LayoutEnum.Public);
            }

            if (note != null)
            {
                return Json(note, JsonRequestBehavior.AllowGet);
            }

            return Json(data, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Takes a numeric record type rather than the string type name used by the other email
        /// endpoints, and returns a dictionary of addresses for one record.
        /// </summary>
        public JsonResult GetSendEmailRecordAddresses(int id, int recordType)
        {
            Notification note = null;
            Dictionary<string, string> data = null;

            try
            {
                SendEmailModel sendEmailModel = new SendEmailModel(SessionHelper.GetSessionInfo());

                data = sendEmailModel.GetRecordEmailAddresses(id, recordType);
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                note = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.GenericError), LayoutEnum.Public);
            }

            if (note != null)
            {
                return Json(note, JsonRequestBehavior.AllowGet);
            }

            return Json(data, JsonRequestBehavior.AllowGet);
        }


        [HttpPost]
        public JsonResult sendEmail(SendEmailModel model, List<HttpPostedFileBase> files)
        {
            Notification note = null;
            int email_id = 0;

            try
            {
                // The edit model is built for an Email activity; sending the email goes through
                // it, along with any uploaded files.
                var editModel = new ActivityEditModel(EnumHelper<RecordTypeEnum>.ParseInt((int)RecordTypeEnum.Activity), EnumHelper<ActivityTypeEnum>.ParseInt((int)ActivityTypeEnum.Email));
                email_id = editModel.SendEmail(model, files);

				// An id of 0 counts as a failed send even without an exception, producing the
				// generic error with NewId 0.
				if (email_id == 0)
				{
					note = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.GenericError), LayoutEnum.Public);
                    note.NewId = email_id;
				}
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                note = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }

            // A null note here means the send succeeded, so a RecordUpdated notification is built
            // and given the new email id for the client.
            if (note == null)
            {
                note = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.RecordUpdated), LayoutEnum.Public);
                note.NewId = email_id;
            }

            return Json(note, JsonRequestBehavior.AllowGet);
        }

        //Called via ajax
        public JsonResult getTooltipContent()
        {
            Notification note = null;
            List<SelectListItem> data = new List<SelectListItem>();

            try
            {
                List<CustomMessage> messages = SessionHelper.GetCustomMessages();
                // An empty first item is added before the messages so the dropdown starts with no
                // template selected.
                data.Add(new SelectListItem());
                // Each custom message becomes an item with its Name as text and its Id as value,
                // the id later passed to getCustomMessage.
                data.AddRange(messages.Select(i => new SelectListItem { Text = i.Name, Value = i.Id.ToString() }).ToList());
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                note = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }


            if (note != null)
            {
                return Json(note, JsonRequestBehavior.AllowGet);
            }

            return Json(data, JsonRequestBehavior.AllowGet);
        }

        public JsonResult getCustomMessage(int id)
        {
            Notification note = null;
            CustomMessage message = null;

            try
            {
                // Id 0 is the blank first item from getTooltipContent; throwing here sends it
                // through the normal error reply instead of a lookup.
                if (id == 0)
                {
                    throw new InvalidOperationException();
                }

                message = SessionHelper.GetCustomMessage(id);
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                note = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }

            if (note != null)
            {
                return Json(note, JsonRequestBehavior.AllowGet);
            }

            // Only the message's Template text is returned.
            return Json(message.Template, JsonRequestBehavior.AllowGet);
        }

        //called via ajax
        [HttpGet]
        public JsonResult GetCalendarData(string startDate, string endDate)
        {
            // A new page model is created only to obtain the session for the activity service.
            var pageModel = new AppPageModel();
            var actService = new ActivityService(pageModel.AppSession);
            // The color preference dictionary starts empty on every request and is passed to each
            // color lookup.
            var userColorPrefs = new Dictionary<RecordTypeEnum, string>();
            // AddFilters
            var filters = new List<FilterField>();

            // forCalendar true adds the filter that limits events to those assigned to the current
            // user.
            AddFilters(filters, true, startDate, endDate);

            //Load Data
            var queryResult = actService.List(filters)
                   .Select(e => new
                   {
                       id = e.Id,
                       title = e.Subject,
                       start = e.DueDate.ToString("s"), // "s": yyyy'-'MM'-'dd'T'HH':'mm':'ss  this is standard ISO format
                       end = e.EndDate.Value.ToString("s"),
                       allDay = e.IsAllDay,
                       desc = string.Format("<p>{0}</p>", HttpUtility.HtmlEncode(e.Description)),
                       url = Url.Action("Edit", "activity", new { id = e.Id, type = (int)e.BaseType }),
                       colorTypeBG = "#5173DA",
                       colorType = ActivityUtils.GetColorForEntityType(e, userColorPrefs),
                       colorTypeText = "#000000",
                       assignTo = e.AssignedToRef.Name,
                       relatedTo = e.RelatedToDocNo != null ? e.RelatedToTranTypeAndDocNo : e.RelatedToTypeAndEntityDisplay,
                       redirectURL = (e.RelatedToTypeDisplay == RecordTypeEnum.None) ? string.Empty : Url.Action("redirectThroughLink", "utils", new { type = ((int)e.RelatedToTypeDisplay).ToString(), id = e.RelatedToIdDisplay.ToString() }),
                   })
                   .ToArray();

            return Json(queryResult, JsonRequestBehavior.AllowGet);
        }

        //called via ajax
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult UpdateEvent(int id, string start, string end, bool isAllDay)
        {
            Notification note = null;

            try
            {
                var editModel = new ActivityEditModel(EnumHelper<RecordTypeEnum>.ParseInt((int)RecordTypeEnum.Activity), EnumHelper<ActivityTypeEnum>.ParseInt((int)ActivityTypeEnum.Event));
                editModel.UpdateEvent(id, start, end, isAllDay);

                note = new Notification { Type = NotificationTypeEnum.SaveResult };
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                note = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }

            return Json(note, JsonRequestBehavior.AllowGet);
        }

        //
        // GET: /App/Home/Schedule
        public ActionResult Schedule()
        {
            AppHomeModel pageModel = null;
            Notification note = null;

            try
            {
                pageModel = new AppHomeModel();

                //Fill filter combobox  Orders	Invoices	Quotes	Campaigns
                var filterItems = new List<SelectListItem>();
                // The "All" entry uses value "0" and is preselected; the other four entries use
                // the enum name as text and its integer as value.
                filterItems.Add(new SelectListItem { Text = Resources.MiscLabels.All, Value = "0", Selected = true });
                filterItems.Add(new SelectListItem { Text = RecordTypeEnum.DocOrd.ToString(), Value = ((int)RecordTypeEnum.DocOrd).ToString() });
                filterItems.Add(new SelectListItem { Text = RecordTypeEnum.DocPay.ToString(), Value = ((int)RecordTypeEnum.DocPay).ToString() });
                filterItems.Add(new SelectListItem { Text = RecordTypeEnum.DocQuote.ToString(), Value = ((int)RecordTypeEnum.DocQuote).ToString() });
                filterItems.Add(new SelectListItem { Text = RecordTypeEnum.Campaign.ToString(), Value = ((int)RecordTypeEnum.Campaign).ToString() });
                ViewBag.AppliesTo = filterItems;
            }
            catch (Exception ex)
            {
                note = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                note.Layout = LayoutEnum.None;
            }

            if (note != null)
            {
                return RedirectToAction("Index", "notification",
                    new { noteid = SessionHelper.SaveNotificationInSession(note) });
            }

            return View(pageModel);
        }

        //called via ajax
        [HttpGet]
        public JsonResult GetScheduleData(string startDate, string endDate)
        {
            var actService = new ActivityService(SessionHelper.GetSessionInfo());

            //AddFilters
            var filters = new List<FilterField>();
            var userColorPrefs = new Dictionary<RecordTypeEnum, string>();

            // forCalendar false leaves out the assigned-to filter, so the schedule shows events
            // for all users, each tagged with its assignee.
            AddFilters(filters, false, startDate, endDate);

            var queryResult = actService.List(filters)
                .Select(e => new
                {
                    id = e.Id,
                    title = e.Subject,
                    start = e.DueDate.ToString("s"), // "s": yyyy'-'MM'-'dd'T'HH':'mm':'ss  this is standard ISO format
                    end = e.EndDate.Value.ToString("s"),
                    allDay = e.IsAllDay,
                    desc = string.Format("<p>{0}</p>", HttpUtility.HtmlEncode(e.Description)),
                    url = Url.Action("Edit", "activity", new { id = e.Id, type = (int)e.BaseType }),
                    colorType = ActivityUtils.GetColorForEntityType(e, userColorPrefs),
                    userAssignedTo = e.AssignedToRef.Name,
                    userAssignedToId = e.AssignedToRef.Id,
                    relatedToType = (int)e.RelatedToDocType,
                    relatedToName = e.RelatedToEntityRef != null && e.RelatedToDocNo == null ? e.RelatedToEntityRef.Name : e.RelatedToDocNo.ToString(),
                    redirectURL = (e.RelatedToEntityRef == null) ? string.Empty : Url.Action("redirectThroughLink", "utils", new { type = ((int)e.RelatedToTypeDisplay).ToString(), id = e.RelatedToIdDisplay.ToString() }),
                })
                .ToArray();
            return Json(queryResult, JsonRequestBehavior.AllowGet);
        }

        //called via ajax
        [HttpGet]
        public JsonResult GetResourcesData()
        {
            //AddFilters
            var filters = new List<FilterField>();
            // Only active users are listed, the yes/no field being compared with "1".
            filters.Add(new FilterField { IsHidden = true, FilterValueArray = 1.ToString(), PropertyName = "IsActive", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncYesNo });
            // When the session has a user group, the list narrows to those ids plus the current
            // user's AOId; for group {4, 7} and AOId 2 the filter value is "4,7,2". With no group,
            // all active users are returned.
            if (SessionHelper.GetSessionInfo().UserGroup != null && SessionHelper.GetSessionInfo().UserGroup.Count() > 0)
            {
                filters.Add(new FilterField { IsHidden = true, PropertyName = "Id", Operator = FilterOpEnum.ncIn, FilterValueArray = string.Join(",", SessionHelper.GetSessionInfo().UserGroup) + "," + SessionHelper.GetSessionInfo().AOId.ToString(), FieldType = DataTypeEnum.ncInt });
            }

            var users = new UserService(SessionHelper.GetSessionInfo());

            var queryResult = users.List(filters)
                .Select(assigned => new
                {
                    id = assigned.Id,
                    title = assigned.Name
                });

            return Json(queryResult.ToArray(), JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Appends filters to the caller's list: events only, within the given dates, and for the
        /// calendar only the current user's events.
        /// </summary>
        private void AddFilters(List<FilterField> filters, bool forCalendar, string startDate, string endDate)
        {
            var sessionInfo = SessionHelper.GetSessionInfo();
            ////Apply Type Filter
            filters.Add(new FilterField { IsHidden = true, FilterValueArray = ((int)ActivityTypeEnum.Event).ToString(), PropertyName = "BaseType", Operator = FilterOpEnum.ncIn, FieldType = DataTypeEnum.ncInt });

            // Both dates are parsed with Convert.ToDateTime and then passed through
            // GetSaveDateTime, so the filters compare against the stored form of each date; an
            // unparsable string throws to the calling action.
            DateTime startDateConvert = sessionInfo.GetSaveDateTime(Convert.ToDateTime(startDate));
            DateTime endDateConvert = sessionInfo.GetSaveDateTime(Convert.ToDateTime(endDate));

            ////Apply current date filter
            filters.Add(new FilterField { IsHidden = true, PropertyName = "DueDate", FieldType = DataTypeEnum.ncDatetime, FilterValueArray = startDateConvert.ToString(), DateMacro = DateMacroEnum.Between, DontAddTimePadding = true });
            filters.Add(new FilterField { IsHidden = true, PropertyName = "EndDate", FieldType = DataTypeEnum.ncDatetime, FilterValueArray = string.Format(",{0}", endDateConvert.ToString()), DateMacro = DateMacroEnum.Between, DontAddTimePadding = true });

            if (forCalendar)
            {
                //Filter by belongs to
                filters.Add(new FilterField { IsHidden = true, PropertyName = "AssignedToRef.Id", FilterValueArray = sessionInfo.AOId.ToString() });
            }
        }

        public JsonResult UpdateCompanyPref()
        {
            Notification note = null;

            try
            {
                var service = new CompanyPrefService(SessionHelper.GetSessionInfo());
                var companyPref = service.Load("ViewedGettingStarted");

                // Both branches store "1"; only a preference with no value yet also has ShowDialog
                // turned off.
                if (companyPref.PreferenceValue == null)
                {
                    companyPref.PreferenceValue = "1";
                    companyPref.ShowDialog = false;
                }
                else
                {
                    companyPref.PreferenceValue = "1";
                }

                service.Save(companyPref);

                // On success the reply carries the VideoAvailable label as its message.
                note = new Notification { Message = Resources.MiscLabels.VideoAvailable };
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                note = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }

            return Json(note, JsonRequestBehavior.AllowGet);
        }
    }
}
