/*
 * Serves the address records attached to a parent record: a partial list, a partial edit form, a
 * save post, JSON data loads and a delete. ChildList, Edit, Data and deleteRecord turn the
 * parent's type number into an address record type with the same rule, so recruiting requests,
 * vendors and all other parents each get their own address type. Every action catches its own
 * exceptions and logs them to the application logger. On failure it sends a Notification in place
 * of the normal result, as a partial view or as JSON, so callers must handle both shapes.
 */
using FenneNix;
using FenneNix.Resources;
using System;
using System.Web.Mvc;

namespace ELVODEX.Controllers
{
    public class addressController : Controller
    {
        /// <summary>
        /// Builds the minimal-layout address list shown inside a parent record's page; nameId is
        /// the parent's id and becomes the list's ParentId.
        /// </summary>
        public PartialViewResult ChildList(int parentType, int nameId)
        {
            INCList model = null;
            RecordTypeEnum type;
            Notification notice = null;

            try
            {
                // A failure here reaches only the outer handler, which swaps the real message for
                // the invalid record type error; failures later in the inner block keep their own
                // message.
                var parentRecordType = DataServiceHelper.GetRecordType(parentType);

                // Example: a vendor parent maps to VendorAddress, a recruiting request to
                // RecruitingRequestAddress, and any other parent type to CustomerAddress.
                if (parentRecordType == RecordTypeEnum.RecruitingRequest)
                {
                    type = RecordTypeEnum.RecruitingRequestAddress;
                }
                else
                {
                    type = parentRecordType == RecordTypeEnum.Vendor ? RecordTypeEnum.VendorAddress : RecordTypeEnum.CustomerAddress;
                }

                try
                {
                    model = ListModelHelper.GetListModel(type);
                    model.ParentId = nameId;
                    model.ParentType = parentRecordType;
                    model.LayoutType = LayoutTypeEnum.Minimal;

                    // ParentId, ParentType, layout and list parameters are all set before
                    // LoadListData runs as the last step of this block.
                    model.LoadListParameters(false);
                    // The current session's role decides which left-nav links appear; a role with
                    // neither Create nor Attach rights on the address type gets a list with no
                    // action links.
                    var role = SessionHelper.GetRole(SessionHelper.GetSessionInfo().RoleId);
                    LinkInfo link;
                    if (role.GetHasRight(type, RoleRightsEnum.Create))
                    {
                        link = new LinkInfo();
                        link.Placement = LinkInfoPlacementEnum.LeftNav;
                        link.Type = LinkInfoTypeEnum.Add;
                        // The route carries id 0 with the parent's type number and id, so the Edit
                        // action below can rebuild the same address type from them.
                        link.Routing = new RouteInfo() { Controller = "address", Action = "Edit", RouteValues = new { parentType = (int)parentRecordType, nameId = nameId, id = 0 } };
                        model.Links.Add(link);
                    }
                    if (role.GetHasRight(type, RoleRightsEnum.Attach))
                    {
                        link = new LinkInfo();
                        link.Placement = LinkInfoPlacementEnum.LeftNav;
                        link.Type = LinkInfoTypeEnum.Attach;
                        link.Routing = new RouteInfo() { Controller = "address", Action = "Edit", RouteValues = new { parentType = (int)parentRecordType, nameId = nameId, id = 0 } };
                        model.Links.Add(link);
                    }
                    model.LoadListData();
                }
                catch (Exception ex)
                {
                    Loggers.ApplicationLogger.Error(ex, ex.Message);
                    notice = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                    notice.Layout = LayoutEnum.None;
                }
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(new Exception(ValidationErrors.InvalidRecordType), LayoutEnum.Public);
                notice.Layout = LayoutEnum.None;
            }

            // When any step failed, the notification partial replaces the list, even if the model
            // was partly built.
            if (notice != null)
            {
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel() { Notice = notice });
            }

            return PartialView("~/Views/Shared/_ChildList.cshtml", model);
        }

        /// <summary>
        /// Returns the address edit form as a partial view named after this action; LoadAll takes
        /// the address id and nameId ties the form to the parent.
        /// </summary>
        public PartialViewResult Edit(int parentType, int nameId, int id)
        {
            SavedAddressEditModel model = null;
            RecordTypeEnum type;
            Notification notice = null;

            try
            {
                // Same parent-to-address type mapping as ChildList.
                if (DataServiceHelper.GetRecordType(parentType) == RecordTypeEnum.RecruitingRequest)
                {
                    type = RecordTypeEnum.RecruitingRequestAddress;
                }
                else
                {
                    type = DataServiceHelper.GetRecordType(parentType) == RecordTypeEnum.Vendor ? RecordTypeEnum.VendorAddress : RecordTypeEnum.CustomerAddress;
                }

                model = new SavedAddressEditModel(type);
                
                model.NameId = nameId;
                model.LoadAll(id);
                model.PageTitle = Resources.MiscLabels.AddressEditor;
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                // Here the notice is built straight from the exception message, without going
                // through SessionHelper as the other actions do.
                notice = new Notification() { Message = ex.Message, Layout = LayoutEnum.None };
            }

            if (notice != null)
            {
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel() { Notice = notice });
            }

            return PartialView(model);
        }

        /// <summary>
        /// Saves a posted address form; the address record type comes from the form's recordTypeId
        /// field, not from a parent type mapping.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult Save(FormCollection formCollection)
        {
            Notification notice = null;
            int recordId = 0;
            try
            {
                // A missing recordTypeId field reads as null, which Convert.ToInt32 turns into 0;
                // a non-numeric value throws FormatException, which the catch below handles.
                recordId = new SavedAddressEditModel(DataServiceHelper.GetRecordType(Convert.ToInt32(formCollection["recordTypeId"]))).SaveData(formCollection);
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }

            // On success the reply is still a Notification, carrying the updated message and the
            // saved record's id in NewId; on failure NewId is not set here and recordId stays 0.
            if (notice == null)
            {
                notice = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.RecordUpdated), LayoutEnum.Public);
                notice.NewId = recordId;
            }

            return Json(notice, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Returns the address data as JSON for id, which defaults to 0; on error the same endpoint
        /// returns the Notification instead, so the client must tell the two apart.
        /// </summary>
        public JsonResult Data(int parentType, int nameId, int id = 0)
        {
            SavedAddressEditModel model = null;
            RecordTypeEnum type;
            Notification notice = null;

            try
            {
                if (DataServiceHelper.GetRecordType(parentType) == RecordTypeEnum.RecruitingRequest)
                {
                    type = RecordTypeEnum.RecruitingRequestAddress;
                }
                else
                {
                    type = DataServiceHelper.GetRecordType(parentType) == RecordTypeEnum.Vendor ? RecordTypeEnum.VendorAddress : RecordTypeEnum.CustomerAddress;
                }

                model = new SavedAddressEditModel(type);

                model.NameId = nameId;
                model.LoadData(id);
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notice.Layout = LayoutEnum.None;
            } 

            if (notice != null)
            {
                return Json(notice, JsonRequestBehavior.AllowGet);
            }

            return Json(model.Data, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Deletes address id under parent nameId and always answers with a JSON notification,
        /// typed SaveResult only on success.
        /// </summary>
        public JsonResult deleteRecord(int parentType, int nameId, int id)
        {
            Notification notice = null;
            AppPageModel appModel = null;

            try
            {
                appModel = new AppPageModel(true, false);

                RecordTypeEnum type;
                if (DataServiceHelper.GetRecordType(parentType) == RecordTypeEnum.RecruitingRequest)
                {
                    type = RecordTypeEnum.RecruitingRequestAddress;
                }
                else
                {
                    type = DataServiceHelper.GetRecordType(parentType) == RecordTypeEnum.Vendor ? RecordTypeEnum.VendorAddress : RecordTypeEnum.CustomerAddress;
                }
                // The service is dynamic, so Delete(nameId, id) is bound at run time; a service
                // without such a method raises a binder exception, which the general catch
                // handles.
                dynamic service = DataServiceHelper.GetService(type, appModel.AppSession);
                service.Delete(nameId, id);

                notice = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.RecordDeleted), LayoutEnum.Public);
                notice.Type = NotificationTypeEnum.SaveResult;
                notice.Layout = LayoutEnum.None;
            }
            catch (ParentComplexEntityException ex)
            {
                // This handler must stay ahead of the general Exception catch, since C# rejects a
                // specific catch placed after a more general one.
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notice.Layout = LayoutEnum.None;
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notice.Layout = LayoutEnum.None;
            }

            return Json(notice, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Loads the primary address of record id; recordType is taken as given from the request
        /// and used for both the model and the lookup, with no parent mapping.
        /// </summary>
        public JsonResult LoadPrimaryAddress(int id, RecordTypeEnum recordType)
        {
            Notification notice = null;
            SavedAddressEditModel model = null;

            try
            {
                model = new SavedAddressEditModel(recordType);
                model.LoadPrimaryAddress(id, recordType);
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notice = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                notice.Layout = LayoutEnum.None;
            }

            if (notice != null)
            {
                return Json(notice, JsonRequestBehavior.AllowGet);
            }

            return Json(model.Data, JsonRequestBehavior.AllowGet);
        }
    }
}
