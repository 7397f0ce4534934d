/*
 * Builds the warehouse landing page: an AppPageModel with its menu id and a title taken from that
 * menu, plus a fixed set of quick links to item search and the generic lists for inventory,
 * adjustments, counts, value adjustments and transfers. On failure the exception is not logged; it
 * only becomes a notification shown through a redirect.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

using RazorEngine;
using FenneNix;

namespace ELVODEX.Controllers
{
    public class warehouseController : Controller
    {
        public ActionResult Index()
        {
            AppPageModel m = null;
            Notification note = null;
            try
            {
                m = new AppPageModel(false, true);
                m.MenuId = MenuConst.WAREHOUSE;
                // The page title is read from the menu entry for MenuId, so the menu id must be
                // set first.
                m.PageTitle = UIHelper.GetPageTitleFromMenu(m.MenuId, m.AppSession);

                m.QuickLinks = new List<LinkInfo>();
                // The post-increment hands out DisplayOrder values 1 to 6 in the order the links
                // are added.
                short counter = 1;
                m.QuickLinks.Add(new LinkInfo() { DisplayOrder = counter++, Uri = "~/item", LinkText = Resources.UIMsgs.SearchItems });
                // HRAfter is set only on this link, the second of the six.
                m.QuickLinks.Add(new LinkInfo() { DisplayOrder = counter++, Uri = "~/lists/fl/Inventory", LinkText = Resources.UIMsgs.SearchInventory, HRAfter = true });
                m.QuickLinks.Add(new LinkInfo() { DisplayOrder = counter++, Uri = "~/lists/fl/Adjustment", LinkText = Resources.UIMsgs.SearchAdjustements });
                m.QuickLinks.Add(new LinkInfo() { DisplayOrder = counter++, Uri = "~/lists/fl/Count", LinkText = Resources.UIMsgs.SearchCounts });
                m.QuickLinks.Add(new LinkInfo() { DisplayOrder = counter++, Uri = "~/lists/fl/ValueAdjustment", LinkText = Resources.UIMsgs.SeachVA });
                m.QuickLinks.Add(new LinkInfo() { DisplayOrder = counter++, Uri = "~/lists/fl/Transfer", LinkText = Resources.UIMsgs.SearchTransfer });
            }
            catch (Exception e)
            {
                note = SessionHelper.GetNotification(e, LayoutEnum.Public);
                note.Layout = LayoutEnum.None;
            }
            if (note != null)
            {
                return RedirectToAction("Index", "Notification", new { nid = SessionHelper.SaveNotificationInSession(note) });
            }

            return View(m);
        }
	}
}
