/*
 * Picks the text for one label field: a line-item or line-item-detail lookup when the template
 * allows it and an item is supplied, otherwise a model value found by a type-and-property key.
 */
using FenneNix;
using System;
using System.Data.SqlClient;
using System.Dynamic;
using System.Web;
using System.Xml.Serialization;
using static ELVODEX.TemplateHelper;


namespace ELVODEX
{
    public partial class TemplateProcessorModel : AppPageModel
    {
        private string GetValueProperty(LabelEditModel labelmodel, dynamic obj, TemplateProcessorModel model, dynamic lineitem, dynamic lineitem_detail)
        {
            // Because && binds tighter than ||, each Include flag pairs with its own item, and the
            // IsNotDoc check applies to both.
            bool print = (labelmodel.LabelTemplate.IncludeLineItems && lineitem != null || labelmodel.LabelTemplate.IncludeLineItemDetails && lineitem_detail != null) && IsNotDoc(obj);

            if (print)
            {
                // A null detail here means the line-item flag and item made print true.
                if (lineitem_detail == null)
                    return GetValueForLineItem(obj, model, lineitem);

                return GetValueForLineItemLabel(obj, model, lineitem_detail);
            }
            // Builds a key such as "Order.Number" from Type "Order" and PropertyName "Number",
            // then upper-cases the result.
            return TemplateHelper.DATA(model, obj.LabelDesign.Type.ToString() + "." + obj.PropertyName).ToString().ToUpper();
        }
    }
}
