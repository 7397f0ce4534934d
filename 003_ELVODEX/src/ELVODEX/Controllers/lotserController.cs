/*
 * Exposes an MVC action that answers lot or serial validation requests with a JSON zero.
 */
namespace ELVODEX.Controllers
{
    using System.Web.Mvc;
    using FenneNix;

    public class lotserController : Controller
    {
        public JsonResult ValidateDocFillLotOrSerial(int tranType, int lineType, int itemId, int lotserid, string lotserno)
        {
            // Returns 0 whatever the inputs; AllowGet lets GET requests receive this JSON
            // response.
            return Json(0, JsonRequestBehavior.AllowGet);
        }
    }
}
