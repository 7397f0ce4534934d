using System.Web;
using System.Web.Mvc;
using FenneNix;
using Google.Apis.Gmail.v1.Data;

namespace ELVODEX.Controllers
{
    public class entityController : RenderToStringController
    {
   
    }
}
