using System;
using System.Web.Mvc;
using FenneNix;
using FenneNix.Synchronization;

namespace ELVODEX.Controllers
{
    /// <summary>
    /// The sync job list's links (NCListModel.LoadLinks, RecordTypeEnum.SyncJob): a new accounting sync job, and the
    /// queue of one job (the SyncQueue list shows the job that Session["SyncJobId"] names, LayoutEditor).
    /// </summary>
    public class syncjobController : Controller
    {
        public ActionResult createJob()
        {
            Notification note = null;
            try
            {
                new SyncJobService(SessionHelper.GetSessionInfo()).CreateAndStart();
            }
            catch (Exception ex)
            {
                Loggers.ApplicationLogger.Error(ex, ex.Message);
                note = SessionHelper.GetNotification(ex, LayoutEnum.Public);
            }
            if (note != null)
                return RedirectToAction("Index", "notification", new { id = SessionHelper.SaveNotificationInSession(note) });

            return RedirectToAction("fl", "lists", new { id = RecordTypeEnum.SyncJob.ToString() });
        }

        public ActionResult viewqueue(int syncJobId)
        {
            Session["SyncJobId"] = syncJobId;
            return RedirectToAction("fl", "lists", new { id = RecordTypeEnum.SyncQueue.ToString() });
        }
    }
}
