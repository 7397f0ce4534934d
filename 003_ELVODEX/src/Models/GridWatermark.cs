using System.Web;

namespace ELVODEX
{
    //Watermark for displaying a temporary note such as "Reply on Slate" or "Finalizing"
    public class Watermark
    {
        public bool Show { get; set; }
        public string Text { get; set; }
    }
}
