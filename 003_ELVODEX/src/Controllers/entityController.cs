/*
 * Declares a controller with no actions of its own, built on RenderToStringController.
 */
using System.Web;
using System.Web.Mvc;
using FenneNix;

namespace ELVODEX.Controllers
{
    public class entityController : RenderToStringController
    {
   
    }
}
