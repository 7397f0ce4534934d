/*
 * Serves the custom-field admin screen and the JSON calls behind it: listing the definitions for a
 * table, loading or starting one, saving, deleting and counting usage. Each action builds a page
 * model to get the session and checks that the caller is the admin before touching data. Any
 * exception, including a failed access check, is logged and turned into a Notification. Index
 * either renders its view or redirects to the notification page. The JSON actions return either
 * the requested data or the notice, so the client has to handle both shapes from the same call.
 */
using FenneNix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using static FenneNix.Loggers;
using FenneNix.Resources;

namespace ELVODEX.Controllers
{
    public class customfieldController : Controller
    {
        /// <summary>
        /// Access here is decided by comparing the session RoleId with the admin role id, while the
        /// JSON actions below compare AOId with the admin user id.
        /// </summary>
        public ActionResult Index()
        {
            Notification notice = null;
            CustomFieldModel model = null;

            try
            {
                model = new CustomFieldModel();
                if (model.AppSession.RoleId != SystemConsts.AdminRoleId)
                    throw new Exception(string.Format(ValidationErrors.UserAccess_View, EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.CustomField)));

            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.Public);
            }

            // A non-null notice means the model could not be built or the role check threw. The
            // notice is stored in session and only its token travels in the redirect.
            if (notice != null)
            {
                return RedirectToAction("Index", "notification", new { noticeToken = SessionHelper.SaveNotificationInSession(notice) });
            }
            return View(model);
        }

        /// <summary>
        /// Returns the definitions whose TableName equals tbl and whose Caption is not null,
        /// ordered by Id ascending. Definitions without a caption are excluded by the second
        /// filter.
        /// </summary>
        public JsonResult getCFList(string tbl)
        {
            Notification notice = null;
            List<CustomFieldDefinition> list = null;
            try
            {
                AppPageModel m = new AppPageModel(true, false);

                if (m.AppSession.AOId != SystemConsts.AdminUserId)
                    throw new Exception(string.Format(ValidationErrors.UserAccess_View, EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.CustomField)));

                List<FilterField> filter = new List<FilterField>();
                filter.Add(new FilterField { IsHidden = true, PropertyName = "TableName", FilterValueArray = tbl });
                filter.Add(new FilterField { IsHidden = true, PropertyName = "Caption", Operator = FilterOpEnum.ncNotIsNull });

                CustomFieldDataService custFieldService = new CustomFieldDataService(m.AppSession);
                list = custFieldService.List(filter, null).OrderBy(o => o.Id).ToList();
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.Public);
                // Layout is cleared because this notice is serialized as JSON rather than rendered
                // inside a page layout.
                notice.Layout = LayoutEnum.None;
            }

            if (notice != null)
            {
                return Json(notice, JsonRequestBehavior.AllowGet);
            }
            return Json(list, JsonRequestBehavior.AllowGet);
        }


        /// <summary>
        /// Always answers with a notice. On success the RecordDeleted message is wrapped in an
        /// Exception only so GetNotification can build it, and the notice's Type is set to
        /// SaveResult, which separates it from the error notices built in the catch.
        /// </summary>
        [HttpPost]
        public JsonResult delete(int id)
        {
            Notification notice = null;
            try
            {
                CustomFieldModel m = new CustomFieldModel();

                if (m.AppSession.AOId != SystemConsts.AdminUserId)
                    throw new Exception(string.Format(ValidationErrors.UserAccess_Delete, EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.CustomField)));

                m.Delete(id);

                notice = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.RecordDeleted), LayoutEnum.Public);
                notice.Type = NotificationTypeEnum.SaveResult;
                notice.Layout = LayoutEnum.None;
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.Public);
                notice.Layout = LayoutEnum.None;
            }
            return Json(notice, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// An id of 0 makes the service create a definition for the given type through
        /// svr.Add(type). Any other id loads the stored definition, and the type argument is
        /// ignored.
        /// </summary>
        public JsonResult load(string type, int id)
        {
            Notification notice = null;
            CustomFieldDefinition model = null;

            try
            {
                AppPageModel m = new AppPageModel(true, false);
                if (m.AppSession.AOId != SystemConsts.AdminUserId)
                    throw new Exception(string.Format(ValidationErrors.UserAccess_Edit, EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.CustomField)));

                CustomFieldDataService svr = new CustomFieldDataService(m.AppSession);
                if (id != 0)
                {
                    model = svr.Load(id);
                }
                else
                {
                    model = svr.Add(type);
                }
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.Public);
                notice.Layout = LayoutEnum.None;
            }
            if (notice != null)
            {
                return Json(notice, JsonRequestBehavior.AllowGet);
            }
            return Json(model, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Saves the posted form through the model and replies with the model's Data after saving.
        /// The error notice here keeps the Public layout, unlike the other JSON actions in this
        /// controller.
        /// </summary>
        public JsonResult save(FormCollection formCollection)
        {
            Notification notice = null;
            CustomFieldDefinition model = null;
            try
            {
                CustomFieldModel m = new CustomFieldModel();
                if (m.AppSession.AOId != SystemConsts.AdminUserId)
                    throw new Exception(string.Format(ValidationErrors.UserAccess_Edit, EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.CustomField)));

                m.SaveData(formCollection);
                model = m.Data;
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.Public);
            }
            if (notice != null)
            {
                return Json(notice, JsonRequestBehavior.AllowGet);
            }
            return Json(model, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// result starts as {0, 0} and is replaced by the two counts the service computes for table
        /// tbl. On any failure the notice is returned instead, so the zeros are sent only if the
        /// service itself returns them.
        /// </summary>
        public JsonResult getCFUsage(string tbl)
        {
            Notification notice = null;

            int[] result = new int[2] { 0, 0 };
            try
            {
                AppPageModel m = new AppPageModel(true, false);

                if (m.AppSession.AOId != SystemConsts.AdminUserId)
                    throw new Exception(string.Format(ValidationErrors.UserAccess_View, EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.CustomField)));

                CustomFieldDataService custFieldService = new CustomFieldDataService(m.AppSession);
                result = custFieldService.GetUsedAndUnsusedFieldCount(tbl);
            }
            catch (Exception exc)
            {
                ApplicationLogger.Error(exc, exc.Message);
                notice = SessionHelper.GetNotification(exc, LayoutEnum.Public);
                notice.Layout = LayoutEnum.None;
            }

            if (notice != null)
            {
                return Json(notice, JsonRequestBehavior.AllowGet);
            }
            return Json(result, JsonRequestBehavior.AllowGet);
        }

    }
}
