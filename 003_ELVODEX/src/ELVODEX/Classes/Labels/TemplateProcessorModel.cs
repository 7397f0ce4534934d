/*
 * Works out how many times a label template repeats, from its line items, their details and an
 * optional property quantity.
 */
using FenneNix;
using System.Web;

namespace ELVODEX
{
    public partial class TemplateProcessorModel : AppPageModel
    {
        private int GetRepetitions(LabelEditModel labelmodel, TemplateProcessorModel model)
        {
            dynamic baseItems = null;
            if (labelmodel.LabelTemplate.IncludeLineItems)
            {
                baseItems = GetLineItems(labelmodel, model);
            }

            dynamic detailItems = null;
            if (labelmodel.LabelTemplate.IncludeLineItemDetails)
            {
                // baseItems is still null here when line items are off, so the detail lookup may
                // receive null.
                detailItems = GetLineItemsDetail(labelmodel, model, baseItems);
            }

            int repeatcount = 0;

            // Details only matter when base items exist; e.g. three base items counting 2, 1 and 4
            // give 7.
            if ((baseItems!=null && baseItems.Count>0) && (detailItems != null && detailItems.Count > 0))
            {
                //add up the count of each base item
                foreach (var item in baseItems)
                {
                    repeatcount += GetCurrentCount(item);
                }
            }
            else if (baseItems != null && baseItems.Count > 0)
            {
                //use base item count - no details exist
                repeatcount = baseItems.Count;
            }


            if (labelmodel.LabelTemplate.RepeatBasedOnProp)
            {
                // A zero count stays zero whatever the property quantity; e.g. 7 times 2 gives 14.
                repeatcount = repeatcount * QtyFromDefinedPropToRepeat(labelmodel.LabelTemplate.PropertyToRepeat, model, labelmodel);
            }
            return repeatcount;
        }
    }
}
