/*
 * Serves the item-vendor link records that appear as a child list under either a vendor or an
 * item: partial views for the list and the editor, the record as JSON for client-side editing, and
 * a form post that saves it. Each action builds a list or edit model and loads it inside a try
 * block. On any exception it logs the error and returns a notification in place of the normal
 * result, so a caller gets either the expected content or a notification.
 */
using System;
using System.Web;
using System.Web.Mvc;
using FenneNix;

namespace ELVODEX.Controllers
{
    public class itemvendorController : Controller
    {
        /// <summary>
        /// Renders the ItemVendor rows belonging to one parent record; nameId is the parent's id,
        /// and parentType defaults to a vendor entity when the caller omits it.
        /// </summary>
        public PartialViewResult ChildList(int nameId, int parentType = (int)RecordTypeEnum.VendorNameEntity)
        {
            INCList ncList = null;
            RecordTypeEnum childType = RecordTypeEnum.ItemVendor;
            Notification notice = null;

            try
            {
                // The parent id and type are set before LoadListParameters and LoadListData run,
                // so the load calls can use them to filter rows to this parent.
                ncList = ListModelHelper.GetListModel(childType);
                ncList.ParentId = nameId;
                ncList.ParentType = (RecordTypeEnum) parentType;
                ncList.LayoutType = LayoutTypeEnum.Default1;
                ncList.LoadListParameters(false);               
                ncList.LoadListData();
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                // Any failure from model creation or loading ends here; the notification carries
                // only the exception message.
                notice = new Notification() {Message = ex.Message, Layout = LayoutEnum.None};
            }

            //return what we have. That way the child list shows but with an error message
            if (notice != null)
            {
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel() { Notice = notice });
            }

            return PartialView("~/Views/Shared/_ChildList.cshtml", ncList);
        }

        /// <summary>
        /// Editor partial for one link; an id of 0 means a new record, which gets the parent
        /// pre-filled so the form opens already attached.
        /// </summary>
        public PartialViewResult Edit(int parentType, int nameId, int id)
        {
            ItemVendorEditModel editModel = null;
            Notification notice = null;
            try
            {
                editModel = new ItemVendorEditModel
                {
                    ParentId = nameId, ParentType = (RecordTypeEnum)parentType
                };
                editModel.LoadAll(id);
                if (id == 0)
                {
                    // Only a vendor parent fills VendorRef; any other parentType value is treated
                    // as an item parent, e.g. parentType = Item with nameId = 42 gives ItemRef.Id
                    // = 42.
                    if (parentType == (int)RecordTypeEnum.VendorNameEntity)
                    {
                        editModel.Data.VendorRef.Id = nameId;
                    }                    
                    else
                    {
                        editModel.Data.ItemRef.Id = nameId;
                    }
                }
                editModel.PageTitle = Resources.MiscLabels.VendorItems;
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notice = new Notification () {Message = ex.Message, Layout = LayoutEnum.None};
            }

            //return what we have. That way the child list shows but with an error message
            if (notice != null)
            {
                return PartialView("~/Views/notification/Index.cshtml", new NotificationModel() { Notice = notice });
            }

            // With no explicit view name, MVC resolves the view from the action name, so this
            // renders the Edit view for this controller.
            return PartialView(editModel);
        }

        /// <summary>
        /// JSON counterpart of Edit: uses LoadData instead of LoadAll, sets no page title, and
        /// returns only the Data object rather than the whole model.
        /// </summary>
        public JsonResult GetForEdit(int parentType, int nameId, int id = 0)
        {
            ItemVendorEditModel editModel = null;
            Notification notice = null;
            try
            {
                editModel = new ItemVendorEditModel
                {
                    ParentId = nameId,
                    ParentType = (RecordTypeEnum) parentType
                };
                editModel.LoadData(id);
                if (id == 0)
                {
                    if (parentType == (int) RecordTypeEnum.VendorNameEntity)
                    {
                        editModel.Data.VendorRef.Id = nameId;
                    }
                    else
                    {
                        editModel.Data.ItemRef.Id = nameId;
                    }
                }
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                notice = new Notification() {Message = ex.Message, Layout = LayoutEnum.None};
            }

            //return what we have. That way the child list shows but with an error message
            if (notice != null)
            {
                return Json(notice, JsonRequestBehavior.AllowGet);
            }

            return Json(editModel.Data, JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public JsonResult Save(FormCollection formCollection)
        {
            Notification notice = null;
            int newId = 0;
            try
            {
                Convert.ToInt32(formCollection["recordTypeId"]);
                // The edit model's ParentId is always taken from the form's ItemRef.Id field; a
                // missing value converts to 0 and non-numeric text throws into the catch below.
                int parentId = Convert.ToInt32(formCollection["ItemRef.Id"]);
                ItemVendorEditModel editModel = new ItemVendorEditModel() { ParentId = parentId };
                newId = editModel.SaveData(formCollection);
            }
            catch (Exception exception)
            {
                Loggers.ApplicationLogger.Error(exception, exception.Message);
                notice = new Notification() {Message = exception.Message};
            }
            // A null notice means SaveData completed, so the success message is paired with the id
            // it returned; the error notice above carries no NewId.
            if (notice == null)
            {
                notice = new Notification() { Message = Resources.UIMsgs.RecordUpdated, NewId = newId };
            }

            return Json(notice, JsonRequestBehavior.AllowGet);
        }
    }
}
