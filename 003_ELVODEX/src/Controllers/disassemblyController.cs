/*
 * Backs the disassembly record pages, which use the shared work order models and views. The record
 * is created in two steps. The GET Add shows a form that only picks an item. The posted ItemRef
 * then goes to Add(int), which builds the full editor with that item applied. Edit POST saves
 * either a new or an existing record and redirects to Details, and Details stores the loaded
 * document in session state. In each action, exceptions are logged and turned into a Notification.
 * The notification is shown through a redirect to the notification controller, or through a
 * partial view after a POST.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Collections.Generic;
using FenneNix;
using static FenneNix.Loggers;
using System.Net.Mail;

namespace ELVODEX.Controllers
{
    /// <summary>
    /// Value type grouping an item reference with its description, the associated, remaining and
    /// order quantities, a list of date strings and an HTML fragment.
    /// </summary>
    public struct MiniHelpModel
    {
        public EntityRef ItemRef { get; set; }
        public string Description { get; set; }
        public decimal QuantityAssociated { get; set; }
        public decimal Remaining { get; set; }
        public string Html { get; set; }
        public List<string> Dates { get; set; }
        public decimal OrderQuantity { get; set; }
    }

    public class disassemblyController : Controller
    {
        public ActionResult Index()
        {
            // Disassemblies have no list page of their own, so this redirects to the generic "fl"
            // list action and passes the record type name as rectype.
            return RedirectToAction("fl", "lists", new { rectype = RecordTypeEnum.Disassembly.ToString() });
        }

        [HttpGet]
        public ActionResult Add()
        {
            Notification notification = null;
            WorkOrderBaseEditModel model = null;

            try
            {
                // CheckRole(true) runs straight after the model is built, so a role failure throws
                // before any layout work and is reported through the catch below.
                model = new WorkOrderBaseEditModel(RecordTypeEnum.Disassembly);
                model.CheckRole(true);
                model.DisplayContainers = new List<DisplayContainer>();
                model.LoadQuickLinks();
                PropertiesContainer container = new PropertiesContainer();
                container.DisplayOrder = 1;
                container.DisplayUnits = new List<DisplayUnit>();

                // The add form holds exactly one unit, the item picker at column 1, row 1, with no
                // label, so the user chooses only the item at this step.
                container.DisplayUnits.Add(new DisplayProperty { Column = 1, Row = 1, PropertyName = "ItemRef", ShowLabel = false });

                model.DisplayContainers.Add(container);

                model.LoadPropertyUnits(LayoutTypeEnum.Editor);
                // The new record starts with ItemRef null, so the picker opens empty.
                model.Data = new FenneNix.Disassembly();
                model.Data.ItemRef = null;
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
                // The layout is cleared only after the notification has been built with the public
                // layout.
                notification.Layout = LayoutEnum.None;
            }

            // The notification is stored in session, and the returned key becomes the id of the
            // redirect, so the notification page can read it back.
            return notification != null ? (ActionResult)RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notification) })
                        : View("~/Views/workorder/Add.cshtml", model);
        }

        public ActionResult Add(int docNo)
        {
            Notification notification = null;
            WorkOrderBaseEditModel model = null;

            try
            {
                model = new WorkOrderBaseEditModel(RecordTypeEnum.Disassembly);
                // int.Parse throws if the posted ItemRef is missing or not a number, and the catch
                // turns that into a notification.
                int itemId = int.Parse(Request.Form["ItemRef"]);
                // The record gets the model's AppSession, so the record's own calls run in the
                // same session as the model.
                model.Data = new FenneNix.Disassembly { AppSession = model.AppSession };
                model.LoadLookupLists();
                model.LoadPropertyUnits(LayoutTypeEnum.Editor);
                // The quantity field is locked in the editor this action builds.
                model.DisableQuantity = true;
                model.LoadDisplayContainers();
                // Dates are initialized on the record before ApplyItem fills it from the chosen
                // item.
                new DateIntervalInfo(model.AppSession).InitializeDates(model.Data);
                model.Data.ApplyItem(itemId);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }

            return notification != null ? (ActionResult)RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notification) })
                       : View("~/Views/workorder/Edit.cshtml", model);

        }

        [HttpGet]
        public ActionResult Edit(int id)
        {
            Notification notification = null;
            WorkOrderBaseEditModel model = null;

            try
            {
                model = new WorkOrderBaseEditModel(RecordTypeEnum.Disassembly);

                model.LoadAll(id);
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }

            return notification != null ? (ActionResult)RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notification) })
                       : View("~/Views/workorder/Edit.cshtml", model);
        }

        [HttpPost]
        public ActionResult Edit(FormCollection formCollection)
        {
            WorkOrderBaseEditModel model = null;
            Notification notification = null;
            int docNo = 0;
            try
            {
                // The record type comes from the form rather than being fixed to disassembly, so
                // the same post can save any work order record type that the form names.
                int recordTypeId = Convert.ToInt32(formCollection["recordTypeId"]);
                int recordId = Convert.ToInt32(formCollection["Id"]);
                model = new WorkOrderBaseEditModel(DataServiceHelper.GetRecordType(recordTypeId));
                // An Id above zero is treated as an existing record and goes through SaveData.
                // Zero or a missing Id (Convert.ToInt32 of null gives 0) goes through SaveDocData
                // as a new document.
                if (recordId > 0)
                {
                    model.SaveData(formCollection);
                }
                else
                {
                    model.SaveDocData(formCollection);
                }
                // DocNo is read after saving, so a new record's redirect uses the number assigned
                // during the save.
                docNo = model.Data.DocNo;
            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }
            // After a failed save, the notification is returned as a partial view instead of a
            // redirect.
            return notification != null ? (ActionResult)PartialView("~/Views/notification/Index.cshtml", new NotificationModel { Notice = notification })
                : RedirectToAction("Details", "disassembly", new { id = docNo });
        }

        [HttpGet]
        public ActionResult Details(int id)
        {
            Notification notification = null;
            // An id of 0 is rejected before any model is built, with an invalid-id notification.
            if (id == 0)
            {
                notification = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.InvalidId), LayoutEnum.Public);
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notification) });
            }
            WorkOrderBaseDisplayModel model = null;


            try
            {
                model = new WorkOrderBaseDisplayModel(RecordTypeEnum.Disassembly);

                model.LoadAll(id);

                // The loaded document is kept in session state, where later requests can find it
                // by its number, for example the fillbin ChildList lookup.
                SessionHelper.SaveDocInSessionState(model.Data);

                // The title joins the record type's display name and the document number. For
                // DocNo 42 it reads "<display name> - 42".
                model.PageTitle = EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.Disassembly) + " - " + model.Data.DocNo;

                Menu workorderMenu = UIHelper.GetMenu(86);
                model.SetShowEdit(workorderMenu, false);

            }
            catch (Exception ex)
            {
                ApplicationLogger.Error(ex, ex.Message);
                notification = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }

            return notification != null ? (ActionResult)RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(notification) })
            : View("~/Views/workorder/Details.cshtml", model);
        }

    }
}
