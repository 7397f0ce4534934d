/*
 * Pairs an IDoc document with its record type for a document item grid view.
 */
using FenneNix;
using System.Web;
using System.Web.UI.WebControls;


namespace ELVODEX
{
    public class DocItemGridModel
    {
        public IDoc Data { get; set; }
        public RecordTypeEnum RecordType { get; set; }
    }

}
