/*
 * Two private helpers turn one line item's property into uppercase text, using the PropertyName
 * carried by the dynamic obj; both return an empty string when the line item is null.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;
using System.Web.UI;
using Newtonsoft.Json;
using NLog;

namespace ELVODEX
{
    public partial class TemplateProcessorModel : AppPageModel
    {
        private string GetValueForLineItem(dynamic obj, TemplateProcessorModel model, dynamic line_item)
        {
            // A null line item skips the LINEITEM call and returns empty text instead.
            if (line_item != null)
            {
                return TemplateHelper.LINEITEM(model, line_item, obj.PropertyName).ToString().ToUpper();
            }
            return string.Empty;
        }

        private string GetValueForLineItemLabel(dynamic obj, TemplateProcessorModel model, dynamic line_details)
        {
            // Same lookup and uppercasing as GetValueForLineItem, here applied to line_details.
            if (line_details != null)
            {
                return TemplateHelper.LINEITEM(model, line_details, obj.PropertyName).ToString().ToUpper();
            }
            return string.Empty;
        }
    }
}
