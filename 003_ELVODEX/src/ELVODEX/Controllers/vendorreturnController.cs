/*
 * Serves the vendor return pages and, through the overridable DocType, the receiver documents that
 * share the same views under ~/Views/receiver. Add first shows a form with a single vendor picker.
 * The posted vendor id and document number are then loaded into the full editor, and the Edit post
 * saves and redirects to the Details page of whichever record type the form names. Every failure
 * is logged, turned into a notification kept in session, and followed by a redirect to the
 * notification page.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

using FenneNix;
using static FenneNix.Loggers;


namespace ELVODEX.Controllers
{
    public class vendorreturnController : Controller
    {
        /// <summary>The document type this controller's pages show (receivers share them: receiverController).</summary>
        protected virtual RecordTypeEnum DocType { get { return RecordTypeEnum.VendorReturn; } }

        public ActionResult Index()
        {
            return RedirectToAction("fl", "lists", new { id = DocType.ToString() });
        }

        [HttpGet]
        public ActionResult Add()
        {
            Notification note = null;
            ReceiverBaseEditModel m = null;
            try
            {
                m = new ReceiverBaseEditModel(DocType);

                // CheckRole is called with true before any layout is built.
                m.CheckRole(true);

                //Add the first caption
                m.DisplayContainers = new List<DisplayContainer>();
                PropertiesContainer pc1 = new PropertiesContainer();
                pc1.DisplayOrder = 1;
                pc1.DisplayUnits = new List<DisplayUnit>();
                pc1.DisplayUnits.Add(new DisplayLabel()
                {
                    Column = 1,
                    Row = 1,
                    Caption = DocType == RecordTypeEnum.VendorReturn ? Resources.UIMsgs.CreateVendorReturn : string.Format(Resources.MiscLabels.NewSomething, EnumHelper<RecordTypeEnum>.GetDisplayValue(DocType))
                });
                pc1.DisplayUnits.Add(new DisplayProperty()
                {
                    Column = 1,
                    Row = 2,
                    PropertyName = "VendorRef",
                    ShowLabel = false
                });
                m.DisplayContainers.Add(pc1);

                // Property units are loaded for the editor layout once the hand-built container is
                // in place.
                m.LoadPropertyUnits(LayoutTypeEnum.Editor);
                // The empty document matches DocType, a VendorReturn or a Receiver, both used as
                // ReceiverBase.
                m.Data = DocType == RecordTypeEnum.VendorReturn ? (ReceiverBase)new VendorReturn() : new Receiver();
            }
            catch (Exception e)
            {
                ApplicationLogger.Error(e, e.Message);
                note = SessionHelper.GetNotification(e, LayoutEnum.Public);
            }
            if (note != null)
            {
                return RedirectToAction("Index", "notification", new { nid = SessionHelper.SaveNotificationInSession(note) });
            }
            return View("~/Views/receiver/Add.cshtml", m);
        }


        /// <summary>
        /// No [HttpPost] here; it is marked virtual so a subclass can replace it.
        /// </summary>
        [ValidateAntiForgeryToken]
        public virtual ActionResult Add(int docNo)
        {
            Notification note = null;
            ReceiverBaseEditModel m = null;
            try
            {
                m = new ReceiverBaseEditModel(DocType);

                // Int32.Parse throws if VendorRef is missing or not numeric, and the handler below
                // turns that into a notification.
                int vendorId = Int32.Parse(Request.Form["VendorRef"]);

                //Load Data
                m.LoadAll(docNo);

                //Update
                m.Data.VendorRef = new EntityRef() { Id = vendorId };
            }
            catch (Exception e)
            {
                ApplicationLogger.Error(e, e.Message);
                note = SessionHelper.GetNotification(e, LayoutEnum.Public);
                note.Layout = LayoutEnum.None;
            }
            if (note != null)
            {
                return RedirectToAction("Index", "notification", new { nid = SessionHelper.SaveNotificationInSession(note) });
            }

            return View("~/Views/receiver/Edit.cshtml", m);
        }

        [HttpGet]
        public ActionResult Details(int id)
        {
            Notification note = null;
            if (id == 0)
            {
                note = SessionHelper.GetNotification(new Exception(Resources.UIMsgs.InvalidId), LayoutEnum.Public);
                return RedirectToAction("Index", "notification", new { nid = SessionHelper.SaveNotificationInSession(note) });
            }
            ReceiverBaseDisplayModel m = null;
            try
            {
                m = new ReceiverBaseDisplayModel(DocType);
                m.LoadAll(id);
                m.PageTitle = EnumHelper<RecordTypeEnum>.GetDisplayValue(DocType) + " - " + m.Data.DocNo;
                if (m.Data.DocNo == 0)
                    throw new Exception(String.Format(Resources.UIMsgs.RecordHasBeenDeleted, EnumHelper<RecordTypeEnum>.GetDisplayValue(DocType), id));

                // The menu item looked up depends on DocType: 100 for vendor returns, 97
                // otherwise.
                Menu menuItem = UIHelper.GetMenu(DocType == RecordTypeEnum.VendorReturn ? 100 : 97);
                m.SetShowEdit(menuItem, false);
            }
            catch (Exception e)
            {
                ApplicationLogger.Error(e, e.Message);
                note = SessionHelper.GetNotification(e, LayoutEnum.Public);
                note.Layout = LayoutEnum.None;
            }
            if (note != null)
            {
                return RedirectToAction("Index", "notification", new { nid = SessionHelper.SaveNotificationInSession(note) });
            }
            return View("~/Views/receiver/Details.cshtml", m);
        }

        [HttpGet]
        public ActionResult Edit(int id)
        {
            Notification note = null;
            ReceiverBaseEditModel m = null;

            try
            {
                m = new ReceiverBaseEditModel(DocType);
                m.LoadAll(id);
                m.PageTitle = EnumHelper<RecordTypeEnum>.GetDisplayValue(DocType) + " - " + m.Data.DocNo;
            }
            catch (Exception e)
            {
                ApplicationLogger.Error(e, e.Message);
                note = SessionHelper.GetNotification(e, LayoutEnum.Public);
            }
            if (note != null)
            {
                return RedirectToAction("Index", "notification", new { nid = SessionHelper.SaveNotificationInSession(note) });
            }
            return View("~/Views/receiver/Edit.cshtml", m);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(FormCollection formCollection)
        {
            Notification note = null;
            int docNo = 0;
            RecordTypeEnum rec = DocType;
            try
            {
                // The record type comes from the posted recordTypeId instead of DocType; if
                // reading it throws, rec keeps the DocType value set above.
                rec = DataServiceHelper.GetRecordType(Convert.ToInt32(formCollection["recordTypeId"]));

                ReceiverBaseEditModel m = new ReceiverBaseEditModel(rec);
                docNo = m.SaveData(formCollection);
            }
            catch (Exception e)
            {
                ApplicationLogger.Error(e, e.Message);
                note = SessionHelper.GetNotification(e, LayoutEnum.Public);
                note.Layout = LayoutEnum.None;
            }
            if (note != null)
            {
                string noteId = SessionHelper.SaveNotificationInSession(note);
                return RedirectToAction("index", "notification", new { nid = noteId });
            }

            // The target controller name is the lower-cased record type, so VendorReturn redirects
            // to vendorreturn/Details with the saved document number.
            return RedirectToAction("Details", rec.ToString().ToLower(), new { id = docNo });
        }
    }
}
