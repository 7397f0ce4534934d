/*
 * Sends the inventory index to the shared list page for LotOrSerial records.
 */
using System;
using System.Web;
using System.Web.Mvc;
using FenneNix;
namespace ELVODEX.Controllers
{
    public class inventoryController : Controller
    {
        // GET: /Inventory/

        public ActionResult Index()
        {
            // The record type goes in the id route value here, not typeName as in
            // importController.
            return RedirectToAction("fl", "lists", new { id = RecordTypeEnum.LotOrSerial.ToString() });
        }
    }
}
