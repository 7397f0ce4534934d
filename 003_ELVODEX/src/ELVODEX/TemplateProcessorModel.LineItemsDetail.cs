/*
 * Flattens the child records of a mixed set of line items into one list, choosing for each line's
 * type which collection to take: kit selections, date rows, bin rows, or lot/serial records
 * fetched from a service. For regular sales order and purchase order lines it also sets up custom
 * fields from the matching line item service's definitions before taking the dates. Lot/serial
 * records are queried by the ids selected across the line's bins and then prepared for display. A
 * line whose branch yields null or an empty collection adds nothing.
 */
using FenneNix;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI.WebControls;

namespace ELVODEX
{
    public partial class TemplateProcessorModel : AppPageModel
    {
        #region Methods
        #region Utilities
        /// <summary>
        /// Returns the ArrayList built below as dynamic, with child records in input line order;
        /// labelmodel and model are not read here.
        /// </summary>
        private dynamic GetLineItemsDetail(LabelEditModel labelmodel, TemplateProcessorModel model, dynamic lines)
        {
            ArrayList allChildRecords = new ArrayList();
            foreach (dynamic line in lines)
            {
                List<FenneNix.CustomFieldData> customfields = new List<CustomFieldData>();
                // Stays null when no branch assigns it, for example a quantity-tracked
                // TransferLineItem without lot/serial tracking, or an item type that does not
                // track quantity; the check at the end then skips the line.
                dynamic currentdynamicRecord = null;
                if (line is KitSalesOrderLineItem)
                {
                    currentdynamicRecord = line.Selections;
                }
                else if (line is KitShipDocLineItem)
                {
                    currentdynamicRecord = line.Selections;
                }
                else if (line is ConfigBOMSalesOrderLineItem)
                {
                    currentdynamicRecord = line.Dates;
                }
                else if (line is RegularSalesOrderLineItem || line is PurchaseOrderLineItem)
                {
                    currentdynamicRecord = line.Dates;
                    SessionInfo session = SessionHelper.GetSessionInfo();
                    CustomFieldDataService customfieldsservice = new CustomFieldDataService(session);

                    // Both cases set up custom fields for the same table name and differ only in
                    // which record type's service supplies the definitions.
                    if (line is RegularSalesOrderLineItem)
                    {
                        dynamic soplservice = DataServiceHelper.GetService(RecordTypeEnum.SalesOrderLineItem, session);
                        dynamic customfielddefinitions = soplservice.GetCustomFieldDefinitions();

                        customfields = customfieldsservice.SetupCustomFields("tblSalesOrderShipDate", customfielddefinitions);
                    }
                    else
                    {
                        dynamic powolineitemservice = DataServiceHelper.GetService(RecordTypeEnum.PurchaseOrderLineItem, session);
                        dynamic customfielddefinitions = powolineitemservice.GetCustomFieldDefinitions();

                        customfields = customfieldsservice.SetupCustomFields("tblSalesOrderShipDate", customfielddefinitions);
                    }
                }
                else if (line is DocFillLotOrSerial || line is ShipDocLineItem || line is DocFillLotOrSerial || line is AdjustmentLineItem || line is DocFillLotOrSerial || line is WorkOrderComponent || line is DocFillLotOrSerial || line is TransferLineItem)
                {
                    // Only item types that track quantity have bins or lot/serial selections to
                    // collect here.
                    if (ConversionsHelper.IsTrackQuantityType(line.ItemType))
                    {
                        if (line.TrackLotOrSerial)
                        {
                            // The cast gives typed access to Bins and each bin's LotOrSerials for
                            // building the id list.
                            FillLineItem docfilllotorserialitem = ((FillLineItem)line);
                            SessionInfo session = SessionHelper.GetSessionInfo();
                            CustomFieldDataService customfieldsservice = new CustomFieldDataService(session);
                            DocFillLotOrSerialService docfilllotorserialservice = new DocFillLotOrSerialService(session);

                            // Custom fields for the lot/serial service's table are set up before
                            // its records are listed.
                            customfieldsservice.SetupCustomFields(docfilllotorserialservice.TableName, null, false);

                            var filterfields = new List<FilterField>();

                            //check if any lots have been selected
                            if (string.Join(",", docfilllotorserialitem.Bins.SelectMany(b => b.LotOrSerials).Select(f => f.Id)).Length == 0)
                            {
                                // An empty joined string means no lot/serial was selected in any
                                // bin, so the service query is skipped.
                                currentdynamicRecord = new List<DocFillLotOrSerial>();
                            }
                            else
                            {
                                // Ids from every bin are joined into one value, for example ids 5
                                // and 9 in two bins give "5,9", and sent as a hidden filter on Id.
                                filterfields.Add(new FilterField() { IsHidden = true, PropertyName = "Id", Operator = FilterOpEnum.ncEqualTo, FilterValueArray = string.Join(",", docfilllotorserialitem.Bins.SelectMany(b => b.LotOrSerials).Select(f=>f.Id))
                                    });
                                currentdynamicRecord = docfilllotorserialservice.List(filterfields, null, "");
                                //once we have populated the record. We need prepare for Display or Prepare for Edit.
                                docfilllotorserialservice.PrepareListForDisplay(currentdynamicRecord);

                            }
                        }
                        else if (!(line is TransferLineItem))
                        {
                            // Lines without lot/serial tracking contribute their bins directly.
                            currentdynamicRecord = line.Bins;
                        }
                    }
                }
                else
                {
                    currentdynamicRecord = new List<dynamic>();
                }
                // Count is resolved at runtime, so each assigned collection must expose it;
                // AddRange appends the elements themselves, keeping the result flat.
                if (currentdynamicRecord != null && currentdynamicRecord.Count > 0)
                {
                    allChildRecords.AddRange(currentdynamicRecord);
                }
            }
            return allChildRecords;
        }
        #endregion
        #endregion
    }
}
