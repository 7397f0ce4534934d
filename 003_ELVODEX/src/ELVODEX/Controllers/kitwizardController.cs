/*
 * Serves an editor for one kit or configured bill-of-materials line item on a sale document. The
 * doc action loads the item and renders the page. The other actions take the whole item back from
 * the browser as JSON, change it and return it as JSON. No item state is kept on the server
 * between calls, so GetModel rebuilds the model each time from the posted "json", "itemType",
 * "tranType", "docNo", "lineId" and "itemId" fields. IsLoaded is set true before each change and
 * false again before the item is rendered or serialized.
 */
namespace ELVODEX.Controllers
{
    using FenneNix;
    using ELVODEX.Resources;
    using System;
    using System.Web;
    using System.Web.Mvc;

    public class kitwizardController : Controller
    {
        /// <summary>
        /// Needs a line id or an item id, and stops with the invalid-id notification only when both
        /// are 0, before any model is built. For example, lineId 0 with itemId 12 goes on to load.
        /// </summary>
        public ActionResult doc(int tranType, int docNo, int lineId, int itemId = 0)
        {
            Notification notification = null;
            if (lineId==0 && itemId==0)
            {
                notification = SessionHelper.GetNotification(new Exception(UIMsgs.InvalidId), LayoutEnum.Public);
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notification) });
            }
            KitItemForSaleModel model = null;
            
            try
            {
                model = new KitItemForSaleModel(tranType, docNo, lineId, itemId);
                model.Load();
                // Cleared before the view gets the model, matching GetJson, which also clears it
                // before serializing.
                model.Data.IsLoaded = false;
                // The title joins the kit record type's display name with the document's record
                // type display name and number. For example, docNo 1042 gives the type name
                // followed by " 1042".
                model.PageTitle = string.Format(MiscLabels.LineItemEditFor
                                                , EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.KitItemForSale)
                                                , EnumHelper<RecordTypeEnum>.GetDisplayValue(model.TranType) + " " + model.DocNo);
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                // Unlike the invalid-id path above, which keeps the public layout, a load failure
                // shows its notification with no layout.
                notification.Layout = LayoutEnum.None;
            }
            // Only set when an exception occurred, so a successful load always reaches
            // View(model).
            if (notification!=null)
            {
                return RedirectToAction("Index", "notification", new
                {
                    id = SessionHelper.SaveNotificationInSession(notification)
                }
                );
            }
            return View(model);
        }

        [HttpPost]
        public JsonResult makeSelection(FormCollection formCollection)
        {
            Notification notification = null;
            KitItemForSaleModel model = null;
            string kitItemJson=string.Empty;
            try
            {
                model = GetModel(formCollection);
                model.Data.IsLoaded = true;
                // The component and selection ids come from inside the posted item JSON, not from
                // separate form fields.
                model.Data.MakeSelection(model.Data.ActiveKitComponentId, model.Data.ActiveKitSelectionId);
                kitItemJson = GetJson(model);
            }
            catch (Exception ex)
            {
                // Only the message is kept, and nothing is logged here, unlike in doc.
                notification = new Notification { Message = ex.Message };
            }
            
            if (notification!=null)
            {
                // The caller tells the two outcomes apart by shape: a Notification object, or the
                // item JSON wrapped again as a JSON string.
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            return Json(kitItemJson, JsonRequestBehavior.AllowGet);

        }

        


        /// <summary>
        /// Rebuilds the posted item and returns it serialized again after the IsLoaded round trip.
        /// </summary>
        public JsonResult changeSelectionPriceQty(FormCollection formCollection)
        {
            Notification notification = null;
            KitItemForSaleModel model = null;
            string kitItemJson = string.Empty;
            try
            {
                model = GetModel(formCollection);
                model.Data.IsLoaded = true;
                decimal newValue = model.Data.Price;
                kitItemJson = GetJson(model);
            }
            catch (Exception ex)
            {
                notification = new Notification { Message = ex.Message };
            }
            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            return Json(kitItemJson, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public JsonResult changeQty(FormCollection formCollection)
        {
            Notification notification = null;
            KitItemForSaleModel model = null;
            string kitItemJson = string.Empty;
            try
            {
                model = GetModel(formCollection);
                // A missing "qty" field converts to 0. Non-numeric text throws FormatException,
                // whose message becomes the notification. Parsing uses the current thread culture.
                decimal newValue = Convert.ToDecimal(formCollection["qty"]);
                model.Data.IsLoaded = true;
                model.Data.Quantity = newValue;
                model.Data.AppSession = null;
                kitItemJson = GetJson(model);
            }
            catch (Exception ex)
            {
                notification = new Notification { Message = ex.Message };
            }
            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            return Json(kitItemJson, JsonRequestBehavior.AllowGet);
        }
        public JsonResult changePrice(FormCollection formCollection)
        {
            Notification notification = null;
            KitItemForSaleModel model = null;
            string kitItemJson = string.Empty;
            try
            {
                model = GetModel(formCollection);
                // Same conversion rules as the quantity, applied to the "price" field.
                decimal newValue = Convert.ToDecimal(formCollection["price"]);
                model.Data.IsLoaded = true;
                model.Data.Price = newValue;
                model.Data.AppSession = null;
                kitItemJson = GetJson(model);
            }
            catch (Exception ex)
            {
                notification = new Notification { Message = ex.Message };
            }
            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            return Json(kitItemJson, JsonRequestBehavior.AllowGet);
        }
        public JsonResult save(FormCollection formCollection)
        {
            Notification notification = null;
            KitItemForSaleModel model = null;
            string kitItemJson = string.Empty;
            try
            {
                model = GetModel(formCollection);
                model.Data.IsLoaded = true;
                // The response is built from Data after Save, so any change Save makes to Data is
                // sent back.
                model.Save();
                kitItemJson = GetJson(model);
            }
            catch (Exception ex)
            {
                notification = new Notification { Message = ex.Message };
            }
            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            return Json(kitItemJson, JsonRequestBehavior.AllowGet);
        }

        //PRIVATE METHODS:
        private KitItemForSaleModel GetModel(FormCollection formCollection)
        {
            // Each missing integer field converts to 0, and non-numeric text throws. The exception
            // escapes to the calling action's catch.
            KitItemForSaleModel model = null;
            string json = formCollection["json"];
            int itemTypeInt = Convert.ToInt32(formCollection["itemType"]);
            int tType = Convert.ToInt32(formCollection["tranType"]);
            int docNo = Convert.ToInt32(formCollection["docNo"]);
            int lineId = Convert.ToInt32(formCollection["lineId"]);
            int itemId = Convert.ToInt32(formCollection["itemId"]);
            model = new KitItemForSaleModel(tType, docNo, lineId, itemId);
            // Kit items deserialize as KitItemForSale and every other item type as
            // ConfigBOMForSale, so the posted JSON must match the itemType field.
            if (EnumHelper<ItemTypeEnum>.ParseInt(itemTypeInt) == ItemTypeEnum.Kit)
            {
                model.Data = JsonHelper.ToObjectAuto<KitItemForSale>(json);
            }
            else
            {
                model.Data = JsonHelper.ToObjectAuto<ConfigBOMForSale>(json);
            }
            return model;
        }


        /// <summary>
        /// Chooses the serializer from Data.Type, not from the posted itemType. Any non-kit Data
        /// must be a ConfigBOMForSale for the cast to succeed. It also leaves IsLoaded false on the
        /// model.
        /// </summary>
        private string GetJson(KitItemForSaleModel model)
        {
            model.Data.IsLoaded = false;
            return model.Data.Type == ItemTypeEnum.Kit ? JsonHelper.ToJSONAuto<KitItemForSale>(model.Data) :
                                                                    JsonHelper.ToJSONAuto<ConfigBOMForSale>((ConfigBOMForSale)model.Data);
        }


    }
}
