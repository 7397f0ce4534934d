/*
 * Handles creation and editing of item styles and the attribute selections (style items) that
 * belong to them. Full-page actions redirect to the notification page on error, storing the
 * notification in session under the ntf route value. The partial action instead returns the
 * notification partial view, and JSON actions return the notification itself. Saves that succeed
 * through Edit and AddAllSelections are also reported as a Notification of type SaveResult. Its
 * Message holds the re-rendered style items HTML and its AdditionalMessage holds the items as
 * JSON, so the client handles success and failure through one object shape.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using FenneNix;
using static FenneNix.Loggers;
using FenneNix.Services;

namespace ELVODEX.Controllers
{
    public class styleController : RenderToStringController
    {
        [HttpGet]
        public ActionResult Add()
        {
            Notification notice = null;
            StyleModel model = null;
            try
            {
                model = new StyleModel();
                // PreToAdd runs before Data is replaced with a fresh Style, so the new style
                // starts empty whatever PreToAdd may have put in Data.
                model.PreToAdd();
                model.Data = new Style();
            }
            catch (Exception ec)
            {
                ApplicationLogger.Error(ec, ec.Message);
                notice = SessionHelper.GetNotification(ec, LayoutEnum.None);
            }
            if (notice != null)
            {
                return this.RedirectToAction("Index", "notification",
                    new
                    {
                        ntf = SessionHelper.SaveNotificationInSession(notice)
                    });
            }
            else
            {
                return this.View(model);
            }
        }

        [HttpPost]
        public ActionResult Add(StyleModel formModel)
        {
            Notification notice = null;
            StyleModel model = null;
            try
            {
                // model is only assigned after SaveNewStyle returns, so it is non-null whenever
                // the redirect below is reached.
                formModel.SaveNewStyle();
                model = formModel;
            }
            catch (Exception ec)
            {
                ApplicationLogger.Error(ec, ec.Message);
                notice = SessionHelper.GetNotification(ec, LayoutEnum.None);
            }
            if (notice != null)
            {
                return RedirectToAction("Index", "notification",
                    new
                    {
                        ntf = SessionHelper.SaveNotificationInSession(notice)
                    });
            }
            // After a successful save the user is sent to the details page of the item the new
            // style is attached to, not to a style page.
            return RedirectToAction("Details", "item", new { id = model.Data.ItemRef.Id });
        }

        public PartialViewResult ChildList(int id)
        {
            Notification notice = null;
            StyleModel model = null;
            try
            {
                model = new StyleModel();
                // The id is the style being edited. The same preparation is reused by
                // AddAllSelections before it adds every selection.
                model.PrepareForEditItems(id);
            }
            catch (Exception ec)
            {
                ApplicationLogger.Error(ec, ec.Message);
                notice = SessionHelper.GetNotification(ec, LayoutEnum.None);
            }
            if (notice != null)
            {
                return PartialView("~/Views/notification/Index.cshtml",
                    new NotificationModel() { Notice = notice });
            }
            else
            {
                return PartialView("~/Views/style/_edit.cshtml", model);
            }
        }

        public JsonResult Edit(FormCollection form)
        {
            Notification notice = null;
            StyleModel model = null;
            try
            {
                // The whole style model arrives as a JSON string in the form field "model" rather
                // than through MVC model binding.
                model = JsonHelper.ToObject<StyleModel>(form["model"]);
                model.SaveStyleItems();
                // Success is reported through a Notification too. Message carries the rendered
                // items partial and AdditionalMessage carries the saved items list as JSON.
                notice = new Notification()
                {
                    Message = RenderPartialViewToString("~/Views/style/_styleItems.cshtml", model),
                    AdditionalMessage = JsonHelper.ToJSON<List<StyleItem>>(model.Data.Items),
                    Type = NotificationTypeEnum.SaveResult
                };
            }
            catch (Exception ec)
            {
                ApplicationLogger.Error(ec, ec.Message);
                notice = SessionHelper.GetNotification(ec, LayoutEnum.None);
            }
            return Json(notice, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public JsonResult AddAllSelections(int id)
        {
            Notification notice = null;
            StyleModel model = null;
            try
            {
                model = new StyleModel();
                model.PrepareForEditItems(id);
                // AddAll works on the style loaded by PrepareForEditItems, so the preparation must
                // come first.
                model.AddAll();
                notice = new Notification(){
                    Type = NotificationTypeEnum.SaveResult
                };
            }
            catch (Exception ec)
            {
                ApplicationLogger.Error(ec, ec.Message);
                notice = SessionHelper.GetNotification(ec, LayoutEnum.None);
                // The type is forced to Error so that the rendering block below runs only after a
                // successful save, the only case in which model is set.
                notice.Type = NotificationTypeEnum.Error;
            }
            // Rendering takes place after the try block, so it never runs for a failed save.
            if(notice.Type == NotificationTypeEnum.SaveResult){
                notice.Message = RenderPartialViewToString("~/Views/style/_styleItems.cshtml", model);
                notice.AdditionalMessage = JsonHelper.ToJSON<List<StyleItem>>(model.Data.Items);
            }
            return Json(notice, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public JsonResult AddSelection(StyleItem pendingItem, StyleModel style, int styleType)
        {
            Notification notice = null;
            StyleItem result = null;
            try
            {
                // We check for unique combination.  If it is, we add selection.
                if (!style.IsDuplicate(pendingItem))
                {
                    // Only the Multiply style type gets a generated SKU, taken from the first
                    // element of the array GetNameAndDescription returns. Other types keep the SKU
                    // that was posted with the item.
                    if (styleType == (int)StyleTypeEnum.Multiply)
                    {
                        var service = new StyleService(SessionHelper.GetSessionInfo());
                        pendingItem.Sku = service.GetNameAndDescription(style.Data, pendingItem)[0];
                    }
                    result = pendingItem;
                }
                else
                {
                    // A duplicate combination returns only a validation message, and the pending
                    // item is not returned.
                    notice = new Notification() { Message = FenneNix.Resources.ValidationErrors.StyleAttributeSelectionsCombination};
                }
            }
            catch (Exception ec)
            {
                ApplicationLogger.Error(ec, ec.Message);
                notice = SessionHelper.GetNotification(ec, LayoutEnum.None);
            }
            if (notice != null)
            {
                return Json(notice, JsonRequestBehavior.AllowGet);
            }
            // On success the body is the item itself rather than a Notification, so the client
            // tells the outcomes apart by shape.
            return Json(result, JsonRequestBehavior.AllowGet);
        }

        public JsonResult ValidateBeforeApplyAssociateItem(int styleid, int ncid, int id)
        {
            Notification notice = null;
            // The page model is created only to obtain an AppSession for the service call.
            var model = new AppPageModel(true, false);
            EntityRef result=null;
            try
            {
                var service = new StyleItemService(model.AppSession);
                // The three ids are passed straight to the service, which decides whether the
                // association is allowed and returns the entity reference sent back as JSON.
                result = service.ValidateBeforeAssociateItem(styleid,ncid,id);
            }
            catch (Exception ec)
            {
                ApplicationLogger.Error(ec, ec.Message);
                notice = SessionHelper.GetNotification(ec, LayoutEnum.None);
            }
            if (notice != null)
            {
                return Json(notice, JsonRequestBehavior.AllowGet);
            }
            return Json(result, JsonRequestBehavior.AllowGet);
        }
    }
}
