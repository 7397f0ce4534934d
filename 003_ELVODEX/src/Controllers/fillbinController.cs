/*
 * Has one action, ChildList, which fetches the session-state document by docNo and record type and
 * returns null.
 */
using System.Web;
using System.Web.Mvc;
using FenneNix;

namespace ELVODEX.Controllers
{
    public class fillbinController : RenderToStringController
    {
        public PartialViewResult ChildList(int tranType, int docNo, int itemId, int ref1, int ref2, int ref3)
        {
            SessionHelper.GetDocFromSessionState(docNo, EnumHelper<RecordTypeEnum>.ParseInt(tranType));
            return null;
        }
    }
}
