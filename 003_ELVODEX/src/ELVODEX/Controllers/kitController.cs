/*
 * Serves kit structure screens: the child list under a record, editors and JSON loaders for kit
 * selections and kit components, their saves, a kit detail page, price lookups, and the rules
 * between components. The child list holds components when the parent is a kit and selections
 * otherwise. Partial and JSON actions catch every exception, log it, and answer with a
 * notification instead of the expected content, so callers must tell the two result shapes apart.
 * Selection actions key their parent on the kit component id, whereas component actions key it on
 * the item id. Price and rule services are built per request from the current session info.
 */
using System;
using System.Web;
using System.Web.Mvc;
using FenneNix;
using Resources;
using UIMsgs = Resources.UIMsgs;

namespace ELVODEX.Controllers
{
    public class kitController : Controller
    {
        public PartialViewResult ChildList(int parentType, int nameId, bool forBomConfiguration = false)
        {
            INCList ncList = null;
            RecordTypeEnum childType;
            Notification notice = null;

            try
            {
                // A kit parent lists its components; any other resolved record type lists
                // selections.
                if (DataServiceHelper.GetRecordType(parentType) == RecordTypeEnum.Kit)
                {
                    childType = RecordTypeEnum.KitComponent;
                }
                else
                {
                    childType = RecordTypeEnum.KitSelection;
                }

                // The inner try separates list-loading errors, which keep their own message, from
                // a failure resolving parentType, which the outer catch reports as an invalid
                // record type.
                try
                {
                    ncList = ListModelHelper.GetListModel(childType);
                    ncList.ParentId = nameId;
                    ncList.LayoutType = LayoutTypeEnum.Default1;
                    // forBomConfiguration only switches the layout sub-type; the list type and
                    // parent are the same either way.
                    ncList.LayoutSubType = forBomConfiguration ? LayoutSubTypeEnum.BomConfiguration : LayoutSubTypeEnum.None;
                    ncList.LoadListParameters(false);

                    // Skip loading the selection list. 
                    // Form with selection groups will be loaded on the screen instead
                    if ((int)childType == (int)RecordTypeEnum.KitSelection)
                    {
                        ((NCListModel<KitSelection>)ncList).List = new System.Collections.Generic.List<KitSelection>();                        
                    }
                    else
                    {
                        // Components are loaded with KitSelection marked as their child selection,
                        // before LoadListData runs.
                        ncList.ChildSelection = RecordTypeEnum.KitSelection;
                        ncList.LoadListData();                        
                    }
                }
                catch (Exception ex)
                {
                    Loggers.ApplicationLogger.Error(ex, ex.Message);
                    notice = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                    // GetNotification is asked for the Public layout, which is then replaced with
                    // None for this partial response.
                    notice.Layout = LayoutEnum.None;
                }
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(new Exception(FenneNix.Resources.ValidationErrors.InvalidRecordType), LayoutEnum.Public);
                notice.Layout = LayoutEnum.None;
            }

            //return what we have. That way the child list shows but with an error message
            if (notice != null)
            {
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel() { Notice = notice });
            }

            return PartialView("~/Views/Shared/_ChildList.cshtml", ncList);
        }

        public PartialViewResult EditKitSelection(int id, int nameId)
        {
            KitSelectionEditModel editModel = null;
            Notification notice = null;
            try
            {
                editModel = new KitSelectionEditModel();
                // For selections, nameId is the owning kit component's id, stored as
                // KitComponentId rather than ParentId.
                editModel.KitComponentId = nameId;
                editModel.LoadAll(id);
                editModel.PageTitle = MiscLabels.KitSelectionEditor;
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notice.Layout = LayoutEnum.None;                
            }

            //return what we have. That way the child list shows but with an error message
            if (notice != null)
            {
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel() { Notice = notice });
            }

            return PartialView(editModel);
        }

        public PartialViewResult EditKitComponent(int id, int nameId)
        {
            KitComponentEditModel editModel = null;
            Notification notice = null;
            try
            {
                editModel = new KitComponentEditModel();
                editModel.ParentId = nameId;
                // The title is set before LoadAll, unlike the selection editor, which sets it
                // afterwards.
                editModel.PageTitle = FenneNix.Resources.ClassNames.KitComponent;
                editModel.LoadAll(id);
                if (id == 0)
                {
                    // For a new component (id 0), the item reference is pre-filled with nameId.
                    editModel.Data.ItemRef.Id = nameId;
                }
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notice.Layout = LayoutEnum.None;
            }

            //return what we have. That way the child list shows but with an error message
            if (notice != null)
            {
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel() { Notice = notice });
            }

            return PartialView(editModel);
        }

        public JsonResult GetForEdit(int nameId, int id = 0)
        {
            KitSelectionEditModel editModel = null;
            Notification notice = null;
            try
            {
                editModel = new KitSelectionEditModel();
                editModel.KitComponentId = nameId;
                editModel.LoadData(id);
                // Unlike the component loader, this overwrites KitComponentRef.Id with nameId even
                // when an existing selection was loaded.
                editModel.Data.KitComponentRef.Id = nameId;
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notice.Layout = LayoutEnum.None;
            }

            //return what we have. That way the child list shows but with an error message
            if (notice != null)
            {
                return Json(notice, JsonRequestBehavior.AllowGet);
            }

            return Json(editModel.Data, JsonRequestBehavior.AllowGet);
        }

        public JsonResult GetForEditComponent(int nameId, int id = 0)
        {
            KitComponentEditModel editModel = null;
            Notification notice = null;
            try
            {
                editModel = new KitComponentEditModel();
                editModel.ParentId = nameId;
                editModel.LoadData(id);
                if (id == 0)
                {
                    editModel.Data.ItemRef.Id = nameId;
                }
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notice.Layout = LayoutEnum.None;
            }

            //return what we have. That way the child list shows but with an error message
            if (notice != null)
            {
                return Json(notice, JsonRequestBehavior.AllowGet);
            }

            return Json(editModel.Data, JsonRequestBehavior.AllowGet);
        }

        public JsonResult Save(FormCollection formCollection)
        {
            Notification notice = null;
            int newId = 0;
            try
            {
                Convert.ToInt32(formCollection["recordTypeId"]);
                // A selection save takes its parent from KitComponentRef.Id, matching the
                // KitComponentId used by EditKitSelection and GetForEdit.
                int parentId = Convert.ToInt32(formCollection["KitComponentRef.Id"]);
                KitSelectionEditModel editModel = new KitSelectionEditModel { KitComponentId = parentId };                            
                newId = editModel.SaveData(formCollection);
            }
            catch (Exception exception)
            {
                Loggers.ApplicationLogger.Error(exception, exception.Message);
                notice = SessionHelper.GetNotification(exception, LayoutEnum.Public);
            }
            if (notice == null)
            {
                // The success text is wrapped in an Exception only so GetNotification can build
                // the notification from it; NewId is then attached for the client.
                notice = SessionHelper.GetNotification(new Exception(UIMsgs.RecordUpdated), LayoutEnum.Public);
                notice.NewId = newId;
            }

            return Json(notice, JsonRequestBehavior.AllowGet);
        }

        public JsonResult SaveComponent(FormCollection formCollection)
        {
            Notification notice = null;
            int newId = 0;
            try
            {
                Convert.ToInt32(formCollection["recordTypeId"]);
                // A component save takes its parent from ItemRef.Id, matching the ParentId used
                // when editing components.
                int parentId = Convert.ToInt32(formCollection["ItemRef.Id"]);
                KitComponentEditModel editModel = new KitComponentEditModel() { ParentId = parentId };
                newId = editModel.SaveData(formCollection);
            }
            catch (Exception exception)
            {
                Loggers.ApplicationLogger.Error(exception, exception.Message);
                notice = SessionHelper.GetNotification(exception, LayoutEnum.Public);
            }
            if (notice == null)
            {
                notice = SessionHelper.GetNotification(new Exception(UIMsgs.RecordUpdated), LayoutEnum.Public);
                notice.NewId = newId;
            }

            return Json(notice, JsonRequestBehavior.AllowGet);
        }

        [HttpGet]
        public ActionResult Detail(int id)
        {
            Notification notice = null;

            //make sure we have an id
            if (id == 0)
            {
                notice = new Notification() {Message = UIMsgs.InvalidId};
                return RedirectToAction("Index", "notification", notice);
            }

            KitDetailModel dataModel = null;

            try
            {
                dataModel = new KitDetailModel();
                dataModel.LoadAll(id);

                // The page title is the kit's name, so Data must already be filled by LoadAll.
                dataModel.PageTitle = dataModel.Data.Name;
                
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message); 
                notice = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }

            if (notice != null)
            {
                // For a full-page redirect, the notification is stored in session and only its id
                // travels in the redirect URL.
                var notificationId = SessionHelper.SaveNotificationInSession(notice);
                return RedirectToAction("Index", "notification", new { notificationId = notificationId });
            }

            return View(dataModel);
        }

        public JsonResult GetItemPrice (int id)
        {
            Notification notice = null;
            decimal price = 0;

            try
            {
                var service = new KitSelectionService(SessionHelper.GetSessionInfo());
                price = service.GetKitSelectionPrice(id);
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }

            if (notice != null)
            {
                return Json(notice, JsonRequestBehavior.AllowGet);
            }

            // The PriceDecimal preference sets the digit count, read as an int with 2 passed as
            // the third argument.
            var priceDecimal = SessionHelper.GetPrefValue("PriceDecimal", typeof(int), 2);

            // "F" gives fixed-point text without group separators: price 1234.5 with PriceDecimal
            // 2 becomes "1234.50".
            return Json(price.ToString("F" + priceDecimal), JsonRequestBehavior.AllowGet);
        }

        public JsonResult GetKitItemPrice(int id)
        {
            Notification notice = null;
            decimal price = 0;

            try
            {
                var service = new KitItemService(SessionHelper.GetSessionInfo());
                price = service.GetPrice(id);
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }

            if (notice != null)
            {
                return Json(notice, JsonRequestBehavior.AllowGet);
            }

            var priceDecimal = SessionHelper.GetPrefValue("PriceDecimal", typeof(int), 2);
            // "N" adds culture group separators, so the same 1234.5 with 2 decimals becomes
            // "1,234.50" under an English culture, unlike GetItemPrice.
            return Json(price.ToString("N" + priceDecimal), JsonRequestBehavior.AllowGet);
        }        

        /// <summary>
        /// Every outcome returns a notification: RecordDeleted when the service reports true,
        /// GenericError when it reports false, or the exception's message.
        /// </summary>
        public JsonResult DeleteRules(int componentId, int preCompId, int preCompItemId)
        {
            Notification notice = null;

            try
            {
                var service = new KitRuleService(SessionHelper.GetSessionInfo());
                // The fourth argument to DeleteRules is always passed as null here.
                bool deleted = service.DeleteRules(componentId, preCompId, preCompItemId, null);
                if (deleted)
                {
                    notice = new Notification {Message = UIMsgs.RecordDeleted, Type = NotificationTypeEnum.SaveResult, Layout = LayoutEnum.None };
                }
                else
                {
                    notice = new Notification {Message = UIMsgs.GenericError, Type = NotificationTypeEnum.Error, Layout = LayoutEnum.None };
                }

            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }

            return Json(notice, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// compItemIds comes from model binding; the service's saved rules are returned as a JSON
        /// array on success, and a notification object on failure.
        /// </summary>
        public JsonResult SaveRules(int componentId, int preCompId, int preCompItemId, System.Collections.Generic.List<int> compItemIds)
        {
            Notification notice = null;
            System.Collections.Generic.List<KitRule> rules = null;

            try
            {
                var service = new KitRuleService(SessionHelper.GetSessionInfo());
                rules = service.SaveRules(componentId, preCompId, preCompItemId, compItemIds);
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }

            if (notice != null)
            {
                return Json(notice, JsonRequestBehavior.AllowGet);
            }

            return Json(rules, JsonRequestBehavior.AllowGet);
        }
    }
}
