/*
 * A page model whose only behavior is setting the inherited page title when constructed.
 */
using System.Web;

namespace ELVODEX
{
    public class SystemHealthModel: AppPageModel
    {
        public SystemHealthModel()
        {
            PageTitle = "System Health";
        }
    }
}
