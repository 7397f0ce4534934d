/*
 * Bundles what a widget view needs: the widget, its property unit, a data payload, the session
 * object and the record type.
 */
using FenneNix;
using System.Web;
using System.Web.Mvc;

namespace ELVODEX
{
    public class WidgetCompositeModel
    {
        public DisplayWidget Widget { get; set; }
        public PropertyUnit Unit { get; set; }
        public object Data { get; set; }

        public object AppSession { get; set; }
        public RecordTypeEnum RecordType { get; set; }
    }
}
