/*
 * Serves the bill-of-materials screens and their AJAX calls: the list redirect, child lists of
 * steps or components, edit partials with JSON load and save for BOM steps and BOM components, the
 * detail page, phantom and pricing updates, and kit component configuration. Steps hang under a
 * BOM, so their nameId is the BOM id, sent back as BOMId or read from the BOMID form field.
 * Components hang under a step, so their nameId becomes BOMProcessId and BOMStepId. Most actions
 * log any exception and return a Notification in place of the normal result. Services are created
 * per request from SessionHelper.GetSessionInfo().
 */
using FenneNix;

using ELVODEX.Resources;

using Microsoft.CSharp.RuntimeBinder;

using System;
using System.Collections.Generic;
using System.Web.Mvc;

namespace ELVODEX.Controllers
{
    public class bomController : Controller
    {
        #region actions

        /// <summary>
        /// Sends GET requests for the BOM root to the shared lists controller's fl action, passing
        /// the record type name BOM as id.
        /// </summary>
        [HttpGet]
        public ActionResult Index()
        {
            return RedirectToAction("fl", "lists", new { id = RecordTypeEnum.BOM.ToString() });
        }
        #endregion

        #region ajax
        /// <summary>
        /// callable by /controller/ChildList/ - Web UI Only.
        /// </summary>
        /// <returns>point to a partial view with a NCListModel'RecordType'</returns>
        public PartialViewResult ChildList(int parentType, Int32 nameId)
        {
            INCList modelList = null;
            RecordTypeEnum childType;
            Notification notice = null;
            try
            {
                // The parent's record type picks the child list: a BillOfMaterial parent lists
                // BOMSteps, and any other parent lists BOMComponents. A failure in GetRecordType
                // reaches the outer catch, which reports InvalidRecordType instead of the original
                // message.
                if (DataServiceHelper.GetRecordType(parentType) == RecordTypeEnum.BillOfMaterial)
                {
                    childType = RecordTypeEnum.BOMStep;
                }
                else
                {
                    childType = RecordTypeEnum.BOMComponent;
                }

                // This inner try catches every failure while building the list, so the outer
                // InvalidRecordType message covers only record type resolution.
                try
                {
                    modelList = ListModelHelper.GetListModel(childType);
                    modelList.ParentId = nameId;
                    modelList.LayoutType = LayoutTypeEnum.Embedded;

                    modelList.LoadListParameters(false);
                    // Component lists are not loaded here and start empty. Step lists load data
                    // only for an existing BOM: nameId 12 loads its steps and sets ChildSelection
                    // to BOMComponent, while nameId 0 yields an empty BOMStep list.
                    if (childType == RecordTypeEnum.BOMComponent)
                        ((NCListModel<BOMComponent>)modelList).List = new List<BOMComponent>();
                    else
                    {
                        if (nameId > 0)
                        {
                            modelList.LoadListData();
                            modelList.ChildSelection = RecordTypeEnum.BOMComponent;
                        }
                        else if (childType == RecordTypeEnum.BOMComponent)
                            ((NCListModel<BOMComponent>)modelList).List = new List<BOMComponent>();
                        else
                            ((NCListModel<BOMStep>)modelList).List = new List<BOMStep>();
                    }
                }
                catch (Exception ex)
                {
                    FenneNix.Loggers.ApplicationLogger.Error(ex, ex.Message);
                    notice = SessionHelper.GetNotification(ex);
                    notice.Layout = LayoutEnum.None;
                }
            }
            catch (Exception ex)
            {
                FenneNix.Loggers.ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(new Exception(FenneNix.Resources.ValidationErrors.InvalidRecordType));
                notice.Layout = LayoutEnum.None;
            }

            if (notice != null)
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel { Notice = notice });
            return PartialView("~/Views/Shared/_ChildList.cshtml", modelList);
        }


        /// <summary>
        /// Returns the step edit form partial; nameId, the owning BOM, is set as ParentId before
        /// LoadAll(id).
        /// </summary>
        public PartialViewResult EditBOMStep(int id, int nameId)
        {
            BOMStepEditModel Model = null;
            Notification notice = null;
            try
            {
                Model = new BOMStepEditModel();
                Model.ParentId = nameId;
                Model.LoadAll(id);

                Model.PageTitle = Resources.MiscLabels.BOMStepEditor;
            }
            catch (Exception ex)
            {
                FenneNix.Loggers.ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex);
                notice.Layout = LayoutEnum.None;
            }
            if (notice != null)
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel { Notice = notice });
            return base.PartialView(Model);

        }

        /// <summary>
        /// Returns the component edit form partial; nameId, the owning step, is stored as
        /// BOMProcessId before LoadAll(id).
        /// </summary>
        public PartialViewResult EditBOMComponent(int id, int nameId)
        {
            BOMComponentEditModel model = null;
            Notification notice = null;
            try
            {
                model = new BOMComponentEditModel();
                model.BOMProcessId = nameId;
                model.LoadAll(id);

                model.PageTitle = Resources.MiscLabels.BOMComponentEditor;
            }
            catch (Exception ex)
            {
                FenneNix.Loggers.ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex);
                notice.Layout = LayoutEnum.None;
            }
            if (notice != null)
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel { Notice = notice });
            return base.PartialView(model);
        }

        /// <summary>
        /// After LoadData, Data.BOMStepId is overwritten with nameId, so on success the JSON names
        /// the requested step as parent, including for the default id 0.
        /// </summary>
        public JsonResult gComponent(int nameId, Int32 id = 0)
        {
            BOMComponentEditModel componentModel = null;
            Notification notice = null;
            try
            {
                componentModel = new BOMComponentEditModel();
                componentModel.BOMProcessId = nameId;
                componentModel.LoadData(id);
                componentModel.Data.BOMStepId = nameId;
            }
            catch (Exception ex)
            {
                FenneNix.Loggers.ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex);
                notice.Layout = LayoutEnum.None;
            }
            if (notice != null)
                return base.Json(notice, JsonRequestBehavior.AllowGet);
            return base.Json(componentModel.Data, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Saves a posted component, reading its owning step from the BOMStepId field into
        /// BOMProcessId. On success the reply is a RecordUpdated notice with NewId set to the id
        /// from SaveData; otherwise it is the exception's notice.
        /// </summary>
        public JsonResult sComponent(FormCollection formCollection)
        {
            Notification notice = null;
            int id = 0;
            try
            {
                var recordTypeId = Convert.ToInt32(formCollection["recordTypeId"]);
                var nameId = Convert.ToInt32(formCollection["BOMStepId"]);
                BOMComponentEditModel Model = new BOMComponentEditModel() { BOMProcessId = nameId };
                id = Model.SaveData(formCollection);
            }
            catch (Exception ex)
            {
                FenneNix.Loggers.ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex);
            }

            if (notice == null)
            {
                notice = SessionHelper.GetNotification(new Exception(UIMsgs.RecordUpdated));
                notice.NewId = id;
            }

            return base.Json(notice, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Loads one BOM step as JSON in this order: LoadData fills Data, CheckPrimaryUOM(id) runs
        /// on the loaded model, and Data.BOMId is then set to nameId. A failure notice is built
        /// through the GetNotification overload that takes LayoutEnum.None.
        /// </summary>
        public JsonResult g(int nameId, Int32 id = 0)
        {
            BOMStepEditModel Model = null;
            Notification notice = null;
            try
            {
                Model = new BOMStepEditModel();
                Model.ParentId = nameId;
                Model.LoadData(id);

                Model.CheckPrimaryUOM(id);
                Model.Data.BOMId = nameId;
            }
            catch (Exception ex)
            {
                FenneNix.Loggers.ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }
            if (notice != null)
                return base.Json(notice, JsonRequestBehavior.AllowGet);
            return base.Json(Model.Data, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Saves a BOM step from the form, reading its BOM from the BOMID field: a missing field
        /// becomes 0, and non-numeric text throws and becomes the error notice. On success the
        /// notice carries RecordUpdated and NewId holds the id from SaveData.
        /// </summary>
        public JsonResult s(FormCollection formCollection)
        {
            Notification notice = null;
            int id = 0;
            try
            {
                var recordTypeId = Convert.ToInt32(formCollection["recordTypeId"]);
                var nameId = Convert.ToInt32(formCollection["BOMID"]);
                BOMStepEditModel Model = new BOMStepEditModel() { ParentId = nameId };
                id = Model.SaveData(formCollection);
            }

            catch (Exception ex)
            {
                FenneNix.Loggers.ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex);
            }

            if (notice == null)
            {
                notice = SessionHelper.GetNotification(new Exception(UIMsgs.RecordUpdated));
                notice.NewId = id;
            }

            return base.Json(notice, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Renders the full BOM detail page; on failure the notice is stored in session and the
        /// browser is redirected to the notification controller with the key that
        /// SaveNotificationInSession returns.
        /// </summary>
        public ActionResult Detail(int id)
        {
            Notification notice = null;
            BOMDetailModel bomDetailModel = null;
            try
            {
                bomDetailModel = new BOMDetailModel();
                bomDetailModel.LoadAll(id);
                var bomId = bomDetailModel.Data.Id;
            }
            catch (Exception ex)
            {
                FenneNix.Loggers.ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex);
            }
            if (notice != null)
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notice) });
            return View(bomDetailModel);
        }

        /// <summary>
        /// Loads the BOM, changes only IsPhantom and saves the whole record back through the same
        /// BOMService. The success notice is built directly, not from an exception, with the
        /// RecordUpdated message and type SaveResult.
        /// </summary>
        public JsonResult UpdatePhantom(int bomId, bool isPhantom)
        {
            Notification notice = null;
            try
            {
                BOMService service = new BOMService(SessionHelper.GetSessionInfo());
                var bom = service.Load(bomId);
                bom.IsPhantom = isPhantom;
                service.Save(bom);
                notice = new Notification();
                notice.Message = UIMsgs.RecordUpdated;
                notice.Type = NotificationTypeEnum.SaveResult;
            }
            catch(Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }
            return base.Json(notice, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Applies a pricing change through BOMService.UpdatePricing. The returned item's Price is
        /// rounded to the PriceDecimal preference (2 is passed as the fallback) and saved as an
        /// AssemblyItem; if the object is not one, the cast throws and is caught. The reply is a
        /// new BOM with cost and price both rounded to 2 places: with PriceDecimal 4 and a price of
        /// 12.34567, 12.3457 is saved and 12.35 is returned. On any exception the reply is null.
        /// </summary>
        public JsonResult UpdateItemPricing(int id, decimal value, string type)
        {
            BOM result = null;
            try
            {
                SessionInfo session = SessionHelper.GetSessionInfo();
                var bomService = new BOMService(session);
                var itemBoS = bomService.UpdatePricing(id, value, type);
                var itemService = new AssemblyItemService(session);
                int decimals = (int)SessionHelper.GetPrefValue("PriceDecimal", typeof(int), 2);
                itemBoS.Price = Math.Round(itemBoS.Price, decimals);
                itemService.Save((AssemblyItem)itemBoS);

                result = new BOM();
                // Cost is recomputed from the components of BOM id after the item save; it is not
                // taken from itemBoS.
                result.Cost = Math.Round(bomService.GetSumOfComponentsCost(id), 2);
                result.Price = Math.Round(itemBoS.Price, 2);
                Notification notice = new Notification();
                notice.Message = UIMsgs.RecordUpdated;
                notice.Type = NotificationTypeEnum.SaveResult;
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                SessionHelper.GetNotification(ex, LayoutEnum.None);
            }
            return base.Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Returns the stored BOM for id as JSON; any error is logged and the body is null instead
        /// of a notice.
        /// </summary>
        public JsonResult RefreshBOM(int id)
        {
            BOM result = null;
            try
            {
                SessionInfo session = SessionHelper.GetSessionInfo();
                var bomService = new BOMService(session);
                result = bomService.Load(id);
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                SessionHelper.GetNotification(ex, LayoutEnum.None);
            }
            return base.Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Returns the kit component configuration for id and bomComponentId as JSON, or a
        /// no-layout notice on failure.
        /// </summary>
        public JsonResult GetKitComponent(int id, int bomComponentId)
        {
            Notification notice = null;
            KitComponent configBOMCompDetails = null;
            try
            {
                var kitComp = new KitComponentEditModel();
                configBOMCompDetails = kitComp.LoadDataForBomConfiguration(id, bomComponentId);
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }
            if (notice != null)
                return base.Json(notice, JsonRequestBehavior.AllowGet);
            return base.Json(configBOMCompDetails, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Passes the whole posted form to ConfigureKitComponent and returns the resulting
        /// name-to-value dictionary as JSON; the model is created without a BOMProcessId.
        /// </summary>
        public JsonResult ConfigureKitComponent(FormCollection formCollection)
        {
            Notification notice = null;
            Dictionary<string, dynamic> result = null;
            try
            {
                BOMComponentEditModel model = new BOMComponentEditModel();
                result = model.ConfigureKitComponent(formCollection);
            }
            catch (Exception ex)
            {
                FenneNix.Loggers.ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }
            if (notice != null)
                return base.Json(notice, JsonRequestBehavior.AllowGet);

            return base.Json(result, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Removes the kit component's link for the given item and BOM component through
        /// KitComponentService; success replies with the JSON string "success", failure with a
        /// notice.
        /// </summary>
        public JsonResult DeleteKitComponentLink(int id, int itemId, int bomComponentId)
        {
            Notification notice = null;
            try
            {
                var svc = new KitComponentService(SessionHelper.GetSessionInfo());
                svc.DeleteConfigBOMComponent(id, itemId, bomComponentId);
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }
            if (notice != null)
                return base.Json(notice, JsonRequestBehavior.AllowGet);

            return base.Json("success", JsonRequestBehavior.AllowGet);
        }
        #endregion
    }
}
