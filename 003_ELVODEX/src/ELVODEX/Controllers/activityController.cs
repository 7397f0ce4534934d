/*
 * Serves the activity screens: full pages, partial views and JSON endpoints that build an edit,
 * display or list model or a data service, load or save through it, and return the result. Most
 * actions share one shape: the work runs inside a try block, and any exception is logged, turned
 * into a Notification by SessionHelper, and returned instead of the normal result. Page actions
 * pass that notification on by saving it in session and redirecting to the notification
 * controller. Partial actions render the notification view in place, and JSON actions serialize
 * the notification itself. Every ActivityEditModel is built from a record type and an activity
 * type decoded from integers before LoadAll, LoadData or SaveData is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using FenneNix;
using static FenneNix.Loggers;
using System.Web.UI;
using System.Web.UI.WebControls;
using ELVODEX.Resources;

namespace ELVODEX.Controllers
{
    /// <summary>
    /// Derives from RenderToStringController, whose RenderPartialViewToString lets
    /// GetActivityAttachmentPopHTML send rendered HTML back inside a JSON string.
    /// </summary>
    public class activityController : RenderToStringController
    {
        /// <summary>
        /// There is no activity index view; the request goes to the lists controller's fl action,
        /// with listType set to the enum name of RecordTypeEnum.Activity.
        /// </summary>
        public ActionResult Index()
        {
            return RedirectToAction("fl", "lists", new { listType = RecordTypeEnum.Activity.ToString() });
        }

        /// <summary>
        /// Renders the rType records that belong to one parent record. parentType is an integer
        /// code that DataServiceHelper.GetRecordType turns into a record type, and nameId is the
        /// parent's id. ActivityAttachment reuses this action unchanged.
        /// </summary>
        public PartialViewResult ChildList(int parentType, int nameId, RecordTypeEnum rType)
        {
            INCList pass = null;
            Notification poppedNotification = null;
            try
            {
                pass = ListModelHelper.GetListModel(rType);
                // Parent id, parent type and layout are assigned before the two load calls, so
                // they are already in place when parameters and then data are loaded.
                pass.ParentId = nameId;
                pass.ParentType = DataServiceHelper.GetRecordType(parentType);
                pass.LayoutType = LayoutTypeEnum.ChildList;
                pass.LoadListParameters(false);
                pass.LoadListData();
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                poppedNotification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                // The notification is built with the Public layout and then reset to None, because
                // it goes back as a partial inside the calling page rather than as a page of its
                // own.
                poppedNotification.Layout = LayoutEnum.None;
            }
            if (poppedNotification != null)
            {
                // render the partial notification plugged in in this module
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel() { Notice = poppedNotification });
            }
            return PartialView("~/Views/Shared/_ChildList.cshtml", pass);
        }

        /// <summary>
        /// actType defaults to 2, the same value the link in GetNoActivitiesNotification passes
        /// together with id 0. The record and activity types are fixed here, unlike childEdit,
        /// where both come from the request.
        /// </summary>
        public ActionResult Edit(int id = 0, int actType = 2)
        {
            ActivityEditModel model = null;
            Notification poppedNotification = null;
            try
            {
                model = new ActivityEditModel(RecordTypeEnum.Activity, EnumHelper<ActivityTypeEnum>.ParseInt(actType));
                model.LoadAll(id);

                // The referrer header is optional, so UrlCallingPage is set only when the browser
                // sent one. The posted Edit later reads it back from the form and
                // returnToCallingPage decides whether to use it.
                if (System.Web.HttpContext.Current.Request.UrlReferrer != null)
                {
                    model.UrlCallingPage = System.Web.HttpContext.Current.Request.UrlReferrer.ToString();
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                poppedNotification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                poppedNotification.Layout = LayoutEnum.None;
            }
            if (poppedNotification != null)
            {
                // Whatever SaveNotificationInSession returns travels as the listType route value,
                // which notification/Index uses to find the stored notification.
                return RedirectToAction("Index", "notification", new { listType = SessionHelper.SaveNotificationInSession(poppedNotification) });
            }

            return View(model);
        }


        /// <summary>
        /// Partial edit form for an activity under a parent record: nameId becomes RelatedTo,
        /// tranType is the parent's record type code, and modelType and actType are decoded into
        /// enums. No view name is given, so MVC uses the one matching this action.
        /// </summary>
        public PartialViewResult childEdit(int nameId, int id, int tranType, int actType, int modelType)
        {
            ActivityEditModel model = null;
            Notification poppedNotification = null;
            try
            {
                model = new ActivityEditModel(EnumHelper<RecordTypeEnum>.ParseInt(modelType), EnumHelper<ActivityTypeEnum>.ParseInt(actType));
                model.RelatedTo = nameId;
                model.ParentType = DataServiceHelper.GetRecordType(tranType);
                model.LoadAll(id);                                
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                poppedNotification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                poppedNotification.Layout = LayoutEnum.None;
            }
            if (poppedNotification != null)
            {
                // render the partial notification plugged in in this module
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel() { Notice = poppedNotification });
            }
            return PartialView(model);
        }


        /// <summary>
        /// JSON counterpart of childEdit. The setup is the same, but IsForPageLoad is false and
        /// LoadData replaces LoadAll, and only model.Data is returned. When id is omitted it
        /// defaults to 0.
        /// </summary>
        public JsonResult g(int nameId, int modelType, int trantype, int actType, int id = 0)
        {
            ActivityEditModel model = null;
            Notification poppedNotification = null;

            try
            {
                model = new ActivityEditModel(EnumHelper<RecordTypeEnum>.ParseInt(modelType), EnumHelper<ActivityTypeEnum>.ParseInt(actType));

                model.RelatedTo = nameId;
                model.ParentType = DataServiceHelper.GetRecordType(trantype);
                model.IsForPageLoad = false;
                model.LoadData(id);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                poppedNotification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                poppedNotification.Layout = LayoutEnum.None;
            }

            // The same URL returns either a Notification or the data object, so the caller has to
            // tell the two apart by their shape.
            if (poppedNotification != null)
            {
                //when an error happens, e.g. not authorized or not found, then we pop a notification
                return Json(poppedNotification, JsonRequestBehavior.AllowGet);
            }

            return Json(model.Data, JsonRequestBehavior.AllowGet);
        }


        /// <summary>
        /// AJAX save. Convert.ToInt32 on a missing form field (a null string) gives 0, while a
        /// non-numeric value throws and ends in an error notification.
        /// </summary>
        [HttpPost]
        public JsonResult s(FormCollection formCollection)
        {
            ActivityEditModel model = null;
            Notification poppedNotification = null;
            int id = 0;

            try
            {
                int BaseType = Convert.ToInt32(formCollection["BaseType"]);
                int ModelType = Convert.ToInt32(formCollection["ModelType"]);
                int parentId = Convert.ToInt32(formCollection["ParentId"]);
                int parentType = Convert.ToInt32(formCollection["ParentType"]);
                model = new ActivityEditModel(EnumHelper<RecordTypeEnum>.ParseInt(ModelType), EnumHelper<ActivityTypeEnum>.ParseInt(BaseType));
                model.ParentId = parentId;
                // Unlike the posted Edit, this action takes the parent from ParentId and
                // ParentType and sets ParentId rather than RelatedTo.
                model.ParentType = EnumHelper<RecordTypeEnum>.ParseInt(parentType);
                // SaveData returns the saved record's id, which is sent back as NewId in the
                // success notification.
                id = model.SaveData(formCollection);

                // send email also but not in async mode. for now.
                if (model.CanSendEmailToAssignTo && model.Data.BaseType != ActivityTypeEnum.Event)
                {
                    // Builds the detail link from SiteUrl, the saved id and the integer base type;
                    // for id 42 and base type 2 the result is
                    // {SiteUrl}/activity/Details?id=42&actType=2. The email runs inside the try
                    // block, so an email failure is reported as an error notification even though
                    // SaveData has already finished.
                    string detailUrl = string.Format("{0}/activity/Details?id={1}&actType={2}", SystemVariables.SiteUrl, model.Data.Id.ToString(),
                                                        ((int)model.Data.BaseType).ToString());
                    model.SendEmailToAssignedTo(detailUrl);
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                poppedNotification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }

            // A successful save also answers with a notification, built from an exception whose
            // message is UIMsgs.RecordUpdated. Success and failure therefore share one JSON shape.
            if (poppedNotification == null)
            {
                //when NO error pop this temporary notification.
                poppedNotification = SessionHelper.GetNotification(new Exception(UIMsgs.RecordUpdated), LayoutEnum.Public);
                poppedNotification.NewId = id;
                // Title carries the lower-cased model type name, for example "activity" for
                // RecordTypeEnum.Activity.
                poppedNotification.Title = model.Type.ToString().ToLowerInvariant();
            }

            return Json(poppedNotification, JsonRequestBehavior.AllowGet);

        }


        /// <summary>
        /// Full-page save, protected by an anti-forgery token, that answers with JSON. The reply is
        /// a notification on error, and otherwise a URL for the client to navigate to: the calling
        /// page or the Details page.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(FormCollection formCollection)
        {
            Notification poppedNotification = null;
            ActivityEditModel model = null;
            try
            {
                var baseType = Convert.ToInt32(formCollection["BaseType"]);
                var ModelType = EnumHelper<RecordTypeEnum>.ParseInt(Convert.ToInt32(formCollection["ModelType"]));

                model = new ActivityEditModel(ModelType, EnumHelper<ActivityTypeEnum>.ParseInt(baseType));

                // The parent comes from the TypeHolder and IdHolder fields, and an empty or
                // missing field counts as 0.
                var parentType = String.IsNullOrEmpty(formCollection["TypeHolder"]) ? 0 : Convert.ToInt32(formCollection["TypeHolder"]); ;
                model.ParentType = EnumHelper<RecordTypeEnum>.ParseInt(parentType);
                model.RelatedTo = String.IsNullOrEmpty(formCollection["IdHolder"]) ? 0 : Convert.ToInt32(formCollection["IdHolder"]);
                // The id that SaveData returns is not kept; the redirect URL is built from
                // model.Data.Id afterwards.
                model.SaveData(formCollection);
                // Read back from the form, the counterpart of the referrer that the GET Edit
                // stored on its model.
                model.UrlCallingPage = formCollection["UrlCallingPage"];

                // send email also but not in async mode. for now.
                if (model.CanSendEmailToAssignTo && model.Data.BaseType != ActivityTypeEnum.Event)
                {
                    string detailUrl = string.Format("{0}/activity/Details?id={1}&actType={2}", SystemVariables.SiteUrl, model.Data.Id.ToString(),
                                                        ((int)model.Data.BaseType).ToString());
                    model.SendEmailToAssignedTo(detailUrl);
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                poppedNotification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }

            if (poppedNotification != null)
            {
                // The error notification is both kept in session and returned directly as JSON.
                SessionHelper.SaveNotificationInSession(poppedNotification);
                return Json(poppedNotification, JsonRequestBehavior.AllowGet);
            }
            // Only a calling page whose URL contains "apphome" is returned to; any other page
            // falls through to the Details link.
            if (returnToCallingPage(model.UrlCallingPage))
            {
                return Json(Url.Content(model.UrlCallingPage), JsonRequestBehavior.AllowGet); 
            }
            // For example, id 42 with base type 2 gives the Details action URL with id=42 and
            // actType=2.
            return Json(Url.Action("Details", new { id = model.Data.Id, actType = (int)model.Data.BaseType }), JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Builds the CRM page with the side menu hidden. The open-activity count is checked first
        /// for the session's AOId, and if it is zero the user goes to the no-activities
        /// notification. Otherwise the first listed activity is focused, and its related record
        /// becomes the list's parent.
        /// </summary>
        public ActionResult CRMCenter()
        {
            Notification poppedNotification = null;
            AppPageModel model = null;
            try
            {
                model = new AppPageModel();
                model.HideSideMenu = true;
                // actService is dynamic, so GetOpenActivityCount is bound at run time and its
                // result is compared with 0 at run time.
                dynamic actService = DataServiceHelper.GetService(RecordTypeEnum.Activity, SessionHelper.GetSessionInfo());
                var listModel = new NCListModel<Activity>(RecordTypeEnum.Activity);
                listModel.LayoutType = LayoutTypeEnum.FullList;
                listModel.LoadListParameters(false);
                var result = actService.GetOpenActivityCount(listModel.AppSession.AOId);
                if (result == 0)
                {
                    poppedNotification = GetNoActivitiesNotification();
                    return RedirectToAction("Index", "notification", new { listType = SessionHelper.SaveNotificationInSession(poppedNotification) });
                }
                //to get default details, we need a ListModel to pass to the list service
                listModel.LoadListData();
                // The count can be non-zero while the loaded list is null or empty; both cases
                // lead to the same no-activities notification.
                var firstOpenActivity = (listModel.List != null) ? listModel.List.FirstOrDefault() : null;
                if (firstOpenActivity == null)
                {
                    poppedNotification = GetNoActivitiesNotification();
                    return RedirectToAction("Index", "notification", new { listType = SessionHelper.SaveNotificationInSession(poppedNotification) });
                }
                ViewBag.FocusedActivityId = firstOpenActivity.Id;
                listModel.ParentId = firstOpenActivity.RelatedToEntityRef != null ? firstOpenActivity.RelatedToEntityRef.Id : 0;   // 0: related to no record
                // The parent type is taken from the focused activity together with its parent id,
                // so the view gets a list scoped to that activity's related record.
                listModel.ParentType = firstOpenActivity.RelatedToEntityType;
                ViewBag.ActivityListModel = listModel;
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                poppedNotification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                poppedNotification.Layout = LayoutEnum.None;
            }
            if (poppedNotification != null)
            {
                return RedirectToAction("Index", "notification", new { listType = SessionHelper.SaveNotificationInSession(poppedNotification) });
            }
            return View(model);
        }

        /// <summary>
        /// Returns whatever ActivityService.LoadRelatedRecordDetails gives for the id, serialized
        /// as it is.
        /// </summary>
        public JsonResult GetRelatedRecordDetails(int id)
        {
            Notification poppedNotification = null;
            dynamic json = null;
            try
            {
                var _aos = new ActivityService(SessionHelper.GetSessionInfo());
                json = _aos.LoadRelatedRecordDetails(id);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                poppedNotification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                poppedNotification.Layout = LayoutEnum.None;
            }

            if (poppedNotification != null)  return Json(poppedNotification, JsonRequestBehavior.AllowGet);
            
            return Json(json, JsonRequestBehavior.AllowGet);
        }

        [HttpGet]
        public ActionResult Details(int id, int actType = 0)
        {
            Notification poppedNotification = null;
            // Id 0 is rejected before any model is built or loaded.
            if (id == 0)
            {
                poppedNotification = new Notification() { Message = UIMsgs.InvalidId };
                return RedirectToAction("Index", "notification", poppedNotification);
            }

            ActivityDisplayModel model = null;
            try
            {

                //construct a model
                model = new ActivityDisplayModel(RecordTypeEnum.Activity, EnumHelper<ActivityTypeEnum>.ParseInt(actType));

                model.LoadAll(id);

                // The enum name and the subject are joined with " - "; base type Call and subject
                // "Follow up" give "Call - Follow up".
                model.PageTitle = model.Data.BaseType + " - " + model.Data.Subject;
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                poppedNotification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }

            if (poppedNotification != null)
            {
                //when an error happens, e.g. not authorized or not found, then we pop a notification
                return RedirectToAction("Index", "notification", new { listType = SessionHelper.SaveNotificationInSession(poppedNotification) });
            }
            return View(model);
        }

        /// <summary>
        /// Builds a fixed doughnut chart of activity counts grouped by activity type over all
        /// dates, scoped to the parent id, and fills it from ChartService.GetData.
        /// </summary>
        [HttpPost]
        public ActionResult GetCRMChart(int id)
        {
            DisplayWidgetChart chartWidget = null;
            Notification poppedNotification = null;
            try
            {
                chartWidget = new DisplayWidgetChart();
                chartWidget.ChartType = ChartTypeEnum.Doughnut;
                chartWidget.DateFilter = DateMacroEnum.all;
                chartWidget.GroupBy = ChartGroupByEnum.ActivityType;
                chartWidget.Source = ChartSourceEnum.Activity;
                chartWidget.Unit = ChartUnitEnum.Count;
                chartWidget.ParentId = id;
                var _svc = new ChartService(SessionHelper.GetSessionInfo());
                chartWidget.Chart = _svc.GetData(chartWidget);
                // The parent id is copied onto the chart object returned by GetData as well as
                // onto the widget.
                chartWidget.Chart.ParentId = id;
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                poppedNotification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                poppedNotification.Layout = LayoutEnum.None;
            }
            if (poppedNotification != null)
            {
                //when an error happens, e.g. not authorized or not found, then we pop a notification
                return Json(poppedNotification, JsonRequestBehavior.AllowGet);
            }
            // The chart is serialized by JsonHelper first, so the response is a JSON string that
            // itself holds JSON and must be parsed again on the client.
            var chartData = JsonHelper.ToJSON(chartWidget.Chart);
            return Json(chartData, JsonRequestBehavior.AllowGet);
        }

        //Get Activity Contact list
        public JsonResult GetActivityContactList(int relatedToRecordId, int relatedToRecordTypeId)
        {
            Notification poppedNotification = null;
            List<SelectListItem> items = null;
            try
            {
                RecordTypeEnum relatedToEntityType = DataServiceHelper.GetRecordType(relatedToRecordTypeId);

                ContactService _cos = new ContactService(SessionHelper.GetSessionInfo());

                var list = _cos.GetContacts(relatedToEntityType, relatedToRecordId, true);
                // The list starts with an item whose value and text are both empty, so a dropdown
                // can show no selection; each contact follows with its Id as value and Name as
                // text.
                items = new List<SelectListItem>() { new SelectListItem() { Value = "", Text = "" } };
                items.AddRange(list.Select(a => new SelectListItem { Value = a.Id.ToString(), Text = a.Name }));
            }

            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                poppedNotification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }

            if (poppedNotification != null)
            {
                return Json(poppedNotification, JsonRequestBehavior.AllowGet);
            }

            return Json(items, JsonRequestBehavior.AllowGet);
        }

        //Get status to check if activity has completed.
        public JsonResult CheckActivityStatus(int id)
        {
            Notification poppedNotification = null;
            string status = "";
            try
            {
                ActivityService _aos = new ActivityService(SessionHelper.GetSessionInfo());

                // status starts as an empty string and is replaced by the text form of
                // checkIfClosed's result for the id.
                status = _aos.checkIfClosed(id).ToString();
            }

            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                poppedNotification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                poppedNotification.Layout = LayoutEnum.None;
            }

            if (poppedNotification != null)
            {
                return Json(poppedNotification, JsonRequestBehavior.AllowGet);
            }

            return Json(status, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Works out when a reminder fires: the due date minus the user's ActivityReminderMinsToAdd
        /// preference, which defaults to 15. With due 10:00 and a preference of 30 the result is
        /// 09:30.
        /// </summary>
        public ActionResult GetReminderDateTime(DateTime dueDate)
        {
            Notification poppedNotification = null;
            DateTime reminderTime = dueDate.AddMinutes(-15);
            try
            {
                AppPageModel model = new AppPageModel();

                dynamic value = SessionHelper.GetPrefValue("ActivityReminderMinsToAdd", typeof(int), 15,null);
                // value is dynamic, so -value and AddMinutes are resolved at run time on the
                // stored preference.
                reminderTime = dueDate.AddMinutes(-value);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                poppedNotification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                poppedNotification.Layout = LayoutEnum.None;
            }
            if (poppedNotification != null)
            {
                return Json(poppedNotification, JsonRequestBehavior.AllowGet);
            }
            // Returned through DateTime.ToString, in the server culture's default format.
            return Json(reminderTime.ToString(), JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Notification shown when there is no open activity. Links maps the "{here}" placeholder
        /// to the URL of a blank Edit form (id 0, actType 2).
        /// </summary>
        private Notification GetNoActivitiesNotification()
        {
            return new Notification()
            {
                Message = UIMsgs.NoOpenActivities, Title = string.Empty, Layout = LayoutEnum.App
                    ,
                Links = new Dictionary<string, string>() { {"{here}", Url.Action("Edit", "activity", new {id = 0, actType = 2}) }}
            };
        }

        /// <summary>
        /// Edit dialog for a related customer or lead: isLead picks RecordTypeEnum.Lead, otherwise
        /// Customer, and LoadAll runs with id 0. Errors here build the notification with the None
        /// layout directly.
        /// </summary>
        public PartialViewResult CustomerLeadEditDialog(bool isLead = false)
        {
            Notification poppedNotification = null;
            CustomerBaseEditorModel model = null;
            try
            {
                model = new CustomerBaseEditorModel(isLead ? RecordTypeEnum.Lead : RecordTypeEnum.Customer);
                model.LoadAll(0);

            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                poppedNotification = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }
            if (poppedNotification != null)
            {
                // render the partial notification plugged in in this module
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel() { Notice = poppedNotification });
            }

            return PartialView("~/Views/activity/_CRMRelatedRecordEdit.cshtml", model);
        }


        public JsonResult GetActiviyType(int activityId)
        {
            Notification poppedNotification = null;
            ActivityType actType = null;
            try
            {
                // Looks up an ActivityType through ActivityTypeService by the given id and returns
                // it as JSON.
                actType = new ActivityTypeService(SessionHelper.GetSessionInfo()).GetActivityType(activityId);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                poppedNotification = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }

            if (poppedNotification != null)
            {
                return Json(poppedNotification, JsonRequestBehavior.AllowGet);
            }
            return Json(actType, JsonRequestBehavior.AllowGet);
        }

        public JsonResult GetActiviyTypeList(int activitytype, int modeltype)
        {
            Notification poppedNotification = null;
            List<int> actTypeList = new List<int>();
            try
            {
                // The edit model is built only to reach GetActivityTypeIds, which receives the
                // same activitytype value used in the constructor.
                var model = new ActivityEditModel(EnumHelper<RecordTypeEnum>.ParseInt(modeltype), EnumHelper<ActivityTypeEnum>.ParseInt(activitytype));
                actTypeList = model.GetActivityTypeIds(activitytype);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                poppedNotification = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }

            if (poppedNotification != null)
            {
                return Json(poppedNotification, JsonRequestBehavior.AllowGet);
            }
            return Json(actTypeList, JsonRequestBehavior.AllowGet);
        }


        /// <summary>
        /// Returns the assignees of an event and of its invitee copies. The hidden filter restricts
        /// the list to BaseType equal to the Event code, and the match on InviteeMasterId or Id is
        /// then applied in memory. Each match is projected to its assignee's Id and Name.
        /// </summary>
        [HttpGet]
        public JsonResult GetResourceData(int activityId)
        {
            ActivityService actService = new ActivityService(SessionHelper.GetSessionInfo());
            List<FilterField> filter = new List<FilterField>();
            filter.Add(new FilterField { IsHidden = true, FilterValueArray = ((int)ActivityTypeEnum.Event).ToString(), PropertyName = "BaseType", Operator = FilterOpEnum.ncEqualTo, FieldType = DataTypeEnum.ncString });
            var resourceList = actService.List(filter).Where(x => (x.InviteeMasterId == activityId) || (x.Id == activityId)).Select(r => new { r.AssignedToRef.Id, r.AssignedToRef.Name }).ToArray();
            return Json(resourceList, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Ordinal, case-sensitive substring test: a URL containing "apphome" gives true, and null,
        /// empty or any other URL gives false.
        /// </summary>
        private bool returnToCallingPage(string url)
        {
            if(!string.IsNullOrEmpty(url) && url.Contains("apphome"))
            {
                return true;
            }
            return false;
        }

        public ActionResult GetRecurrenceDetails(string recurrenceJson, int frequencyType)
        {
            // An empty or missing recurrenceJson yields a default ScheduleRecurrence; otherwise
            // the JSON is deserialized through JsonHelper.
            ScheduleRecurrence scheduleRecurrenceData = string.IsNullOrEmpty(recurrenceJson) ? new ScheduleRecurrence() : JsonHelper.ToObjectAuto<ScheduleRecurrence>(recurrenceJson);
            if (scheduleRecurrenceData != null)
            {
                // frequencyType picks the daily, weekly, monthly or yearly partial; any other
                // value, or a null deserialization result, falls through to the final return.
                switch (frequencyType)
                {
                    case (int)ScheduleFrequencyTypeEnum.Daily:
                        return PartialView("~/Views/Shared/_recurrenceDaily.cshtml", scheduleRecurrenceData);
                    case (int)ScheduleFrequencyTypeEnum.Weekly:
                        return PartialView("~/Views/Shared/_recurrenceWeekly.cshtml", scheduleRecurrenceData);
                    case (int)ScheduleFrequencyTypeEnum.Monthly:
                        return PartialView("~/Views/Shared/_recurrenceMonthly.cshtml", scheduleRecurrenceData);
                    case (int)ScheduleFrequencyTypeEnum.Yearly:
                        return PartialView("~/Views/Shared/_recurrenceYearly.cshtml", scheduleRecurrenceData);
                    default:
                        break;
                }
            }
            // An empty view name makes MVC fall back to the view named after the action.
            return PartialView("", scheduleRecurrenceData);
        }

        public JsonResult GetMaxDate(string startDate, int frequencyType)
        {
            DateTime date;
            // The result of TryParse is not checked; an unparsable startDate leaves date at
            // DateTime.MinValue, and that value goes on to the max-date calculation.
            DateTime.TryParse(startDate, out date);
            var maxEndDate = UIHelper.GetMaxRecurrenceEndDate(EnumHelper<ScheduleFrequencyTypeEnum>.ParseInt(frequencyType), date);
            // The computed end date is formatted by GlobalizeHelper before it is sent back.
            return Json(GlobalizeHelper.GetInternationFormat(maxEndDate), JsonRequestBehavior.AllowGet);
        }

        public PartialViewResult ActivityAttachment(int parentType, int nameId, RecordTypeEnum rType)
        {
            return ChildList(parentType, nameId, rType);
        }

        /// <summary>
        /// Takes two lookups: the activity attachment by ncid gives an AttachmentRef id, and
        /// loading that attachment gives the FileGuid.
        /// </summary>
        public JsonResult GetGuid(int ncid)
        {
            Notification poppedNotification = null;
            var fileGuid = string.Empty;
            try
            {
                ActivityAttachmentService actAttachmentService = new ActivityAttachmentService(SessionHelper.GetSessionInfo());
                var activityAttachment = actAttachmentService.Load(ncid);
                AttachmentService attachmentService = new AttachmentService(SessionHelper.GetSessionInfo());
                var att = attachmentService.Load(activityAttachment.AttachmentRef.Id);
                fileGuid = att.FileGuid;
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                poppedNotification = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }

            if (poppedNotification != null)
            {
                return Json(poppedNotification, JsonRequestBehavior.AllowGet);
            }
            return Json(fileGuid, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Loads a parent's attachments with the Small layout, then moves the rows into a second
        /// list model whose parameters are loaded without parent or layout. That second model is
        /// rendered through _listColumns into an HTML string returned as JSON.
        /// </summary>
        public JsonResult GetActivityAttachmentPopHTML(int parentType, int nameId, int rType)
        {
            NCListModel<ActivityAttachment> pass = new NCListModel<ActivityAttachment>(RecordTypeEnum.ActivityAttachment);
            Notification poppedNotification = null;
            string result = string.Empty;
            try
            {
                pass.ParentId = nameId;
                pass.ParentType = DataServiceHelper.GetRecordType(parentType);
                pass.LayoutType = LayoutTypeEnum.Small;
                pass.LoadListParameters(false);
                pass.LoadListData();
                NCListModel<ActivityAttachment> airModel = new NCListModel<ActivityAttachment>(RecordTypeEnum.ActivityAttachment);
                airModel.LoadListParameters(false);
                // Only the rows are carried over; the column setup comes from airModel's own
                // LoadListParameters call.
                airModel.List = pass.List;
                result = RenderPartialViewToString("~/Views/Shared/_listColumns.cshtml", airModel);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                poppedNotification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                poppedNotification.Layout = LayoutEnum.None;
            }

            if (poppedNotification != null)
            {
                return Json(poppedNotification, JsonRequestBehavior.AllowGet);
            }
            return Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Deletes a recurring series: every activity whose RecurrenceMasterId equals masterId,
        /// then the master itself.
        /// </summary>
        public JsonResult deleteSeries(int masterId)
        {
            Notification poppedNotification = null;
            try
            {
                List<FilterField> fieldsToFilter = new List<FilterField>();
                fieldsToFilter.Add(new FilterField { PropertyName = "RecurrenceMasterId", FilterValueArray = masterId.ToString() });
                List<FilterField> filter = fieldsToFilter;
                var activityService = new ActivityService(SessionHelper.GetSessionInfo());
                List<Activity> seriesRecords = activityService.List(filter);
                // Each occurrence is deleted one at a time, before the master. A failure stops the
                // loop with earlier deletes already done and the master left in place, and the
                // error goes back as a notification.
                foreach (var item in seriesRecords)
                {
                    activityService.Delete(item.Id);
                }
                activityService.Delete(masterId);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                poppedNotification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                poppedNotification.Layout = LayoutEnum.None;
            }

            if (poppedNotification != null)
            {
                return Json(poppedNotification, JsonRequestBehavior.AllowGet);
            }
            // On success the reply is the plain JSON string "success" instead of a notification.
            return Json("success", JsonRequestBehavior.AllowGet);
        }
    }
}
