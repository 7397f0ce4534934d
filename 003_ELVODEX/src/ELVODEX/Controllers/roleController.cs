/*
 * Serves role administration pages and their AJAX helpers. The index sends master admins to the
 * shared role list. GET Edit builds a RoleEditModel for the page, while POST Edit loads the stored
 * role, copies the posted values onto it, validates and saves it, then clears the tenant's cached
 * roles. The exception endpoints render partial views to strings and return them as JSON for the
 * client to insert. Errors become Notification objects: page actions store them in session and
 * redirect to the notification controller by key, while AJAX actions return them as JSON.
 */
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using FenneNix;
using FenneNix.Services;
using static FenneNix.Loggers;
using FenneNix.Resources;
using Resources;
using RazorEngine;
using RazorEngine.Configuration;
using RazorEngine.Templating;


namespace ELVODEX.Controllers
{
    public class roleController : RenderToStringController
    {
        #region New
		public ActionResult Index()
		{
            var appSession = SessionHelper.GetSessionInfo();

            // Users who are not master admins get a notification instead of the list; only its
            // session key travels in the redirect.
            if (!appSession.IsMasterAdmin)
            {
                Notification notification = SessionHelper.GetNotification(new Exception(String.Format(ValidationErrors.UserAccess_View, EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.Role))), LayoutEnum.Public);

                return RedirectToAction("Index", "notification", new { key = SessionHelper.SaveNotificationInSession(notification) });
            }

            // Listing is handed to the shared lists controller, which receives the record type's
            // name as text.
            return RedirectToAction("fl", "lists", new {lookupObjectType = RecordTypeEnum.Role.ToString() });
		}

		[HttpGet]
		public ActionResult Edit(int id = 0)
		{
            Notification notification = null;
            RoleEditModel model = null;
            try
            {
                model = new RoleEditModel();
                // The access check reads the session info that the model loaded.
                if (!model.AppSession.IsMasterAdmin)
                {
                    throw new Exception(String.Format(ValidationErrors.UserAccess_View, EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.Role)));
                }
                model.LoadAll(id);
                // For a role named "Sales", the title becomes ClassNames.Role followed by
                // "-Sales".
                model.PageTitle = ClassNames.Role + "-" + model.Data.Name;
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                // The notification is built with the public layout and then switched to no layout.
                notification.Layout = LayoutEnum.None;
            }
            // The redirect sits outside the try, so a failed access check and a load failure take
            // the same path; when there is no notification, model is set.
            if(notification != null)
            {
                return RedirectToAction("Index", "notification", new { key = SessionHelper.SaveNotificationInSession(notification) });
            }
            return View(model);
        }

		[HttpPost]
		[ValidateAntiForgeryToken]
		public ActionResult Edit(Role model, string __RequestVerificationToken)
		{
            Notification notification = null;
            try
            {
                var appSession = SessionHelper.GetSessionInfo();
                if (!appSession.IsMasterAdmin)
                {
                    throw new Exception(String.Format(ValidationErrors.UserAccess_Edit, EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.Role)));
                }

                RoleService vService = new RoleService(SessionHelper.GetSessionInfo());
                // The stored role, not the posted one, is what gets validated and saved, so
                // UpdateRole must run before ValidateRole and Save.
                var role = vService.Load(model.Id);
                vService.UpdateRole(model, role);
                vService.ValidateRole(role);
                vService.Save(role);
                // The key combines the tenant, the Role record type and 0, so the next read of
                // roles for this tenant is rebuilt from storage.
                CacheManager.RemoveCache(CacheManager.ConstructKey(appSession.TenantId, RecordTypeEnum.Role, 0));
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notification.Layout = LayoutEnum.None;
            }
		
			if(notification != null)
            {
                return Json(notification);
            }

			// An empty JSON string means success; a notification object means failure.
			return Json("");
        }

        [HttpPost]
        public JsonResult EditException(int recordTypeId = 0, int recordTypeFactor = 0)
        {
            Notification notification = null;
            RoleEditModel model = null;
            try
            {
				var recordType = DataServiceHelper.GetRecordType(recordTypeId);
                model = new RoleEditModel();
                model.LoadPropertyExceptionLookupList(recordType);
                // The partial view reads the factor from ViewBag, so it must be set before
                // rendering.
                ViewBag.Factor = recordTypeFactor;
                var strRendered = RenderPartialViewToString("~/Views/role/EditException.cshtml", model);
                return Json(strRendered);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                // The client receives the generic message rather than the exception's own text,
                // which is only logged.
                notification = SessionHelper.GetNotification(new Exception(UIMsgs.GenericError), LayoutEnum.Public);
            }
            return Json(notification);
        }

        [HttpPost]
        public JsonResult GetExceptionLine(PropertyException exception, bool isFirst, int recordTypeId, int recordTypeFactor)
        {
            ViewBag.EntityId = recordTypeId;
            ViewBag.RecordTypeFactor = recordTypeFactor;
            // recordTypeId is cast straight to RecordTypeEnum, so callers must send ids that match
            // the enum's values.
            ViewBag.TypeCustomFields = DataServiceHelper.GetCustomFieldSchema(SessionHelper.GetSessionInfo(), (RecordTypeEnum)recordTypeId );

            String strRender = "";
            // The first exception renders the whole table from a one-element list; later calls
            // render a single row for the client to append.
            if (isFirst)
            {
                List<PropertyException> list = new List<PropertyException> { exception };
                strRender = RenderPartialViewToString("~/Views/role/ExceptionsTable.cshtml", list);
            }
            else
            {

                strRender = RenderPartialViewToString("~/Views/role/ExceptionsRow.cshtml", exception);
            }
            return Json(strRender);
        }


        public ActionResult Clone(int id)
        {
            Notification notification = null;
            RoleEditModel model = null;
            try
            {
                // The admin role is refused before any model is built.
                if(id == SystemConsts.AdminRoleId)
                {
                    throw new Exception(UIMsgs.CannotCloneAdmin);
                }
                model = new RoleEditModel();
                // Cloning needs the session's AOId to equal the admin user id, not the
                // IsMasterAdmin flag that the other actions check.
                if (model.AppSession.AOId != SystemConsts.AdminUserId)
                {
                    throw new Exception(String.Format(ValidationErrors.UserAccess_Create, EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.Role)));
                }

                model.Clone(id);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }

            if (notification != null)
            {
                return RedirectToAction("Index", "notification", new { key = SessionHelper.SaveNotificationInSession(notification) });
            }

            // The cloned model is shown in the Edit view, so it is saved through the same POST
            // Edit.
            return View("Edit", model);
        }

        #endregion
    }
}
