/*
 * Serves the item pages and their Ajax endpoints. HTML actions build an AppPageModel,
 * ItemEditModel or ItemDisplayModel through the services and then render a view or redirect. JSON
 * actions answer lookups such as search, UPC uniqueness and the next item number. Nearly every
 * action does its work in a try and turns any exception into a Notification through SessionHelper,
 * then either redirects to the notification page with the notification's session id or returns the
 * notification as JSON. The item type is resolved first, from the stored record or from the posted
 * item group, because the edit and display models are built per type. The lot/serial toggle runs
 * on a background task and shows its progress as an application cache entry that CheckKey polls.
 */
using FenneNix;
using static FenneNix.Loggers;
using FenneNix.Resources;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using System.Web;
using System.Web.Mvc;

namespace ELVODEX.Controllers
{
    public class itemController : Controller
    {
        /// <summary>
        /// Captured when the controller is constructed, on the request thread, so the background
        /// task in StartTrackLotOrSerial can still reach the application cache. HttpContext.Current
        /// is null on thread-pool threads.
        /// </summary>
        private readonly HttpContext ctx = System.Web.HttpContext.Current;

        public ActionResult Index()
        {
            // Sends the item landing page to the generic list controller, with the record type
            // name as the list id.
            return RedirectToAction("fl", "lists", new { id = RecordTypeEnum.Item.ToString() });
        }

        [HttpGet]
        public ActionResult Add()
        {
            Notification oNotication = null;
            AppPageModel oData = null; ;
            try
            {
                oData = new AppPageModel();
                // A non-empty message means the current role may not add items. Throwing sends it
                // through the same catch that turns errors into a notification page.
                string strErrorMsg = SessionHelper.GetCheckRoleAddOrEditMsg(oData.AppSession.RoleId, true, RecordTypeEnum.Item);
                if (strErrorMsg.Length > 0) throw new Exception(strErrorMsg);
                // The quick links point to item search and inventory search, and both carry
                // display order 2.
                oData.QuickLinks = new List<LinkInfo> {new LinkInfo {
                    DisplayOrder = 2,
                    Uri = @"~/item",
                    LinkText = Resources.UIMsgs.SearchItems
                },
              new LinkInfo {
                    DisplayOrder = 2,
                    Uri = @"~/inventory",
                    LinkText = Resources.UIMsgs.SearchInventory
                }};
            }
            catch (Exception exp)
            {
                ApplicationLogger.Error(exp, exp.Message);
                oNotication = SessionHelper.GetNotification(exp, LayoutEnum.Public);
            }
            // A notification exists only when the try failed, so the redirect hands its session
            // key to the notification page instead of rendering the view.
            if (oNotication != null) return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(oNotication) });
            return View(oData);
        }

[ValidateAntiForgeryToken]
        public ActionResult Add(FormCollection form)
        {
            Notification oNotication = null;
            ItemEditModel oModel = null;
            int intNewId = 0;
            try
            {
                var lSession = SessionHelper.GetSessionInfo();
                // The posted Type field is the item group id. Convert.ToInt32 turns a missing
                // field into 0, and a non-numeric value throws into the catch.
                int itemGroupId = Convert.ToInt32(form["Type"]);
                var oItemService = new ItemGroupService(lSession);
                ItemGroup ig = oItemService.Load(itemGroupId);
                // The edit model is built for the group's item type, loaded with id 0, and then
                // attached to the loaded group.
                oModel = new ItemEditModel(ig.ItemType);
                oModel.LoadAll(intNewId);
                oModel.Data.SetItemGroup(ig);
            }
            catch (Exception exp)
            {
                ApplicationLogger.Error(exp, exp.Message);
                oNotication = SessionHelper.GetNotification(exp, LayoutEnum.Public);
            }
            // This check must come before oModel is read, because oModel is still null when the
            // try failed.
            if (oNotication != null) return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(oNotication) });
            // Items in the style group are not edited here; the request goes to the style
            // controller's Add action instead.
            if (oModel.Data.ItemGroupRef.Id == SystemConsts.StyleItemGroupId) return RedirectToAction("Add", "style");
            return View("Edit", oModel);
        }

        [HttpGet]
        public ActionResult Edit(int id)
        {
            Notification oNotication = null;
            ItemEditModel oModel = null;
            try
            {
                var lSession = SessionHelper.GetSessionInfo();
                var itemService = new ItemService(lSession);
                // The item type is read from the stored record before the model is built, since
                // ItemEditModel is constructed per type.
                var itemType = itemService.GetItemType(id);

                oModel = new ItemEditModel(itemType);
                oModel.LoadAll(id);

            }
            catch (Exception exp)
            {
                ApplicationLogger.Error(exp, exp.Message);
                oNotication = SessionHelper.GetNotification(exp, LayoutEnum.Public);
            }
            if (oNotication != null) return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(oNotication) });
            return View("Edit", oModel);
        }

[HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(int id, FormCollection form)
        {
            Notification oNotication = null;

            try
            {
                var lSession = SessionHelper.GetSessionInfo();
                // The type comes from the posted item group, not from the stored item, so a
                // changed group is saved with the type of the new group.
                int itemGroupId = Convert.ToInt32(form["Type"]);

                var itemService = new ItemService(lSession);
                var itemType = DataServiceHelper.GetItemType(itemGroupId);
                var oModel = new ItemEditModel(itemType);
                // A cloned form carries the source item's id here, and a missing field converts to
                // 0.
                oModel.CopyFromId = Convert.ToInt32(form["CopyFromId"]);
                // SaveData returns the id of the saved record. That id replaces the route id so
                // the Details URL below points at it, including for a new record.
                id = oModel.SaveData(form);

            }
            catch (Exception exp)
            {
                ApplicationLogger.Error(exp, exp.Message);
                oNotication = SessionHelper.GetNotification(exp, LayoutEnum.Public);
            }
            // On failure the notification is stored in the session and also returned to the Ajax
            // caller as JSON. On success the caller gets the Details URL as a JSON string instead.
            if (oNotication != null)
            {
                SessionHelper.SaveNotificationInSession(oNotication);
                return Json(oNotication, JsonRequestBehavior.AllowGet);
            }
            return Json(Url.Action("Details", new { id = id }), JsonRequestBehavior.AllowGet);
        }

        [HttpGet]

        public ActionResult Details(int id)
        {

            Notification oNotication = null;
            // Id 0 cannot name a stored item, so the invalid-id notice is shown without calling
            // the services.
            if (id == 0)
            {
                oNotication = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.InvalidId), LayoutEnum.Public);
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(oNotication) });
            }

            ItemDisplayModel oModel = null;
            try
            {
                var itemService = new ItemService(SessionHelper.GetSessionInfo());

                // When no record has this id, oModel stays null and the view is rendered with a
                // null model rather than a notification.
                if (itemService.ExistsRecord(id))
                {
                    var itemType = itemService.GetItemType(id);
                    oModel = new ItemDisplayModel(itemType);
                    oModel.LoadAll(id);

                    var mnu = UIHelper.GetMenu(58);
                    oModel.SetShowEdit(mnu, false);
                }
            }
            catch (Exception exp)
            {
                ApplicationLogger.Error(exp, exp.Message);
                oNotication = SessionHelper.GetNotification(exp, LayoutEnum.Public);
            }

            if (oNotication != null) return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(oNotication) });
            return View(oModel);
        }

        public JsonResult docItemSearch(string searchTerm, int searchBy, int numberOfRecords, int vendorOrCustomer, int tranType, bool findSingle = false)
        {
            Notification oNotication = null;
            List<AutoComplete> results = new List<AutoComplete>();
            try
            {
                // The inner catch handles service and parsing failures. The outer one runs only if
                // building that notification itself throws, and then reports an invalid record
                // type instead.
                try
                {
                    var o = new AppPageModel(true, false);
                    // searchBy and tranType arrive as integers and are parsed into their enums
                    // before the search. Results default to an empty list.
                    results = new ItemService(o.AppSession).SearchItem(
                                                  searchTerm,
                                                  EnumHelper<ItemSearchByEnum>.ParseInt(searchBy),
                                                  numberOfRecords,
                                                  vendorOrCustomer,
                                                  EnumHelper<RecordTypeEnum>.ParseInt(tranType), findSingle);
                }
                catch (Exception exp)
                {
                    ApplicationLogger.Error(exp, exp.Message);
                    oNotication = SessionHelper.GetNotification(exp, LayoutEnum.Public);
                    // Layout None marks the notification for a JSON caller rather than a full
                    // page.
                    oNotication.Layout = LayoutEnum.None;
                }
            }
            catch (Exception exp)
            {
                ApplicationLogger.Error(exp, exp.Message);
                oNotication = SessionHelper.GetNotification(new Exception(ValidationErrors.InvalidRecordType), LayoutEnum.Public);
                oNotication.Layout = LayoutEnum.None;
            }

            if (oNotication != null) return Json(oNotication, JsonRequestBehavior.AllowGet);
            return Json(results, JsonRequestBehavior.AllowGet);
        }

        public JsonResult StartTrackLotOrSerial(int itemId, bool enabled)
        {
            string cachekey = string.Empty;
            try
            {
                var ss = SessionHelper.GetSessionInfo();
                var o = new ItemHasQuantityService(ss);
                // The key is the item id and tenant id joined by a hyphen; for example, item 42 in
                // tenant 7 gives "42-7". CheckKey rebuilds the same key when called with itemOnly.
                cachekey = string.Format("{0}-{1}", itemId, ss.TenantId);
                // The toggle runs in the background and the key is returned at once. The cache
                // entry exists while the toggle runs, and the continuation removes it afterwards
                // whether or not the task faulted, so its presence tells the client the work is
                // still in progress.
                Task.Factory
                    .StartNew(() =>
                   {
                       ctx.Cache[cachekey] = cachekey;
                       o.ToggleTrackLotOrSerial(itemId, enabled);
                   })
                    .ContinueWith((a) => { if (a.IsFaulted) ApplicationLogger.Error(a.Exception, a.Exception.Message); if (ctx.Cache[cachekey] != null) ctx.Cache.Remove(cachekey); });
            }
            catch (Exception exp)
            {
                ApplicationLogger.Error(exp, exp.Message);
                SessionHelper.GetNotification(exp, LayoutEnum.Public);
            }

            // If the failure happens before the key is formed, the client receives an empty
            // string.
            return Json(cachekey, JsonRequestBehavior.AllowGet);
        }

        public JsonResult CheckKey(string key, bool itemOnly = false)
        {
            // Starts true, so only a successful lookup that finds nothing reports false.
            bool isInCache = true;
            Notification oNotication = null;
            var oSession = SessionHelper.GetSessionInfo();
            // With itemOnly the client passes just the item id and the tenant suffix is added
            // here, matching the key made by StartTrackLotOrSerial.
            if (itemOnly) key = string.Format("{0}-{1}", key, oSession.TenantId);
            try
            {
                if (ctx.Cache[key] == null)
                {
                    isInCache = false;
                }
            }
            catch (Exception exp)
            {
                ApplicationLogger.Error(exp, exp.Message);
                oNotication = SessionHelper.GetNotification(exp, LayoutEnum.Public);
            }

            if (oNotication != null) return Json(oNotication, JsonRequestBehavior.AllowGet);
            return Json(isInCache, JsonRequestBehavior.AllowGet);
        }

        public JsonResult isUPCUnique(int itemId, string upc)
        {
            bool blnIsUnique = true;
            Notification oNotication = null;
            try
            {
                var service = new ItemService(SessionHelper.GetSessionInfo());
                blnIsUnique = service.IsUPCUnique(itemId, upc);
            }
            catch (Exception exp)
            {
                ApplicationLogger.Error(exp, exp.Message);
                oNotication = SessionHelper.GetNotification(exp, LayoutEnum.Public);
            }

            if (oNotication != null) return Json(oNotication, JsonRequestBehavior.AllowGet);
            return Json(blnIsUnique, JsonRequestBehavior.AllowGet);

        }

        public JsonResult getNexSeqNo(int groupId)
        {
            string strItemNumber = string.Empty;
            Notification oNotification = null;
            try
            {
                var service = new ItemService(SessionHelper.GetSessionInfo());
                // The service computes the next number per item group, and it is returned as a
                // plain JSON string.
                strItemNumber = service.GetNextItemNumber(groupId);
            }
            catch (Exception exp)
            {
                ApplicationLogger.Error(exp, exp.Message);
                oNotification = SessionHelper.GetNotification(exp, LayoutEnum.Public);
            }
            if (oNotification != null) return Json(oNotification, JsonRequestBehavior.AllowGet);
            return Json(strItemNumber, JsonRequestBehavior.AllowGet);
        }

        public ActionResult clone(int id)
        {
            Notification oNotication = null;
            ItemEditModel oModel = null;
            try
            {
                var itemService = new ItemService(SessionHelper.GetSessionInfo());
                var itemType = itemService.GetItemType(id);

                // The source item is loaded in full and then its identity is cleared: id 0, blank
                // names, and new integration and record-info objects. Saving the form therefore
                // creates a separate item, while CopyFromId keeps the link to the source.
                oModel = new ItemEditModel(itemType);
                oModel.LoadAll(id);
                oModel.CopyFromId = id;
                oModel.Data.Id = 0;
                oModel.Data.Name = string.Empty;
                oModel.Data.FullName = string.Empty;
                oModel.Data.IntegrationRef = new ExternalRef();
                oModel.Data.RecordInfo = new RecordInfoDetail();
            }
            catch (Exception exp)
            {
                ApplicationLogger.Error(exp, exp.Message);
                oNotication = SessionHelper.GetNotification(exp, LayoutEnum.Public);
            }
            if (oNotication != null) return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(oNotication) });
            // As in Add, style-group items go to the style controller rather than this edit view.
            if (oModel.Data.ItemGroupRef.Id == SystemConsts.StyleItemGroupId) return RedirectToAction("Add", "style");
            return View("Edit", oModel);
        }

        public JsonResult isTrackLotOrSerial(int itemId)
        {
            Notification oNotification = null;
            bool isTrackLotOrSerial = false;
            try
            {
                var service = new ItemHasQuantityService(SessionHelper.GetSessionInfo());
                isTrackLotOrSerial = service.IsTrackLotOrSerial(itemId);
            }
            catch (Exception exp)
            {
                ApplicationLogger.Error(exp, exp.Message);
                oNotification = SessionHelper.GetNotification(exp, LayoutEnum.Public);
                oNotification.Layout = LayoutEnum.None;
            }

            if (oNotification != null) return Json(oNotification, JsonRequestBehavior.AllowGet);
            return Json(isTrackLotOrSerial, JsonRequestBehavior.AllowGet);
        }

        public JsonResult CheckGroup(FormCollection frm)
        {
            Notification oNotification = null;
            bool isRelationAllowed = false;
            try
            {
                // The posted item field is only parsed. When parsing succeeds the answer is always
                // false, and a parse failure returns a notification.
                var jsonObj = JsonHelper.ToObject<object>(frm["item"]);
            }
            catch (Exception exp)
            {
                ApplicationLogger.Error(exp, exp.Message);
                oNotification = SessionHelper.GetNotification(exp, LayoutEnum.Public);
                oNotification.Layout = LayoutEnum.None;
            }

            if (oNotification != null) return Json(oNotification, JsonRequestBehavior.AllowGet);
            return Json(isRelationAllowed, JsonRequestBehavior.AllowGet);
        }

        public ActionResult ChangeGroup(string itemId, string OldGroupId, string newGroupId)
        {
            Notification oNotification = null;
            bool isRelationAllowed = false;
            try
            {
                var service = new ItemService(SessionHelper.GetSessionInfo());
                // The ids arrive as strings and are converted here. The service's result decides
                // between showing the item and the notification page.
                isRelationAllowed = service.ChangeGroup(Convert.ToInt32(itemId), Convert.ToInt32(OldGroupId), Convert.ToInt32(newGroupId));
            }
            catch (Exception exp)
            {
                ApplicationLogger.Error(exp, exp.Message);
                oNotification = SessionHelper.GetNotification(exp, LayoutEnum.Public);
                oNotification.Layout = LayoutEnum.None;
            }

            // A failure is returned as JSON even though the success paths are redirects.
            if (oNotification != null) return Json(oNotification, JsonRequestBehavior.AllowGet);
            return (isRelationAllowed) ? RedirectToAction("Details", "item", new { id = Convert.ToInt32(itemId) })
                                       : RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(oNotification) });
        }
    }
}
