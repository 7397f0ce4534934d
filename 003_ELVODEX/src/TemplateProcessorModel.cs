/*
 * Builds the collection of line items that a label template prints. The record is looked up in the
 * page model's objects under the template's record type. Work orders and disassemblies draw their
 * items from their steps, fulfillment sales orders from a dedicated line service, and any other
 * record from its own line items. Template filters, when present, go through the record type's
 * data service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenneNix;

namespace ELVODEX
{
    public partial class TemplateProcessorModel: AppPageModel
    {
        /// <summary>
        /// The model's Objects must hold an entry keyed by the record type's string form, or the
        /// lookup throws; the result is returned untyped.
        /// </summary>
        private object GetLineItems(LabelEditModel labelmodel, TemplateProcessorModel model)
        {
            Type maintype = DataServiceHelper.GetType(labelmodel.LabelTemplate.RecordType);
            // The value is dynamic, so members such as Steps, Lines and LineItems are bound at run
            // time.
            dynamic data =
                Convert.ChangeType(model.Objects[labelmodel.LabelTemplate.RecordType.ToString()], maintype);
            object lineitemdata;
            dynamic servicemain = DataServiceHelper.GetService(
                DataServiceHelper.GetRecordType((int) labelmodel.LabelTemplate.RecordType), AppSession);
            List<LineItem> filteriedlineitems = null;
            if (data is WorkOrder || data is Disassembly)
            {
                IEnumerable<WorkOrderStep> steps = data.Steps;
                // A filter counts only if it has at least one field or non-empty filter logic.
                if (labelmodel.Filters != null && (labelmodel.Filters.Fields.Count > 0 || !string.IsNullOrEmpty(labelmodel.Filters.FilterLogic)))
                {
                    filteriedlineitems = new List<LineItem>();
                    foreach (WorkOrderStep step in steps)
                    {
                        Filter tmpfilter = new Filter();
                        tmpfilter.Fields = new List<FilterField>();
                        // A fresh filter is built for each step so that the hidden ParentId
                        // condition for one step does not carry over into the next query.
                        labelmodel.Filters.Fields.ForEach(f => tmpfilter.Fields.Add(f));
                        tmpfilter.Fields.Add(new FilterField
                        {
                            IsHidden = true,
                            PropertyName = "ParentId",
                            FilterValueArray = step.Id.ToString(),
                            Operator = FilterOpEnum.ncEqualTo,
                            FieldType = DataTypeEnum.ncSelect
                        });
                        // The paging values are set very large so that the first page is asked to
                        // hold every match.
                        filteriedlineitems.AddRange(((IEnumerable<LineItem>)servicemain.GetListWithPaging(data,
                            new Paging
                            {
                                MaxRecordsPerPage = 10000000,
                                PageNumber = 1,
                                RecordsPerPage =100000000,
                                TotalRecords =100000000
                            }, tmpfilter)).ToList());
                    }
                    lineitemdata = filteriedlineitems;
                }
                else
                {
                    // With no filter, the components of all steps are flattened in step order as a
                    // lazy sequence.
                    lineitemdata = steps.SelectMany(se => se.Components);
                }
            }
            else if (data is FulfillmentSalesOrder)
            {
                FulfillmentSOLineFillSOLineService service = new FulfillmentSOLineFillSOLineService();
                lineitemdata = service.GetFulfillmentSOLineFillSOLineServiceObj(data.Lines);

            }
            else
            {
                if (labelmodel.Filters != null && (labelmodel.Filters.Fields.Count > 0 || !string.IsNullOrEmpty(labelmodel.Filters.FilterLogic)))
                {
                    List<LineItem> tmp = ((IEnumerable<LineItem>)servicemain.GetListWithPaging(data,
                        new Paging
                        {
                            MaxRecordsPerPage = 10000000,
                            PageNumber = 1,
                            RecordsPerPage = 100000000,
                            TotalRecords = 100000000
                        }, labelmodel.Filters)).ToList();

                    filteriedlineitems = tmp;
                }

                // With no filter, filteriedlineitems stays null, so the record's own LineItems are
                // used.
                lineitemdata = filteriedlineitems ?? data.LineItems;
            }

            return lineitemdata;
        }
    }
}
