/*
 * Serves the profile-list screens: a permission-checked index page, generic record editors chosen
 * by a record-type value, and AJAX endpoints for lookups, default-record handling and price-level
 * detail editing. Most actions share one pattern. The work runs in a try block, and any exception
 * is logged and turned into a Notification by SessionHelper. Page actions then redirect to the
 * notification controller, and JSON actions return the notification in place of their normal
 * result. Record-type actions first resolve a RecordTypeEnum, then get an editor model from
 * GenericModelHelper and call LoadData or SaveData on it. Nested try blocks keep a bad record type
 * apart from a failure inside the editor.
 */
using FenneNix;
using static FenneNix.Loggers;
using FenneNix.Resources;
using ELVODEX;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ELVODEX.Controllers
{
    /// <summary>
    /// Holds no fields, so each action builds its own services or editor models from the session
    /// data of the current request.
    /// </summary>
    public class profileController : Controller
    {
        /// <summary>
        /// Renders the profile-list page only for roles whose CanManageProfileLists is set. Any
        /// other role, or any failure while building the page model, ends in a redirect to the
        /// notification page.
        /// </summary>
        public ActionResult Index()
        {
            Notification notification = null;
            AppPageModel pageModel = null;
            try
            {
                // The page model is built first because its AppSession supplies the RoleId that
                // the permission check below needs.
                pageModel = new AppPageModel
                {
                    MenuId = MenuConst.PROFILE
                };

                if (!SessionHelper.GetRole(pageModel.AppSession.RoleId).CanManageProfileLists)
                {
                    // The access error is thrown rather than returned so that the shared catch
                    // logs it and converts it the same way as any other failure.
                    throw new Exception(string.Format(ValidationErrors.UserAccess_View, Resources.MiscLabels.ProfileLists));
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex);
            }

            if (notification != null)
            {
                // SaveNotificationInSession returns the key under which the notification was
                // stored, and the notification controller receives that key as its id.
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notification) });
            }

            return View(pageModel);


        }


        /// <summary>
        /// Opens the editor for the record type named by rectype and the record id; id defaults to
        /// 0 when the request does not supply it. The editor is resolved before the permission
        /// check, so an unknown rectype fails first and is reported through the same notification
        /// redirect as a denied user.
        /// </summary>
        [HttpGet]
        public ActionResult e(string rectype, int id = 0)
        {
            IGenericEditor editorModel = null;
            Notification notification = null;

            try
            {

                editorModel = GenericModelHelper.GetEditorModel(DataServiceHelper.GetRecordType(rectype));
                if (!SessionHelper.GetRole(SessionHelper.GetSessionInfo().RoleId).CanManageProfileLists)
                {
                    throw new Exception(string.Format(ValidationErrors.UserAccess_Edit, Resources.MiscLabels.ProfileLists));
                }
                editorModel.LoadLookupLists();
                // Set through reflection on the editor's runtime type. If that type has no public
                // HideSideMenu property, GetProperty returns null, the SetValue call throws, and
                // the catch turns it into a notification.
                editorModel.GetType().GetProperty("HideSideMenu").SetValue(editorModel, true);
                editorModel.LoadData(id);


            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex);
                // Editor errors get LayoutEnum.None, unlike the Index action, which leaves the
                // layout as GetNotification set it.
                notification.Layout = LayoutEnum.None;
            }
            if (notification != null)
            {
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notification) });
            }
            return View(editorModel);

        }
        /// <summary>
        /// Saves the posted form through the editor for rectype, then follows post-redirect-get
        /// back to the GET editor. The id argument is replaced by the value SaveData returns, so
        /// the redirect opens the record that was just saved.
        /// </summary>
        [HttpPost]

        public ActionResult e(string rectype, int id, FormCollection formCollection)
        {
            Notification notification = null;
            try
            {
                // Resolved outside the inner try. A failure here skips the inner catch and reaches
                // the outer one, which reports InvalidRecordType instead of the underlying
                // message.
                var recordType = DataServiceHelper.GetRecordType(rectype);
                try
                {
                    if (!SessionHelper.GetRole(SessionHelper.GetSessionInfo().RoleId).CanManageProfileLists)
                    {
                        throw new Exception(string.Format(ValidationErrors.UserAccess_Edit, Resources.MiscLabels.ProfileLists));
                    }
                    id = GenericModelHelper.GetEditorModel(recordType).SaveData(formCollection);
                }
                catch (Exception ex)
                {
                    // Permission and save errors keep their own message here; only the outer catch
                    // writes to the application log.
                    notification = SessionHelper.GetNotification(ex);
                    notification.Layout = LayoutEnum.None;
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(new Exception(ValidationErrors.InvalidRecordType));
            }

            if (notification != null)
            {
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notification) });
            }


            return RedirectToAction("e", new { rectype = rectype, id = id });
        }

        /// <summary>
        /// Returns an editor's Data as JSON for the numeric record type and id, or a notification
        /// on failure. editorModel is dynamic, so Data, IsDefault and AppSession are bound at run
        /// time against the concrete editor.
        /// </summary>
        public JsonResult g(int type, int id)
        {
            dynamic editorModel = null;
            FenneNix.RecordTypeEnum recordTypeEnum;
            Notification notification = null;

            try
            {
                recordTypeEnum = DataServiceHelper.GetRecordType(type);
                try
                {
                    editorModel = GenericModelHelper.GetEditorModel(recordTypeEnum);

                    editorModel.LoadData(id);
                    // Only a new record (id 0) gets its default flag prepared, and only when its
                    // data type has an IsDefault property.
                    if (id == 0)
                    {
                        // validate if the user doesnt exist a default

                        if (editorModel.Data.GetType().GetProperty("IsDefault") != null)
                        {
                            // First makes sure the stored records already have a default, then
                            // marks the new record as default only if there are no stored records.
                            // Example: with three stored records and none flagged, the first is
                            // flagged and saved, and the new record gets false because Count is 3.
                            // With an empty list nothing is saved and the new record gets true.
                            var list = GetList(recordTypeEnum, editorModel.AppSession);
                            SetList(list, editorModel.AppSession, recordTypeEnum);
                            editorModel.Data.IsDefault = list.Count == 0;

                        }


                    }

                }
                catch (Exception ex)
                {
                    notification = SessionHelper.GetNotification(ex);
                    notification.Layout = LayoutEnum.None;
                }

            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(new Exception(ValidationErrors.InvalidRecordType));
            }



            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            else
            {
                // Reached only when no notification was set, which means LoadData completed and
                // editorModel.Data exists.
                return Json(editorModel.Data, JsonRequestBehavior.AllowGet);
            }


        }

        /// <summary>
        /// Returns the record-type service's List() typed as object, so callers treat the result
        /// dynamically, reading Count, indexing it and reading IsDefault. A new service is created
        /// on every call.
        /// </summary>
        public object GetList(RecordTypeEnum rType, SessionInfo _session)
        {

            var service = DataServiceHelper.GetService(rType, _session);
            return service.List();

        }

        /// <summary>
        /// Makes sure at least one record in list is flagged as default. It scans for any item
        /// whose IsDefault equals true. If none is found and the list is not empty, only the first
        /// item is flagged and saved through a service built from the same session and record type.
        /// An empty list is left untouched.
        /// </summary>
        public void SetList(dynamic list, SessionInfo _session, RecordTypeEnum rType)
        {
            var service = DataServiceHelper.GetService(rType, _session);



            bool defaultIsAlreadySet = false;
            foreach (var item in list)
            {
                // The explicit comparison with true also accepts a nullable IsDefault; a null
                // value counts as not default.
                if (item.IsDefault == true)
                {
                    defaultIsAlreadySet = true;
                    break;
                }

            }

            if (!defaultIsAlreadySet && list.Count > 0)
            {
                list[0].IsDefault = true;
                service.Save(list[0]);
            }
        }
        /// <summary>
        /// Returns JSON true when no stored record other than id is flagged as default, and also
        /// when no records exist. It returns false when another record already holds the default or
        /// when the record type has no IsDefault property. Any failure returns an InvalidRecordType
        /// notification instead.
        /// </summary>
        public JsonResult GetAlertForIsDefault(int recordType, int id)
        {
            Notification notification = null;
            dynamic editorModel = null;
            bool message = true;


            try
            {


                var recordTypeEnum = DataServiceHelper.GetRecordType(recordType);
                editorModel = GenericModelHelper.GetEditorModel(recordTypeEnum);
                // Loads an empty record only to get a Data instance whose type can be probed for
                // IsDefault, plus the AppSession for the list service.
                editorModel.LoadData(0);
                if (editorModel.Data.GetType().GetProperty("IsDefault") != null)
                {
                    var list = GetList(recordTypeEnum, editorModel.AppSession);
                    foreach (var item in list)
                    {
                        // The record being edited is excluded by Id, so a record that is itself
                        // the current default still yields true.
                        if (item.IsDefault && item.Id != id)
                        {
                            message = false;
                            break;
                        }
                    }


                    if (list.Count == 0)
                    {
                        message = true;
                    }


                }
                else
                {
                    message = false;
                }

            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                // Every failure here, including a failed data load, is reported as
                // InvalidRecordType.
                notification = SessionHelper.GetNotification(new Exception(ValidationErrors.InvalidRecordType));
            }
            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            else
            {
                return Json(message, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// AJAX save for any record type. It reads recordTypeId and Id from the form, saves through
        /// the matching editor and always returns a notification. On success the notification
        /// carries the new id, the rounded modification time and the editor's SpecialMessage.
        /// </summary>
        public JsonResult s(FormCollection formCollection)
        {
            dynamic editorModel = null;
            FenneNix.RecordTypeEnum recordTypeEnum;
            Notification notification = null;
            int id = 0;

            try
            {
                // A missing form key gives null, which Convert.ToInt32 turns into 0. Non-numeric
                // text throws FormatException into the outer catch and is reported as
                // InvalidRecordType.
                var type = Convert.ToInt32(formCollection["recordTypeId"]);
                // idrecord is never used after parsing, but a non-numeric Id still sends the
                // request to the outer catch.
                var idrecord = Convert.ToInt32(formCollection["Id"]);

                recordTypeEnum = DataServiceHelper.GetRecordType(type);
                try
                {
                    editorModel = GenericModelHelper.GetEditorModel(recordTypeEnum);
                    id = editorModel.SaveData(formCollection);
                }
                catch (Exception ex)
                {
                    ApplicationLogger.Error(ex, ex.Message);
                    notification = SessionHelper.GetNotification(ex);
                    notification.Layout = LayoutEnum.None;
                }

            }
            catch (Exception ex)
            {

                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(new Exception(ValidationErrors.InvalidRecordType));
            }

            if (notification == null)
            {
                // The success text travels through GetNotification by wrapping the RecordUpdated
                // resource in an Exception, the same path the error notifications use.
                notification = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.RecordUpdated));
                notification.NewId = id;

                // editorModel is set whenever notification is still null, because that means the
                // inner try ran to completion.
                if (editorModel.Data.RecordInfo != null && editorModel.Data.RecordInfo.ModifiedDate != null)
                {
                    // The modification time is rounded with DateTimeHelper.RoundUp to a one-minute
                    // step before GlobalizeHelper formats it for display.
                    var modifiedTime = DateTimeHelper.RoundUp(editorModel.Data.RecordInfo.ModifiedDate, TimeSpan.FromMinutes(1));
                    notification.AdditionalMessage = GlobalizeHelper.GetInternationFormatN(modifiedTime);
                }
                notification.SourcePath = editorModel.SpecialMessage;
            }

            return Json(notification, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Returns JSON true or false from ItemGroupService.IsInUse for the item group id, or a
        /// notification if the check fails.
        /// </summary>
        public JsonResult checkgroupinuse(int id)
        {
            var inUse = false;
            Notification notification = null;
            try
            {
                // The page model is built only to reach its AppSession for the service.
                var session = new AppPageModel(true, false);
                inUse = new ItemGroupService(session.AppSession).IsInUse(id);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }

            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            else
            {
                return Json(inUse, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Builds a dropdown list of accounts for type, headed by an empty option so that nothing
        /// is selected at first. Both Value and Text carry FullName, so the client gets names
        /// rather than ids. Data holds a string produced by ToJSON, so the response is JSON text
        /// that the client must parse a second time. JsonRequestBehavior stays at its default, so
        /// MVC serves this result only to non-GET requests.
        /// </summary>
        public ActionResult GetAccountsOfType(string type)
        {
            var accountService = new AccountService(SessionHelper.GetSessionInfo());
            var accounts = new List<SelectListItem> { new SelectListItem() { Text = "", Value = "" } };
            var records = accountService.GetAccountsByType(type).Select(record => new SelectListItem() { Value = record.FullName, Text = record.FullName });

            accounts.AddRange(records);

            var result = new JsonResult { Data = accounts.ToJSON() };
            return result;
        }



        /// <summary>
        /// Returns the upper-cased initials of name as serialized JSON text.
        /// </summary>
        public ActionResult GetInitialOfEmployee(string name)
        {
            var result = new JsonResult();
            string initials = getInitials(name);
            if (initials == " ")
            {
                initials = getInitials(name);
            }
            result.Data = initials.ToJSON();
            return result;
        }

        /// <summary>
        /// Split with a null separator array splits on any whitespace, and RemoveEmptyEntries drops
        /// the empty pieces that runs of spaces leave. The first character of each word is
        /// upper-cased and kept only if it is a letter or digit. Example: "  alpha -beta 9gamma"
        /// gives the words "alpha", "-beta" and "9gamma", then the characters A, - and 9, and the
        /// result "A9". A null name throws from Split.
        /// </summary>
        private static string getInitials(string name)
        {
            var initialLetters = from word in name.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
                                 select char.ToUpper(word[0]);
            var justLetters = from c in initialLetters
                              where char.IsWhiteSpace(c) || char.IsLetterOrDigit(c)
                              select c;
            string initials = new string(justLetters.ToArray());
            return initials;
        }

        public ActionResult SaveAttributes(GenericEditorModel<StyleAttribute> model)
        {

            var result = new JsonResult();
            return result;
        }

        /// <summary>
        /// Returns the customer types as Id/Text pairs, serialized to a JSON string inside the
        /// JsonResult.
        /// </summary>
        public ActionResult GetCustomerTypes()
        {
            var serv = new CustomerTypeService(SessionHelper.GetSessionInfo());
            var toReturn = serv.GetCustomerType().Select(record => new { Id = record.Id, Text = record.Name });
            var result = new JsonResult { Data = toReturn.ToJSON() };
            return result;
        }

        /// <summary>
        /// Returns the services of carrierId as Id, Text and Status objects, where Status comes
        /// from IsActive, serialized to a JSON string.
        /// </summary>
        public ActionResult GetServices(int carrierId)
        {
            var serv = new ShippingCarrierEstimatorServicesService(SessionHelper.GetSessionInfo());
            var toReturn = serv.GetServicesCarrier(carrierId).Select(record => new { Id = record.ID, Text = record.ServiceName, Status = record.IsActive });
            var result = new JsonResult { Data = toReturn.ToJSON() };
            return result;
        }

        /// <summary>
        /// Returns the full step list from StepService, serialized to a JSON string.
        /// </summary>
        public ActionResult GetStep()
        {
            var step = new StepService(SessionHelper.GetSessionInfo()).List();
            var result = new JsonResult { Data = step.ToJSON() };
            return result;
        }


        /// <summary>
        /// Checks whether display is unique for the record type, excluding record id.
        /// UniqueEntityException and any other exception are both returned as a notification with
        /// LayoutEnum.None.
        /// </summary>
        [HttpPost]
        public ActionResult ValidateUnique(string rectype, int id, string display)
        {
            Notification notification = null;

            try
            {
                GenericModelHelper.GetEditorModel(DataServiceHelper.GetRecordType(rectype)).ValidateUnique(display, id);
            }
            catch (UniqueEntityException ex)
            {
                notification = SessionHelper.GetNotification(ex);
                notification.Layout = LayoutEnum.None;
            }
            catch (Exception ex)
            {
                notification = SessionHelper.GetNotification(ex);
                notification.Layout = LayoutEnum.None;
            }

            if (notification == null)
            {
                // Success is signalled by a notification whose message is "valid" and whose Type
                // is SaveResult, which lets the caller tell it apart from an error notification.
                notification = SessionHelper.GetNotification(new Exception("valid"));
                notification.Type = NotificationTypeEnum.SaveResult;
            }
            return Json(notification, JsonRequestBehavior.AllowGet);
        }


        /// <summary>
        /// Renders the detail grid for a price level. The integer type becomes a
        /// PriceLevelTypeEnum, and PriceLevelService maps that to the detail record type. The
        /// matching list model is then set up as a JS grid under parentId and adjusted per price
        /// type. The view is chosen from the detail record type.
        /// </summary>
        public ActionResult GetPriceLevelDetails(int type, int parentId = 0)
        {
            INCList listModel = null;
            var recordType = RecordTypeEnum.PriceLevel;
            try
            {
                PriceLevelTypeEnum priceType = EnumHelper<PriceLevelTypeEnum>.ParseInt(type);
                recordType = new PriceLevelService(SessionHelper.GetSessionInfo()).GetDetailRecordType(priceType);

                listModel = ListModelHelper.GetListModel(recordType);
                listModel.LayoutType = LayoutTypeEnum.JSGrid;
                listModel.ParentId = parentId;
                listModel.LoadListParameters(false);
                // Rows are loaded only for a stored parent; with parentId 0 the grid gets its
                // columns and parameters but no data.
                if (parentId > 0)
                {
                    listModel.LoadListData();
                }

                ViewBag.PriceLevelType = priceType;
                if (priceType == PriceLevelTypeEnum.Discount)
                {
                    // Discount grids drop the NewPrice column.
                    listModel.Columns.RemoveAll(i => i.PropertyName.Equals("NewPrice"));
                }
                if (priceType == PriceLevelTypeEnum.Volume)
                {
                    // Volume rates are scaled from fractions to percentages for display, for
                    // example 0.05 becomes 5. If the list model is not an
                    // NCListModel<PriceLevelDetailVolume>, the as cast gives null and the loop
                    // throws into the catch.
                    foreach (var i in (listModel as NCListModel<PriceLevelDetailVolume>).List)
                    {
                        i.Rate *= 100;
                    }
                }
                if (priceType == PriceLevelTypeEnum.WideMarkup)
                {
                    // Wide-markup details get a dropdown of active price levels whose type is one
                    // of the seven types in this array.
                    int[] priceTypeArray = new int[] { (int)PriceLevelTypeEnum.Customer, (int)PriceLevelTypeEnum.Job, (int)PriceLevelTypeEnum.Location, (int)PriceLevelTypeEnum.PriceLevel, (int)PriceLevelTypeEnum.Discount, (int)PriceLevelTypeEnum.WideMarkup, (int)PriceLevelTypeEnum.SubPriceGroup };
                    PriceLevelService plService = new PriceLevelService(SessionHelper.GetSessionInfo());
                    ViewBag.priceList = plService.List().Where(x => x.IsActive && priceTypeArray.Contains(x.TypeRef.Id)).Select(p => new SelectListItem { Text = p.Name, Value = p.Id.ToString() });
                }
                if (priceType == PriceLevelTypeEnum.SubPriceGroup)
                {
                    PriceLevelService plService = new PriceLevelService(SessionHelper.GetSessionInfo());
                    // Sub-price-group details may only pick from active Discount price levels.
                    ViewBag.priceList = plService.List().Where(x => x.IsActive && x.TypeRef.Id == (int)PriceLevelTypeEnum.Discount).Select(p => new SelectListItem { Text = p.Name, Value = p.Id.ToString() });
                }
            }
            catch (Exception ex)
            {

                ApplicationLogger.Error(ex, ex.Message);
                SessionHelper.GetNotification(ex, LayoutEnum.None)
                    ;

            }
            // If the failure came before the service call, recordType is still PriceLevel, so the
            // default branch is taken with whatever listModel holds.
            switch (recordType)
            {
                case RecordTypeEnum.PriceLevelDetailItemGroup:
                    return View("~/Views/profile/priceLevelTypes/_priceLevelGroupItem.cshtml", listModel);
                case RecordTypeEnum.PriceLevelDetailItemPrice:
                case RecordTypeEnum.PriceLevelDetailItemPercent:
                    return View("~/Views/profile/priceLevelTypes/_priceLevelItemTypes.cshtml", listModel);
                case RecordTypeEnum.PriceLevelDetailPriceLevel:
                    return PartialView("~/Views/profile/priceLevelTypes/_priceLevelPricingGroupStackedType.cshtml", listModel);
                case RecordTypeEnum.PriceLevelDetailVolume:
                    return PartialView("~/Views/profile/priceLevelTypes/_priceLevelVolumTypes.cshtml", listModel);
                default:
                    return PartialView("", listModel);
            }


        }


        /// <summary>
        /// Adds item id to the price-level detail under parentId, with the parent's type parsed
        /// from priceLevelTypeId, and returns the model's Data as JSON. An unparseable type id
        /// throws inside the try and comes back as a notification.
        /// </summary>
        public JsonResult AddItemToDetail(int id, int priceLevelTypeId, int parentId)
        {
            AddPriceLevelDetailModel result = null;
            Notification notification = null;
            try
            {
                result = new AddPriceLevelDetailModel();
                result.ParentType = EnumHelper<PriceLevelTypeEnum>.ParseInt(priceLevelTypeId);
                result.ParentId = parentId;
                result.Add(id);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex);
            }

            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            else
            {
                return Json(result.Data, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Saves a batch of item ids as details of parentId and returns the count from Save as the
        /// message of a SaveResult notification. parentId 0 is rejected first, because the message
        /// requires the price level to be saved before items are added.
        /// </summary>
        public JsonResult SaveItemsToDetail(List<int> ids, int priceLevelTypeId, int parentId)
        {
            Notification notification = null;
            try
            {
                if (parentId == 0)
                {
                    throw new Exception(Resources.UIMsgs.SavePriceLevelBeforeAddingItems);
                }
                AddPriceLevelDetailModel result = new AddPriceLevelDetailModel
                {
                    ParentId = parentId,
                    ParentType = EnumHelper<PriceLevelTypeEnum>.ParseInt(priceLevelTypeId)
                };
                var count = result.Save(ids);

                notification = new Notification() { Message = count.ToString(), Type = NotificationTypeEnum.SaveResult };
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex);

            }

            return Json(notification, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// d is the detail id that GetPriceLevelDetailId returns for this item and parent. It is
        /// looked up before ParentId is assigned and then passed to Add together with both ids.
        /// </summary>
        public JsonResult AddIItemGroupPriceDetail(int id, int parentId)
        {
            AddPriceLevelDetailItemGroup result = null;
            Notification notification = null;
            try
            {
                result = new AddPriceLevelDetailItemGroup();
                var d = result.GetPriceLevelDetailId(id, parentId);
                result.ParentId = parentId;
                result.Add(id, parentId, d);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex);
            }

            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            else
            {
                return Json(result.Data, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Resolves filtertype to a record type, asks the model for the item ids matching filterIds
        /// under that type, and saves those ids as details of parentId. The count from Save comes
        /// back in a SaveResult notification.
        /// </summary>
        public JsonResult AddMultiplesItemsByFilter(int priceLevelTypeId, int parentId, string filtertype, int[] filterIds)
        {
            Notification notification = null;
            try
            {
                AddPriceLevelDetailModel addPriceLevelDetailModel = new AddPriceLevelDetailModel
                {
                    ParentId = parentId,
                    ParentType = EnumHelper<PriceLevelTypeEnum>.ParseInt(priceLevelTypeId)
                };
                RecordTypeEnum filterRecordType = DataServiceHelper.GetRecordType(filtertype);
                var ids = addPriceLevelDetailModel.GetItemIds(filterRecordType, filterIds);
                var count = addPriceLevelDetailModel.Save(ids);

                notification = new Notification() { Message = count.ToString(), Type = NotificationTypeEnum.SaveResult };
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex);

            }

            return Json(notification, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Saves a single price-level detail from the posted form and returns the saved
        /// PriceLevelDetail, or a notification on failure.
        /// </summary>
        public JsonResult SaveItemToDetail(FormCollection formCollection)
        {
            Notification notification = null;
            FenneNix.PriceLevelDetail o = null;
            try
            {


                AddPriceLevelDetailModel result = new AddPriceLevelDetailModel();
                o = result.Save(formCollection);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }
            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            else
            {
                return Json(o, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Deserializes data into an AdjustPriceLevelDetailsModel and saves the adjustments only if
        /// IsValid passes. An invalid model is turned into a thrown message so that the catch
        /// returns it as a notification. Success returns a notification titled "Success".
        /// </summary>
        public JsonResult AdjustPriceLevelDetails(string data)
        {
            Notification notification = null;
            try
            {
                var model = JsonHelper.ToObjectAuto<AdjustPriceLevelDetailsModel>(data);

                if (model.IsValid())
                {
                    model.SaveAdjustments();
                    notification = new Notification()
                    {
                        Title = "Success"
                    };
                }
                else
                {
                    throw new Exception("Please update all fields correctly.");
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }

            return Json(notification, JsonRequestBehavior.AllowGet);
        }


        /// <summary>
        /// Saves a price-level-type detail from the posted form and returns the saved
        /// PriceLevelDetail, or a notification on failure.
        /// </summary>
        public JsonResult SavePriceDetailPriceLevel(FormCollection formCollection)
        {
            Notification notification = null;
            FenneNix.PriceLevelDetail o = null;
            try
            {
                PriceLevelDetailPriceLevelModel result = new PriceLevelDetailPriceLevelModel();
                o = result.Save(formCollection);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.None);

            }
            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            else
            {
                return Json(o, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Sets or clears the price level on the inventory items in listItems with one UPDATE.
        /// action 1 assigns priceLevelId, and any other value sets the column to null.
        /// </summary>
        public JsonResult ApplyVolumenDiscount(List<int> listItems, int priceLevelId, int action)
        {
            // The connection is obtained before the try so that the finally block can hand it to
            // HandleCloseConnection after success or failure.
            var conn = SessionHelper.GetSessionInfo().GetDBContext();
            Notification notification = null;
            try
            {
                // Example: listItems [3, 8], priceLevelId 12 and action 1 give "update
                // ItemInventory set PriceLevelID = 12 where NCItemInventoryID in (3,8)". An empty
                // list gives "in ()", which is not valid SQL, so the error comes back as a
                // notification.
                var sqlcommand = "update ItemInventory set PriceLevelID = " + (action == 1 ? priceLevelId.ToString() : "null") + " where NCItemInventoryID in (" + string.Join(",", listItems) + ")";
                conn.ExecNonQuery(sqlcommand);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.None);

            }
            finally
            {
                DBFunc.HandleCloseConnection(conn);
            }

            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            else
            {
                return Json(true, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Passes the ordered id array to the model's Reorder. On success the notification is still
        /// null; MVC's JsonResult writes nothing for null data, so the response body is empty.
        /// </summary>
        public JsonResult ReorderPriceLevels(int[] data)
        {
            Notification notification = null;
            try
            {
                PriceLevelDetailPriceLevelModel result = new PriceLevelDetailPriceLevelModel();
                result.Reorder(data);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.None);

            }
            return Json(notification, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Loads the item-percent detail id and works out its Rate as a fraction from a target
        /// price or a percentage. The result is returned as JSON; nothing here saves it.
        /// </summary>
        public JsonResult GetItemMarkupValues(int id, decimal price, decimal rate)
        {
            Notification notification = null;

            PriceLevelDetailItemPercent plDetailItemPercent = null;
            try
            {

                var plService = new PriceLevelDetailItemPercentService(SessionHelper.GetSessionInfo());
                plDetailItemPercent = plService.Load(id);
                if (price != 0)
                {
                    // Markup over standard cost. Example: StdCost 80 and price 100 give (20 * 100
                    // / 80) / 100 = 0.25. A StdCost of 0 throws DivideByZeroException on decimal,
                    // which becomes a notification.
                    plDetailItemPercent.Rate = ((price - plDetailItemPercent.StdCost) * 100 / plDetailItemPercent.StdCost) / 100;


                }
                else if (rate != 0)
                {
                    // Used only when price is 0; rate 25 becomes 0.25. When both are 0, the stored
                    // Rate is returned unchanged.
                    plDetailItemPercent.Rate = rate / 100;
                }

            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }

            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            else
            {
                return Json(plDetailItemPercent, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Loads the item-group detail id and, when rate is not 0, replaces its Rate with rate /
        /// 100, so 15 becomes 0.15. The detail is returned as JSON without being saved.
        /// </summary>
        public JsonResult GetDiscountItemValues(int id, decimal rate)
        {
            Notification notification = null;

            PriceLevelDetailItemGroup plDetailItemGroup = null;
            try
            {

                var serv = new PriceLevelDetailItemGroupService(SessionHelper.GetSessionInfo());
                plDetailItemGroup = serv.Load(id);
                if (rate != 0)
                {
                    plDetailItemGroup.Rate = rate / 100;
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }

            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            else
            {
                return Json(plDetailItemGroup, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Saves an item-group detail from the posted form and returns the saved PriceLevelDetail,
        /// or a notification on failure.
        /// </summary>
        public JsonResult SaveGroupItemToDetail(FormCollection formCollection)
        {
            Notification notification = null;
            FenneNix.PriceLevelDetail o = null;
            try
            {
                AddPriceLevelDetailItemGroup result = new AddPriceLevelDetailItemGroup();
                o = result.Save(formCollection);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.None);

            }
            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            else
            {
                return Json(o, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Returns as JSON the PriceLevel that GetPriceLevelOfType yields for the integer type, or
        /// a notification if the lookup throws.
        /// </summary>
        public JsonResult CheckIfWideMarkup(int type)
        {
            Notification notification = null;
            FenneNix.PriceLevel o = null;
            try
            {
                o = new PriceLevelService(SessionHelper.GetSessionInfo()).GetPriceLevelOfType(type);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.None);
            }

            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            else
            {
                return Json(o, JsonRequestBehavior.AllowGet);
            }


        }
        /// <summary>
        /// Renders the unit-of-measure editor as a partial for a new record (LoadData(0)), with
        /// ViewBag.IsForPopup set. If creation or loading fails, the error is logged and the
        /// partial is still rendered with whatever editorModel holds.
        /// </summary>
        [HttpGet]
        public ActionResult UOM()
        {
            IGenericEditor editorModel = null;


            try
            {
                editorModel = GenericModelHelper.GetEditorModel(RecordTypeEnum.UOM);

                editorModel.LoadData(0);
                ViewBag.IsForPopup = true;

            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                SessionHelper.GetNotification(ex, LayoutEnum.None);

            }

            return PartialView(editorModel);
        }
        /// <summary>
        /// Returns two lists of sales taxes, each serialized to its own JSON string. taxlookup
        /// holds Id/Name options for active taxes of type Single only. itemsalestax holds the full
        /// unfiltered list.
        /// </summary>
        public JsonResult UpdatetaxLookupsAndSalesTaxList()
        {
            Notification notification = null;
            IEnumerable<SelectListItem> lookup = null;
            IList<ItemSalesTax> list = null;
            try
            {
                List<FenneNix.FilterField> FilterFields = new List<FenneNix.FilterField>();

                // Both filters are hidden, so they narrow the query without appearing in any
                // filter UI. IsActive is matched as a yes/no value "1", and Type as the integer of
                // ItemSalesTaxTypeEnum.Single.
                FilterFields.Add(new FilterField() { IsHidden = true, PropertyName = "IsActive", FilterValueArray = "1", FieldType = DataTypeEnum.ncYesNo });
                FilterFields.Add(new FilterField() { IsHidden = true, PropertyName = "Type", FilterValueArray = ((int)ItemSalesTaxTypeEnum.Single).ToString(), FieldType = DataTypeEnum.ncInt });

                var serv = new ItemSalesTaxService(SessionHelper.GetSessionInfo());
                lookup = serv.List(FilterFields).Select(i => new SelectListItem { Text = i.Name, Value = i.Id.ToString() });
                list = serv.List();

            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.None);

            }

            if (notification != null)
            {
                return Json(notification, JsonRequestBehavior.AllowGet);
            }
            else
            {
                // Each property holds JSON text rather than an object, so the client must parse
                // taxlookup and itemsalestax separately after reading the response.
                var return_ = new { taxlookup = JsonHelper.ToJSON(lookup), itemsalestax = JsonHelper.ToJSON(list) };

                return Json(return_, JsonRequestBehavior.AllowGet);
            }

        }

        /// <summary>
        /// Renders the test view with a new PublicPageModel.
        /// </summary>
        public ActionResult test()
        {
            PublicPageModel pageModel = new PublicPageModel();
            return View(pageModel);
        }



    }
}
