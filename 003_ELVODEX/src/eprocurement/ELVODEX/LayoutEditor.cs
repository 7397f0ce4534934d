/*
 * Builds the hidden system filters for a list before it is queried, adding FilterField entries to
 * nclistInfo.Filters.Fields according to the list's record type, layout type and parent record.
 * Child lists go through one long if/else chain. In that chain most branches stage a single
 * pending filter in a local that is appended once at the end, while some branches add extra
 * filters directly or replace the whole field collection. Other layouts get dashboard and
 * embedded-form filters instead. After that, every list except LotOrSerial gets type-specific
 * additions, then role, location and sales-rep restrictions. The location and sales-rep filters
 * are added only when no matching filter is already present.
 */
using FenneNix;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Web.Mvc;
using System.Xml.Serialization;

namespace ELVODEX
{
    public partial class LayoutEditorModel : GenericEditorModel<SavedLayout>
    {
        /// <summary>
        /// Mutates nclistInfo.Filters.Fields in place and returns nothing. isLoaded matters only in
        /// the dashboard Task branch, where the open-task defaults are applied just when it is
        /// false. Several branches load records through data services and read HttpContext session
        /// values, so the call touches the data layer. It also throws when a repair order child
        /// list has an unexpected parent type.
        /// </summary>
        public void ApplySystemFiltersToList(INCList nclistInfo, bool isLoaded)
        {
            // LotOrSerial lists return before any step, so they get none of the child, dashboard,
            // role, location or sales-rep filters below.
            if(nclistInfo.Type == RecordTypeEnum.LotOrSerial)
            {
                return;
            }

            // Child lists are scoped to their parent record through ParentId and ParentType. The
            // else branch further down handles dashboard and embedded layouts instead.
            if (nclistInfo.LayoutType == LayoutTypeEnum.ChildList)
            {
                // Pending filter: most branches put their last filter here instead of adding it,
                // and it is appended once after the chain. Branches that need two filters add the
                // first directly and reuse f for the second. A branch that leaves f null adds
                // nothing at that point.
                FilterField f = null;

                // Repair order line detail lists are rebuilt from the loaded parent record, so the
                // existing fields are cleared first and any earlier filters on the list are
                // discarded.
                if (nclistInfo.Type == RecordTypeEnum.RepairOrderLineItemComponent || nclistInfo.Type == RecordTypeEnum.RepairOrderLineItemLabor || nclistInfo.Type == RecordTypeEnum.RepairOrderLineItemQCStep)
                {
                    nclistInfo.Filters.Fields.Clear();

                    // With ParentId 0 or below, the list ends up with no filters from this block
                    // at all, because the fields were already cleared and f stays null.
                    if (nclistInfo.ParentId > 0)
                    {
                        // The parent is loaded through the service for its record type. Its DocNo,
                        // ItemRef, TrackLotOrSerial, TranType, LineNo, ParentId, WOPID and
                        // LinkedInfo values drive every branch below.
                        var service = DataServiceHelper.GetService(nclistInfo.ParentType, AppSession);
                        var masterObject = service.Load(nclistInfo.ParentId);

                        // Repair order parent: a hidden DocNo filter and a fixed TranType filter,
                        // then either a Ref1 direction filter or only an item filter, depending on
                        // the layout subtype.
                        if(nclistInfo.ParentType == RecordTypeEnum.RepairOrder)
                        {

                            // Add DocNo filter , but hide from UI
                            nclistInfo.Filters.Fields.Add(new FilterField { IsHidden = true, PropertyName = "DocNo", FilterValueArray = masterObject.DocNo.ToString(), FieldType = DataTypeEnum.ncInt });


                            //Filter by TranType
                            nclistInfo.Filters.Fields.Add(new FilterField { IsHidden = true, PropertyName = "TranType", FilterValueArray = "5", FieldType = DataTypeEnum.ncInt });


                            //Make filter for Inner joins
                            if (nclistInfo.LayoutSubType != LayoutSubTypeEnum.None)
                            {
                                // For any subtype other than None, the item filter is added at
                                // once and the Ref1 direction filter is staged in f.
                                nclistInfo.Filters.Fields.Add(new FilterField { IsHidden = true, PropertyName = "ItemRef.Id", FilterValueArray = masterObject.ItemRef.Id.ToString(), FieldType = DataTypeEnum.ncInt });

                                // TrackLotOrSerial only picks the column name, ILNoRefNo1 when
                                // true and ItemLotRefNo1 otherwise. The property stays Ref1 either
                                // way.
                                if(masterObject.TrackLotOrSerial == true) // Tracked by Serial or Lot
                                {
                                    // The value encodes direction: subtype From gives "-1" and any
                                    // other non-None subtype gives "1".
                                    f = new FilterField() { IsHidden = true, FieldName = "ILNoRefNo1", PropertyName = "Ref1", FilterValueArray = nclistInfo.LayoutSubType == LayoutSubTypeEnum.From ? "-1" : "1", FieldType = DataTypeEnum.ncInt };
                                }
                                else
                                {
                                    // Same direction rule as above, against the ItemLotRefNo1
                                    // column.
                                    f = new FilterField() { IsHidden = true, FieldName = "ItemLotRefNo1", PropertyName = "Ref1", FilterValueArray = nclistInfo.LayoutSubType == LayoutSubTypeEnum.From ? "-1" : "1", FieldType = DataTypeEnum.ncInt };
                                }
                            }
                            else if (nclistInfo.LayoutSubType == LayoutSubTypeEnum.None)
                            {
                                // With no subtype, only the item filter is staged, so no Ref1
                                // filter is applied.
                                f = new FilterField() { IsHidden = true, PropertyName = "ItemRef.Id", FilterValueArray = masterObject.ItemRef.Id.ToString(), FieldType = DataTypeEnum.ncInt };
                            }


                        }
                        else if (nclistInfo.ParentType == RecordTypeEnum.ItemAdjustment || nclistInfo.ParentType == RecordTypeEnum.InventoryCount)
                        {

                            //Filter by TranType
                            nclistInfo.Filters.Fields.Add(new FilterField { IsHidden = true, PropertyName = "TranType", FilterValueArray = ((int)masterObject.TranType).ToString(), FieldType = DataTypeEnum.ncInt });

                            // Add DocNo filter , but hide from UI
                            nclistInfo.Filters.Fields.Add(new FilterField { IsHidden = true, PropertyName = "DocNo", FilterValueArray = masterObject.DocNo.ToString(), FieldType = DataTypeEnum.ncInt });

                            // Adjustment and count parents filter by their own TranType cast to
                            // int, their DocNo and their item, then match the linked document
                            // through Ref1 to Ref3.
                            nclistInfo.Filters.Fields.Add(new FilterField { IsHidden = true, PropertyName = "ItemRef.Id", FilterValueArray = masterObject.ItemRef.Id.ToString(), FieldType = DataTypeEnum.ncInt });

                            // Ref1 gets the linked document number, Ref2 the linked transaction
                            // type and Ref3 the parent's line number. For example, LinkedInfo
                            // DocNo 1042, linked TranType value 3 and LineNo 2 give Ref1=1042,
                            // Ref2=3, Ref3=2. The tracking flag only chooses the ILNoRefNo or
                            // ItemLotRefNo column names.
                            if(masterObject.TrackLotOrSerial == true) // Tracked by Serial or Lot
                            {
                                nclistInfo.Filters.Fields.Add(new FilterField { IsHidden = true, FieldName = "ILNoRefNo1", PropertyName = "Ref1", FilterValueArray = masterObject.LinkedInfo.DocNo.ToString(), FieldType = DataTypeEnum.ncInt });
                                nclistInfo.Filters.Fields.Add(new FilterField { IsHidden = true, FieldName = "ILNoRefNo2", PropertyName = "Ref2", FilterValueArray = ((int)masterObject.LinkedInfo.TranType).ToString(), FieldType = DataTypeEnum.ncInt });
                                // Ref3 is staged rather than added, so it lands after the other
                                // filters once the chain ends.
                                f = new FilterField() { IsHidden = true, FieldName = "ILNoRefNo3", PropertyName = "Ref3", FilterValueArray = masterObject.LineNo.ToString(), FieldType = DataTypeEnum.ncInt };
                            }
                            else
                            {
                                nclistInfo.Filters.Fields.Add(new FilterField { IsHidden = true, FieldName = "ItemLotRefNo1", PropertyName = "Ref1", FilterValueArray = masterObject.LinkedInfo.DocNo.ToString(), FieldType = DataTypeEnum.ncInt });
                                nclistInfo.Filters.Fields.Add(new FilterField { IsHidden = true, FieldName = "ItemLotRefNo2", PropertyName = "Ref2", FilterValueArray = ((int)masterObject.LinkedInfo.TranType).ToString(), FieldType = DataTypeEnum.ncInt });
                                // Same Ref3 staging as the tracked case, against the ItemLotRefNo3
                                // column.
                                f = new FilterField() { IsHidden = true, FieldName = "ItemLotRefNo3", PropertyName = "Ref3", FilterValueArray = masterObject.LineNo.ToString(), FieldType = DataTypeEnum.ncInt };
                            }

                        }
                        else if (nclistInfo.ParentType == RecordTypeEnum.PalletAdj)
                        {
                            //Filter by TranType
                            nclistInfo.Filters.Fields.Add(new FilterField { IsHidden = true, PropertyName = "TranType", FilterValueArray = "1", FieldType = DataTypeEnum.ncInt });


                            // Add DocNo filter , but hide from UI
                            nclistInfo.Filters.Fields.Add(new FilterField { IsHidden = true, PropertyName = "DocNo", FilterValueArray = masterObject.DocNo.ToString(), FieldType = DataTypeEnum.ncInt });

                            // PalletAdj stages its item filter without IsHidden = true, unlike the
                            // hidden item filters of the repair order and PalletShip branches.
                            f = new FilterField() { PropertyName = "ItemRef.Id", FilterValueArray = masterObject.ItemRef.Id.ToString(), FieldType = DataTypeEnum.ncInt };
                        }
                        else if (nclistInfo.ParentType == RecordTypeEnum.PalletShip)
                        {
                            //Filter by TranType
                            nclistInfo.Filters.Fields.Add(new FilterField { IsHidden = true, PropertyName = "TranType", FilterValueArray = "1120", FieldType = DataTypeEnum.ncInt });


                            // Add DocNo filter , but hide from UI
                            nclistInfo.Filters.Fields.Add(new FilterField { IsHidden = true, PropertyName = "DocNo", FilterValueArray = masterObject.DocNo.ToString(), FieldType = DataTypeEnum.ncInt });

                            // PalletShip follows the same TranType, DocNo and item pattern as
                            // PalletAdj, with a different fixed TranType and a hidden item filter.
                            f = new FilterField() { IsHidden = true, PropertyName = "ItemRef.Id", FilterValueArray = masterObject.ItemRef.Id.ToString(), FieldType = DataTypeEnum.ncInt };
                        }
                        else if (nclistInfo.ParentType == RecordTypeEnum.RepairOrderLineItem)
                        {
                            // A second load fetches the repair order line item named by the
                            // parent's ParentId. That line's LineNo becomes the staged Ref1 value,
                            // while the parent's own LineNo goes into Ref2 below.
                            var lineItem = new RepairOrderLineItemService(AppSession).Load(masterObject.ParentId);

                            // This Ref1 filter does not set IsHidden = true and is appended last,
                            // after TranType, DocNo, ItemRef.Id and Ref2.
                            f = new FilterField() { PropertyName = "Ref1", FilterValueArray = lineItem.LineNo.ToString(), FieldType = DataTypeEnum.ncInt };

                            //Filter by TranType
                            nclistInfo.Filters.Fields.Add(new FilterField { IsHidden = true, PropertyName = "TranType", FilterValueArray = ((int)masterObject.TranType).ToString(), FieldType = DataTypeEnum.ncInt });

                            // Add DocNo filter , but hide from UI
                            nclistInfo.Filters.Fields.Add(new FilterField { IsHidden = true, PropertyName = "DocNo", FilterValueArray = masterObject.DocNo.ToString(), FieldType = DataTypeEnum.ncInt });

                            nclistInfo.Filters.Fields.Add(new FilterField { IsHidden = true, PropertyName = "ItemRef.Id", FilterValueArray = masterObject.ItemRef.Id.ToString(), FieldType = DataTypeEnum.ncInt });

                            // Ref2 carries the parent's own line number, so rows must match both
                            // the outer line number in Ref1 and this one.
                            nclistInfo.Filters.Fields.Add(new FilterField { IsHidden = true, PropertyName = "Ref2", FilterValueArray = masterObject.LineNo.ToString(), FieldType = DataTypeEnum.ncInt });
                        }
                        else if (nclistInfo.ParentType == RecordTypeEnum.WorkOrderStep)
                        {
                            // Work order step parents need two more loads: the step by the
                            // parent's WOPID, then the work order by step.WOID through the service
                            // for the parent's TranType. The DocNo filter uses the work order's
                            // number, not the parent's.
                            var step = new WorkOrderStepService(AppSession).Load(masterObject.WOPID);
                            var workOrder = DataServiceHelper.GetService(masterObject.TranType, AppSession).Load(step.WOID);

                            //Filter by TranType
                            nclistInfo.Filters.Fields.Add(new FilterField { IsHidden = true, PropertyName = "TranType", FilterValueArray = ((int)masterObject.TranType).ToString(), FieldType = DataTypeEnum.ncInt });

                            // Add DocNo filter , but hide from UI
                            nclistInfo.Filters.Fields.Add(new FilterField { IsHidden = true, PropertyName = "DocNo", FilterValueArray = workOrder.DocNo.ToString(), FieldType = DataTypeEnum.ncInt });

                            // The item filter still comes from the parent record itself, not from
                            // the step or the work order.
                            nclistInfo.Filters.Fields.Add(new FilterField { IsHidden = true, PropertyName = "ItemRef.Id", FilterValueArray = masterObject.ItemRef.Id.ToString(), FieldType = DataTypeEnum.ncInt });

                            // Ref1 holds the step's StepRef id and the staged Ref2 holds the
                            // parent's own Id. Tracking only changes the column names.
                            if (masterObject.TrackLotOrSerial == true) // Tracked by Serial or Lot
                            {
                                nclistInfo.Filters.Fields.Add(new FilterField { IsHidden = true, FieldName = "ILNoRefNo1", PropertyName = "Ref1", FilterValueArray = step.StepRef.Id.ToString(), FieldType = DataTypeEnum.ncInt });
                                f = new FilterField() { IsHidden = true, FieldName = "ILNoRefNo2", PropertyName = "Ref2", FilterValueArray = masterObject.Id.ToString(), FieldType = DataTypeEnum.ncInt };
                            }
                            else
                            {
                                nclistInfo.Filters.Fields.Add(new FilterField { IsHidden = true, FieldName = "ItemLotRefNo1", PropertyName = "Ref1", FilterValueArray = step.StepRef.Id.ToString(), FieldType = DataTypeEnum.ncInt });
                                f = new FilterField() { IsHidden = true, FieldName = "ItemLotRefNo2", PropertyName = "Ref2", FilterValueArray = masterObject.Id.ToString(), FieldType = DataTypeEnum.ncInt };
                            }
                        }
                        else if (nclistInfo.ParentType == RecordTypeEnum.WorkOrder || nclistInfo.ParentType == RecordTypeEnum.ItemAssembly)
                        {
                            //Apply filters

                            //Filter by TranType
                            nclistInfo.Filters.Fields.Add(new FilterField { IsHidden = true, PropertyName = "TranType", FilterValueArray = ((int)nclistInfo.ParentType).ToString(), FieldType = DataTypeEnum.ncInt });


                            // Add DocNo filter , but hide from UI
                            nclistInfo.Filters.Fields.Add(new FilterField { IsHidden = true, PropertyName = "DocNo", FilterValueArray = masterObject.DocNo.ToString(), FieldType = DataTypeEnum.ncInt });


                            //Make filter for Inner joins
                            nclistInfo.Filters.Fields.Add(new FilterField { IsHidden = true, PropertyName = "ItemRef.Id", FilterValueArray = masterObject.ItemRef.Id.ToString(), FieldType = DataTypeEnum.ncInt });

                            // Work orders and assemblies take TranType from ParentType cast to
                            // int, and filter both Ref1 and Ref2 with the value "0". Only the
                            // column names depend on the tracking flag.
                            if (masterObject.TrackLotOrSerial == true)
                            {
                                nclistInfo.Filters.Fields.Add(new FilterField { IsHidden = true, FieldName = "ILNoRefNo1", PropertyName = "Ref1", FilterValueArray = "0", FieldType = DataTypeEnum.ncInt });
                                f = new FilterField() { IsHidden = true, FieldName = "ILNoRefNo2", PropertyName = "Ref2", FilterValueArray = "0", FieldType = DataTypeEnum.ncInt };
                            }
                            else
                            {
                                nclistInfo.Filters.Fields.Add(new FilterField { IsHidden = true, FieldName = "ItemLotRefNo1", PropertyName = "Ref1", FilterValueArray = "0", FieldType = DataTypeEnum.ncInt });
                                f = new FilterField() { IsHidden = true, FieldName = "ItemLotRefNo2", PropertyName = "Ref2", FilterValueArray = "0", FieldType = DataTypeEnum.ncInt };

                            }

                        }
                        else
                        {
                            // Any other parent type throws here, but only when ParentId is above
                            // 0. Without a parent id the block is skipped and the list keeps just
                            // its cleared, empty fields.
                            throw new Exception("Unexpected Parent Type: " + nclistInfo.ParentType.ToString());
                        }

                    }
                }
                else if (nclistInfo.Type == RecordTypeEnum.etReorderAnalysisResultItem || nclistInfo.Type == RecordTypeEnum.ReorderAnalysisResultItem || nclistInfo.Type == RecordTypeEnum.ReorderAnalysisResultItemOrderingMode || nclistInfo.Type == RecordTypeEnum.etReorderAnalysisResultLocation || nclistInfo.Type == RecordTypeEnum.etReorderAnalysisResultBuyerTotal)
                {
                    // Reorder analysis result lists are filtered by run id, which is read from the
                    // service only when needed.
                    var service = new ReorderAnalysisResultItemService(AppSession);
                    // Stays 0 when the session already holds ROA_Id and the list type is not
                    // etReorderAnalysisResultItem, so those lists are filtered with ROIRId = 0.
                    int etROARunId = 0;

                    //Filter by RunId
                    if (System.Web.HttpContext.Current.Session["ROA_Id"] == null || (nclistInfo.Type == RecordTypeEnum.etReorderAnalysisResultItem && System.Web.HttpContext.Current.Session["ROA_Id"] != null)) //No Previous Run is viewed/Changing Filters for RunItem
                    {
                        // Reached when there is no ROA_Id in session, or for
                        // etReorderAnalysisResultItem whatever the session holds.
                        // GetRunId(ParentId) then supplies the run id used below.
                        // HttpContext.Current must carry a session for these reads to work.
                        etROARunId = service.GetRunId(nclistInfo.ParentId);
                    }

                    FilterField ff = new FilterField { IsHidden = true, PropertyName = "ROIRId", FilterValueArray = etROARunId.ToString(), FieldType = DataTypeEnum.ncInt };
                    f = ff;
                }
                else if(nclistInfo.Type == RecordTypeEnum.ReminderTaskGroup)
                {
                    // Reminder task groups are matched on their own Id equal to ParentId, not on a
                    // reference property.
                    FilterField ff = new FilterField { IsHidden = true, PropertyName = "Id", FilterValueArray = nclistInfo.ParentId.ToString(), FieldType = DataTypeEnum.ncInt };
                    f = ff;
                }
                else if (nclistInfo.Type == RecordTypeEnum.ActivityTaskGroup)
                {
                    // Activity task groups are scoped to the activity passed as parent.
                    FilterField ff = new FilterField { IsHidden = true, PropertyName = "ActivityRef.Id", FilterValueArray = nclistInfo.ParentId.ToString(), FieldType = DataTypeEnum.ncInt };
                    f = ff;
                }
                else if (nclistInfo.Type == RecordTypeEnum.VendorPricingPriceBreak)
                {

                    // VendorPricingPriceBreak clears existing fields before staging the vendor
                    // filter, so it ends with exactly one filter from this chain.
                    nclistInfo.Filters.Fields.Clear();
                    FilterField ff = new FilterField { IsHidden = true, PropertyName = "VendorRef.Id", FilterValueArray = nclistInfo.ParentId.ToString(), FieldType = DataTypeEnum.ncInt };
                    f = ff;
                }
                else if (nclistInfo.Type == RecordTypeEnum.PurchaseOrder)
                {
                    // Purchase orders as a child list take ParentId as the vendor id. ParentType
                    // is not checked here.
                    FilterField ff = new FilterField { IsHidden = true, PropertyName = "VendorRef.Id", FilterValueArray = nclistInfo.ParentId.ToString(), FieldType = DataTypeEnum.ncInt };
                    f = ff;
                }


                else if (nclistInfo.Type == RecordTypeEnum.SpecialPricing)
                {
                    // Special pricing uses the same vendor scoping as purchase orders.
                    FilterField ff = new FilterField { IsHidden = true, PropertyName = "VendorRef.Id", FilterValueArray = nclistInfo.ParentId.ToString(), FieldType = DataTypeEnum.ncInt };
                    f = ff;
                }

                else if (nclistInfo.Type == RecordTypeEnum.CustomerTransactionHeader)
                {
                    // Customer transaction headers are scoped to ParentId through CustomerRef.Id.
                    FilterField ff = new FilterField { IsHidden = true, PropertyName = "CustomerRef.Id", FilterValueArray = nclistInfo.ParentId.ToString(), FieldType = DataTypeEnum.ncInt };
                    f = ff;
                }

                else if (nclistInfo.Type == RecordTypeEnum.CustomerContactShortOrLongPrefix || nclistInfo.Type == RecordTypeEnum.Contact)
                {
                    // Both contact record types share the CustomerRef.Id scoping, again without
                    // checking ParentType.
                    FilterField ff = new FilterField { IsHidden = true, PropertyName = "CustomerRef.Id", FilterValueArray = nclistInfo.ParentId.ToString(), FieldType = DataTypeEnum.ncInt };
                    f = ff;
                }

                

                else if (nclistInfo.Type == RecordTypeEnum.ItemBinLocation)
                {
                    // Bin locations are scoped to the location passed as parent.
                    FilterField ff = new FilterField { IsHidden = true, PropertyName = "LocationRef.Id", FilterValueArray = nclistInfo.ParentId.ToString(), FieldType = DataTypeEnum.ncInt };
                    f = ff;
                }

                else if(nclistInfo.Type == RecordTypeEnum.ItemLotSerial && nclistInfo.ParentType == RecordTypeEnum.Vendor)
                {
                    //Filter by Vendor
                    FilterField ff = new FilterField { IsHidden = true, PropertyName = "VendorRef.Id", FilterValueArray = nclistInfo.ParentId.ToString(), FieldType = DataTypeEnum.ncInt };
                    f = ff;
                }

                else if (nclistInfo.Type == RecordTypeEnum.ItemLotSerial)
                {
                    //Filter by Item

                    FilterField ff = new FilterField { IsHidden = true, PropertyName = "ItemRef.Id", FilterValueArray = nclistInfo.ParentId.ToString(), FieldType = DataTypeEnum.ncInt };
                    // ItemLotSerial under any non-Vendor parent treats ParentId as an item id.
                    f = ff;
                }

                else if (nclistInfo.Type == RecordTypeEnum.ItemVendor)
                {
                    //Filter by Item

                    FilterField ff = new FilterField { IsHidden = true, PropertyName = "ItemRef.Id", FilterValueArray = nclistInfo.ParentId.ToString(), FieldType = DataTypeEnum.ncInt };
                    // Item vendors are scoped to the parent item.
                    f = ff;
                }

                else if (nclistInfo.Type == RecordTypeEnum.ItemLotSerialLocation)
                {
                    //Filter by Item

                    FilterField ff = new FilterField { IsHidden = true, PropertyName = "PrimaryItemRef.Id", FilterValueArray = nclistInfo.ParentId.ToString(), FieldType = DataTypeEnum.ncInt };
                    // Lot and serial locations match on PrimaryItemRef rather than ItemRef.
                    f = ff;
                }


                else if (nclistInfo.Type == RecordTypeEnum.ItemKitDeleteCost)
                {
                    //Filter by Item

                    FilterField ff = new FilterField { IsHidden = true, PropertyName = "KitComponentRef.Id", FilterValueArray = nclistInfo.ParentId.ToString(), FieldType = DataTypeEnum.ncInt };
                    // Kit delete-cost rows are matched through their kit component reference.
                    f = ff;
                }

                else if (nclistInfo.Type == RecordTypeEnum.ItemKitComponent)
                {
                    //Filter by Item

                    FilterField ff = new FilterField { IsHidden = true, PropertyName = "ItemRef.Id", FilterValueArray = nclistInfo.ParentId.ToString(), FieldType = DataTypeEnum.ncInt };
                    // Kit components are scoped to the parent item through ItemRef.Id.
                    f = ff;
                }

                else if (nclistInfo.Type == RecordTypeEnum.BOMStepTiming)
                {
                    //Filter by StepId

                    FilterField ff = new FilterField { IsHidden = true, PropertyName = "BOMStepId", FilterValueArray = nclistInfo.ParentId.ToString(), FieldType = DataTypeEnum.ncInt };
                    // BOM step timings use the plain BOMStepId column, not a Ref property path.
                    f = ff;
                }


                else if (nclistInfo.Type == RecordTypeEnum.BOMStep)
                {
                    //Filter by Step

                    FilterField ff = new FilterField { IsHidden = true, PropertyName = "BOMId", FilterValueArray = nclistInfo.ParentId.ToString(), FieldType = DataTypeEnum.ncInt };
                    // BOM steps are scoped by the plain BOMId column.
                    f = ff;
                }


                else if (nclistInfo.Type == RecordTypeEnum.etScratchPadCheckResultsNCList)
                {
                    //Filter by Check Id

                    FilterField ff = new FilterField { IsHidden = true, PropertyName = "RecordType", FilterValueArray = nclistInfo.ParentId.ToString(), FieldType = DataTypeEnum.ncInt };
                    // The scratch pad check results list compares its RecordType column with
                    // ParentId, so here ParentId carries a record type value rather than a record
                    // id.
                    f = ff;
                }

                else if (nclistInfo.LayoutType == LayoutTypeEnum.ChildList && nclistInfo.Type == RecordTypeEnum.ShipDoc && nclistInfo.ParentType == RecordTypeEnum.SalesOrder)
                {
                    //Make filter for Inner joins
                    FilterField ff = new FilterField { IsHidden = true, PropertyName = "DocNo", FilterValueArray = nclistInfo.ParentId.ToString(), InSelectStatement = SystemConsts.INSELECT_SHIPDOCS_SALESORDER };
                    f = ff;
                }
                else if (nclistInfo.LayoutType == LayoutTypeEnum.ChildList && nclistInfo.Type == RecordTypeEnum.Receiver && nclistInfo.ParentType == RecordTypeEnum.PurchaseOrder)
                {
                    //Make filter for Inner joins
                    FilterField ff = new FilterField { IsHidden = true, PropertyName = "DocNo", FilterValueArray = nclistInfo.ParentId.ToString(), InSelectStatement = SystemConsts.INSELECT_RECEIVERS_PURCHASEORDER };
                    f = ff;
                }
                else if ((nclistInfo.Type == RecordTypeEnum.SalesOrder || nclistInfo.Type == RecordTypeEnum.Quote || nclistInfo.Type == RecordTypeEnum.ShipDoc) || (nclistInfo.Type == RecordTypeEnum.BatchInvoice))
                {
                    if (nclistInfo.LayoutType == LayoutTypeEnum.ChildList)
                    {
                        FilterField ff = new FilterField { IsHidden = true, PropertyName = "CustomerRef.Id", FilterValueArray = nclistInfo.ParentId.ToString(), FieldType = DataTypeEnum.ncInt };
                        f = ff;
                    }
                }
                
                else if (nclistInfo.Type == RecordTypeEnum.Event)
                {
                    FilterField ff = new FilterField { IsHidden = true, PropertyName = "EntityId", FilterValueArray = nclistInfo.ParentId.ToString(), FieldType = DataTypeEnum.ncInt };
                    f = ff;
                    // Events need the parent id in EntityId and the parent's record type, so rows
                    // of another record type with the same id are excluded. The type filter is
                    // added now and the id filter at the end.
                    nclistInfo.Filters.Fields.Add(new FilterField { IsHidden = true, PropertyName = "RecordType", FilterValueArray = ((int)nclistInfo.ParentType).ToString(), FieldType = DataTypeEnum.ncInt });
                }

                else if (nclistInfo.Type == RecordTypeEnum.Attachment)
                {
                    FilterField ff = new FilterField { IsHidden = true, PropertyName = "EntityId", FilterValueArray = nclistInfo.ParentId.ToString(), FieldType = DataTypeEnum.ncInt };
                    f = ff;
                    // Attachments use the same EntityId plus RecordType pair as events.
                    nclistInfo.Filters.Fields.Add(new FilterField { IsHidden = true, PropertyName = "RecordType", FilterValueArray = ((int)nclistInfo.ParentType).ToString(), FieldType = DataTypeEnum.ncInt });
                }
                else if (nclistInfo.Type == RecordTypeEnum.LaborSchedule)
                {
                    //DocNo is TempId
                    int tempId = 0;

                    // LaborSchedule's WOID filter falls back to 0 when ParentId is 0. Otherwise
                    // WorkOrderHelper.GetDocId maps the parent id and type to the value compared
                    // with WOID.
                    if (nclistInfo.ParentId != 0)
                    {
                        tempId = WorkOrderHelper.GetDocId(AppSession, nclistInfo.ParentId, nclistInfo.ParentType);
                    }

                    FilterField ff = new FilterField { IsHidden = true, PropertyName = "WOID", FilterValueArray = tempId.ToString(), FieldType = DataTypeEnum.ncInt };
                    f = ff;
                }

                else if (nclistInfo.Type == RecordTypeEnum.Material)
                {
                    //DocNo
                    FilterField ff = new FilterField { IsHidden = true, PropertyName = "DocNo", FilterValueArray = nclistInfo.ParentId.ToString(), FieldType = DataTypeEnum.ncInt };
                    // Materials pair DocNo = ParentId with TranType = the parent record type as an
                    // int. The TranType filter is added immediately and DocNo at the end.
                    f = ff;

                    //Filter by TranType
                    nclistInfo.Filters.Fields.Add(new FilterField { IsHidden = true, PropertyName = "TranType", FilterValueArray = ((int)nclistInfo.ParentType).ToString(), FieldType = DataTypeEnum.ncInt });

                }
                else if(nclistInfo.Type == RecordTypeEnum.QuoteRFQ) // the requests for quotes (RFQItem, QuoteRfq: one list)
                {                    
                    //Filter by ParentId
                    FilterField ff = new FilterField { IsHidden = true, PropertyName = "DocNo", FilterValueArray = nclistInfo.ParentId.ToString(), InSelectStatement = nclistInfo.ParentType == RecordTypeEnum.Quote ? SystemConsts.INSELECT_QUOTE_RFQ : SystemConsts.INSELECT_SO_RFQ };
                    f = ff;     
                }
                else if (nclistInfo.Type == RecordTypeEnum.WorkOrderStep)
                {
                    // Work order steps are matched by WOPID against ParentId.
                    FilterField ff = new FilterField { IsHidden = true, PropertyName = "WOPID", FilterValueArray = nclistInfo.ParentId.ToString(), FieldType = DataTypeEnum.ncInt };
                    f = ff;
                }
                else if (nclistInfo.Type == RecordTypeEnum.PickSheetOrShipPackageItem && nclistInfo.ParentType != RecordTypeEnum.ShipPackage)
                {
                    FilterField ff = new FilterField { IsHidden = true, PropertyName = "LotOrSerialRef.Id", FilterValueArray = nclistInfo.ParentId.ToString(), FieldType = DataTypeEnum.ncInt };
                    f = ff;
                }
                else if (nclistInfo.Type == RecordTypeEnum.ShipPackage)
                {
                    // Ship packages match DocNo directly against ParentId.
                    FilterField ff = new FilterField { IsHidden = true, PropertyName = "DocNo", FilterValueArray = nclistInfo.ParentId.ToString(), FieldType = DataTypeEnum.ncInt };
                    f = ff;
                }
                else if (nclistInfo.Type == RecordTypeEnum.PickSheetOrShipPackageItemBin)
                {
                    // Package item bins compare their ParentId column with the list's ParentId.
                    FilterField ff = new FilterField { IsHidden = true, PropertyName = "ParentId", FilterValueArray = nclistInfo.ParentId.ToString(), FieldType = DataTypeEnum.ncInt };
                    f = ff;
                }
                else if (nclistInfo.Type == RecordTypeEnum.RepairOrderLinkedTransaction)
                {
                    //Filter by ParentId
                    nclistInfo.Filters.Fields.Add(new FilterField { IsHidden = true, PropertyName = "DocNo", Operator = FilterOpEnum.ncIn, InSelectStatement = SystemConsts.INSELECT_REPAIRORDER_HISTORY.Replace("{!filter}", nclistInfo.ParentId.ToString()), FieldType = DataTypeEnum.ncInt });
                }
                else if (nclistInfo.Type == RecordTypeEnum.Task || nclistInfo.Type == RecordTypeEnum.TaskClosed || nclistInfo.Type == RecordTypeEnum.Activity)
                {
                    //Filter by InviteeMasterId
                    nclistInfo.Filters.Fields.Add(new FilterField { IsHidden = true, PropertyName = "InviteeMasterId", Operator = FilterOpEnum.ncIsNull, FieldType = DataTypeEnum.ncInt });

                    //for obj or etc.
                    if (UIHelper.IsDocType(nclistInfo.ParentType, AppSession))
                    {
                        // Tasks, closed tasks and activities always get InviteeMasterId IS NULL
                        // first. Document parents (per UIHelper.IsDocType) add RelatedToDocNo here
                        // and stage RelatedToDocType. A Contact parent stages only ContactRef.Id.
                        // Any other parent adds RelatedToEntityRef.Id and stages
                        // RelatedToEntityType.
                        f = new FilterField() { IsHidden = true, PropertyName = "RelatedToDocNo", FilterValueArray = nclistInfo.ParentId.ToString(), FieldType = DataTypeEnum.ncInt };
                        nclistInfo.Filters.Fields.Add(f);

                        f = new FilterField() { IsHidden = true, PropertyName = "RelatedToDocType", FilterValueArray = ((int)nclistInfo.ParentType).ToString(), FieldType = DataTypeEnum.ncInt };
                    }
                    else if(nclistInfo.ParentType == RecordTypeEnum.Contact)
                    {
                        f = new FilterField() { IsHidden = true, PropertyName = "ContactRef.Id", FilterValueArray = nclistInfo.ParentId.ToString(), FieldType = DataTypeEnum.ncInt };
                    }
                    else
                    {
                        f = new FilterField() { IsHidden = true, PropertyName = "RelatedToEntityRef.Id", FilterValueArray = nclistInfo.ParentId.ToString(), FieldType = DataTypeEnum.ncInt };
                        nclistInfo.Filters.Fields.Add(f);

                        f = new FilterField() { IsHidden = true, PropertyName = "RelatedToEntityType", FilterValueArray = ((int)nclistInfo.ParentType).ToString(), FieldType = DataTypeEnum.ncInt };
                    }


                    // TaskClosed keeps IsClosed = 1, Task keeps IsClosed = 0, and Activity gets
                    // neither. These are added before the staged relation filter, which follows
                    // after the chain.
                    if (nclistInfo.Type == RecordTypeEnum.TaskClosed)
                    {
                        nclistInfo.Filters.Fields.Add(new FilterField() { IsHidden = true, PropertyName = "IsClosed", FilterValueArray = "1", FieldType = DataTypeEnum.ncYesNo });
                    }
                    else if (nclistInfo.Type == RecordTypeEnum.Task)
                    {
                        nclistInfo.Filters.Fields.Add(new FilterField() { IsHidden = true, PropertyName = "IsClosed", FilterValueArray = "0", FieldType = DataTypeEnum.ncYesNo });
                    }
                }

                else if (nclistInfo.Type == RecordTypeEnum.ItemAlias)
                {
                    //Filter by ItemId
                    f = new FilterField { IsHidden = true, PropertyName = "ItemRef.Id", FilterValueArray = nclistInfo.ParentId.ToString(), FieldType = DataTypeEnum.ncInt };
                }
                else if (nclistInfo.Type == RecordTypeEnum.LaborScheduleWorkOrder)
                {
                    //Filter by DocNo
                    f = new FilterField { IsHidden = true, PropertyName = "DocNo", FilterValueArray = nclistInfo.ParentId.ToString(), FieldType = DataTypeEnum.ncInt };
                }

                else if (nclistInfo.Type == RecordTypeEnum.BinLevelTransaction)
                {
                    // Bin level transactions pick the reference from the parent type: Item uses
                    // ItemRef.Id, LotOrSerial uses LotOrSerialRef.Id, and any other parent is
                    // treated as a location.
                    if (nclistInfo.ParentType == RecordTypeEnum.Item)
                    {
                        f = new FilterField { IsHidden = true, PropertyName = "ItemRef.Id", FilterValueArray = nclistInfo.ParentId.ToString(), FieldType = DataTypeEnum.ncInt };
                    }
                    else if (nclistInfo.ParentType == RecordTypeEnum.LotOrSerial)
                    {
                        f = new FilterField { IsHidden = true, PropertyName = "LotOrSerialRef.Id", FilterValueArray = nclistInfo.ParentId.ToString(), FieldType = DataTypeEnum.ncInt };
                    }
                    else
                    {
                        //Filter by Location
                        f = new FilterField { IsHidden = true, PropertyName = "LocationRef.Id", FilterValueArray = nclistInfo.ParentId.ToString(), FieldType = DataTypeEnum.ncInt };
                    }
                }

                else if (nclistInfo.Type == RecordTypeEnum.etScratchPadOpenPOs || nclistInfo.Type == RecordTypeEnum.etScratchPadCheckResults || nclistInfo.Type == RecordTypeEnum.etScratchPadStockStatusItems)
                {
                    // The parent type is first mapped to a role record type. An Item role filters
                    // by item. RepairOrderRole adds an Id IN filter from the linked-transactions
                    // statement, with ParentId in place of {!filter}. Every other role filters by
                    // location.
                    RecordTypeEnum roleRecordType = DataServiceHelper.GetRecordTypeEnumForRole(nclistInfo.ParentType);

                    if (roleRecordType == RecordTypeEnum.Item)
                    {
                        f = new FilterField { IsHidden = true, PropertyName = "ItemRef.Id", FilterValueArray = nclistInfo.ParentId.ToString(), FieldType = DataTypeEnum.ncInt };
                    }
                    else if (roleRecordType == RecordTypeEnum.RepairOrderRole)
                    {
                        // Added directly, so f stays null for the repair order role.
                        nclistInfo.Filters.Fields.Add(new FilterField { IsHidden = true, PropertyName = "Id", Operator = FilterOpEnum.ncIn, InSelectStatement = SystemConsts.INSELECT_REPAIRORDER_LINKEDTRANSACTIONS.Replace("{!filter}", nclistInfo.ParentId.ToString()), FieldType = DataTypeEnum.ncInt });
                    }
                    else
                    {
                        f = new FilterField { IsHidden = true, PropertyName = "LocationRef.Id", FilterValueArray = nclistInfo.ParentId.ToString(), FieldType = DataTypeEnum.ncInt };
                    }
                }

                else if (nclistInfo.Type == RecordTypeEnum.PriceLevelLine)
                {
                    // PriceLevelLine replaces the whole field list, dropping earlier filters,
                    // before staging its price level filter. The adjustment types below keep the
                    // existing fields.
                    nclistInfo.Filters.Fields = new List<FilterField>();
                    f = new FilterField { IsHidden = true, PropertyName = "PriceLevelRef.Id", FilterValueArray = nclistInfo.ParentId.ToString(), FieldType = DataTypeEnum.ncInt };
                }
                else if (nclistInfo.Type == RecordTypeEnum.PriceLevelItemAdjustment || nclistInfo.Type == RecordTypeEnum.PriceLevelCategoryAdjustment || nclistInfo.Type == RecordTypeEnum.PriceLevelCustomerAdjustment || nclistInfo.Type == RecordTypeEnum.PriceLevelVendorAdjustment)
                {
                    // All four price level adjustment types share the PriceLevelRef.Id scoping.
                    f = new FilterField { IsHidden = true, PropertyName = "PriceLevelRef.Id", FilterValueArray = nclistInfo.ParentId.ToString(), FieldType = DataTypeEnum.ncInt };
                }
                else if (nclistInfo.Type == RecordTypeEnum.BatchShipSalesInvoice || nclistInfo.Type == RecordTypeEnum.etBatchShipSalesOrderItems)
                {
                    // Batch ship lists stage TranType from the parent record type and add it, then
                    // stage DocNo = ParentId for the end of the chain.
                    f = new FilterField { IsHidden = true, PropertyName = "TranType", FilterValueArray = ((int)nclistInfo.ParentType).ToString(), FieldType = DataTypeEnum.ncInt };

                    nclistInfo.Filters.Fields.Add(f);
                    f = new FilterField { IsHidden = true, PropertyName = "DocNo", FilterValueArray = nclistInfo.ParentId.ToString(), FieldType = DataTypeEnum.ncInt };
                }


                else if (nclistInfo.Type == RecordTypeEnum.BacthShipInvoiceNumber)
                {
                    // Same two-step pattern, on the CRTranTypeRaw and DocRefRaw.Id columns.
                    f = new FilterField { IsHidden = true, PropertyName = "CRTranTypeRaw", FilterValueArray = ((int)nclistInfo.ParentType).ToString(), FieldType = DataTypeEnum.ncInt };

                    nclistInfo.Filters.Fields.Add(f);
                    f = new FilterField { IsHidden = true, PropertyName = "DocRefRaw.Id", FilterValueArray = nclistInfo.ParentId.ToString(), FieldType = DataTypeEnum.ncInt };

                }
                else if (nclistInfo.Type == RecordTypeEnum.ItemDependency)
                {
                    // Under a sales order, ItemDependency matches the TargetInfo side by TranType
                    // and DocNo. Under a work order it uses an Id IN statement with ParentId as
                    // {!filter}. Under anything else it matches the SourceInfo side by TranType
                    // and DocNo.
                    if (nclistInfo.ParentType == RecordTypeEnum.SalesOrder)
                    {
                        f = new FilterField { IsHidden = true, PropertyName = "TargetInfo.TranType", FilterValueArray = ((int)nclistInfo.ParentType).ToString(), FieldType = DataTypeEnum.ncInt };

                        nclistInfo.Filters.Fields.Add(f);
                        f = new FilterField { IsHidden = true, PropertyName = "TargetInfo.DocNo", FilterValueArray = nclistInfo.ParentId.ToString(), FieldType = DataTypeEnum.ncInt };
                    }



                    else if (nclistInfo.ParentType == RecordTypeEnum.WorkOrder)
                    {
                        //Filter by Work Order Steps
                        f = new FilterField { IsHidden = true, PropertyName = "Id", Operator = FilterOpEnum.ncIn, InSelectStatement = SystemConsts.INSELECT_WORKORDER_DEPENDENCY.Replace("{!filter}", nclistInfo.ParentId.ToString()) };

                    }
                    else
                    {
                        //Filter by SourceInfo.TranType
                        f = new FilterField { IsHidden = true, PropertyName = "SourceInfo.TranType", FilterValueArray = ((int)nclistInfo.ParentType).ToString(), FieldType = DataTypeEnum.ncInt };

                        nclistInfo.Filters.Fields.Add(f);
                        f = new FilterField { IsHidden = true, PropertyName = "SourceInfo.DocNo", FilterValueArray = nclistInfo.ParentId.ToString(), FieldType = DataTypeEnum.ncInt };
                    }

                }

                else if (nclistInfo.Type == RecordTypeEnum.ItemDependencyList)
                {
                    // Under a sales order, ItemDependencyList resolves both TranType and DocNo
                    // through in-select statements, with the parent type in {!filter2} and
                    // ParentId in {!filter}. Other parents use plain TranType and DocNo values.
                    if (nclistInfo.ParentType == RecordTypeEnum.SalesOrder)
                    {
                        f = new FilterField { IsHidden = true, PropertyName = "TranType", Operator = FilterOpEnum.ncIn, InSelectStatement = SystemConsts.INSELECT_DOC_DEPENDENCY_TARGET_TRANTYPE.Replace("{!filter2}", ((int)nclistInfo.ParentType).ToString()).Replace("{!filter}", nclistInfo.ParentId.ToString()) };

                        nclistInfo.Filters.Fields.Add(f);
                        f = new FilterField { IsHidden = true, PropertyName = "DocNo", Operator = FilterOpEnum.ncIn, InSelectStatement = SystemConsts.INSELECT_DOC_DEPENDENCY_TARGET_DOC.Replace("{!filter2}", ((int)nclistInfo.ParentType).ToString()).Replace("{!filter}", nclistInfo.ParentId.ToString()) };
                    }
                    else
                    {
                        f = new FilterField { IsHidden = true, PropertyName = "TranType", FilterValueArray = ((int)nclistInfo.ParentType).ToString(), FieldType = DataTypeEnum.ncInt };

                        nclistInfo.Filters.Fields.Add(f);
                        f = new FilterField { IsHidden = true, PropertyName = "DocNo", FilterValueArray = nclistInfo.ParentId.ToString(), FieldType = DataTypeEnum.ncInt };
                    }
                }

                else if (nclistInfo.Type == RecordTypeEnum.etBatchShipPackingList)
                {
                    // Batch ship packing lists discard every earlier filter and add their single
                    // parent filter directly, leaving f null.
                    nclistInfo.Filters.Fields = new List<FilterField>();

                    nclistInfo.Filters.Fields.Add(new FilterField { IsHidden = true, PropertyName = "BatchShipSalesOrdersId", FilterValueArray = nclistInfo.ParentId.ToString(), FieldType = DataTypeEnum.ncInt });

                }
                else if (nclistInfo.Type == RecordTypeEnum.etBatchShipPackingListLines)
                {
                    nclistInfo.Filters.Fields = new List<FilterField>();

                    // This filter sets FieldName rather than PropertyName, unlike the packing list
                    // branch above.
                    nclistInfo.Filters.Fields.Add(new FilterField { IsHidden = true, FieldName = "BacthShipSOLineId", FilterValueArray = nclistInfo.ParentId.ToString(), FieldType = DataTypeEnum.ncInt });

                }

                // Appends the one staged filter. Branches that never assign f add nothing here,
                // and neither do repair order child lists with ParentId 0 or below.
                if (f != null)
                {
                    nclistInfo.Filters.Fields.Add(f);
                }
            }

            // Apply Dashboard filters
            else
            {
                // Dashboard Task lists get the default open-task filters only when isLoaded is
                // false. A call with isLoaded true leaves the fields as they are at this step.
                if (nclistInfo.LayoutType == LayoutTypeEnum.DashBoardList || nclistInfo.LayoutType == LayoutTypeEnum.DashBoardList)
                {
                    if (isLoaded == false)
                    {
                        if (nclistInfo.Type == RecordTypeEnum.Task)
                        {
                            SetDashBoardOpenTasksFilters(nclistInfo);
                        }
                    }
                }

                // Embedded Task lists keep open tasks assigned to the current user's AOId whose
                // RelatedToEntityRef.Id is not 0 and whose entity type is customer or lead.
                // IsClosed is the only one of these filters left visible.
                if (nclistInfo.LayoutType == LayoutTypeEnum.EmbededForm && nclistInfo.Type == RecordTypeEnum.Task)
                {
                    nclistInfo.Filters.Fields.Add(new FilterField() { PropertyName = "IsClosed", FilterValueArray = "0" , FieldType = DataTypeEnum.ncYesNo });
                    nclistInfo.Filters.Fields.Add(new FilterField() { IsHidden = true, PropertyName = "AssignedToRef.Id", FilterValueArray = AppSession.AOId.ToString(), FieldType = DataTypeEnum.ncInt });
                    nclistInfo.Filters.Fields.Add(new FilterField() { IsHidden = true, PropertyName = "RelatedToEntityRef.Id", FilterValueArray = "0", Operator = FilterOpEnum.ncNotEqualTo, FieldType = DataTypeEnum.ncInt });

                    // The record types are joined with commas for the IN operator, so two ints a
                    // and b become "a,b".
                    List<int> taskEntityTypes = new List<int>() { (int)RecordTypeEnum.Customer, (int)RecordTypeEnum.Lead };

                    nclistInfo.Filters.Fields.Add(new FilterField() { IsHidden = true, PropertyName = "RelatedToEntityType", FilterValueArray = String.Join(",", taskEntityTypes), Operator = FilterOpEnum.ncIn, FieldType = DataTypeEnum.ncInt });

                }

                else if (nclistInfo.LayoutType == LayoutTypeEnum.EmbededForm && nclistInfo.Type == RecordTypeEnum.BatchShip)
                {
                    // Embedded batch ship forms are scoped by BatchShipId = ParentId.
                    nclistInfo.Filters.Fields.Add(new FilterField() { IsHidden = true, PropertyName = "BatchShipId", FilterValueArray = nclistInfo.ParentId.ToString(), FieldType = DataTypeEnum.ncInt });
                }
            }

            // an activity's files (its attachment tab, activity/GetActivityAttachmentPopHTML): those of the activity passed as parent
            if (nclistInfo.Type == RecordTypeEnum.ActivityAttachment && nclistInfo.ParentId > 0)
            {
                // Runs for every layout, so an activity's attachments are scoped to it whether or
                // not the list is a child list. ParentId 0 adds nothing.
                nclistInfo.Filters.Fields.Add(new FilterField { IsHidden = true, PropertyName = "ActivityRef.Id", FilterValueArray = nclistInfo.ParentId.ToString(), FieldType = DataTypeEnum.ncInt });
            }

            if (nclistInfo.Type == RecordTypeEnum.AddItemRequestApprove)
            {
                // Adds a visible CreatedDateTime >= filter with no value set.
                nclistInfo.Filters.Fields.Add(new FilterField() { PropertyName = "CreatedDateTime", Operator = FilterOpEnum.ncGreaterThanOrEqualTo, FieldType = DataTypeEnum.ncDatetime });

            }
            else if (nclistInfo.Type == RecordTypeEnum.Reminder) // the reminders list (apphome/reminderList)
            {
                ActivityService service = new ActivityService(AppSession);
                // Reminders replace the entire field list with the service defaults, so filters
                // added earlier in this call are dropped. The role, location and sales-rep steps
                // below still append to the new list.
                nclistInfo.Filters.Fields = service.GetDefaultReminderFilters();
            }

            else if (nclistInfo.Type == RecordTypeEnum.HtmlDocument)
            {
                //Document record must be hidden
                nclistInfo.Filters.Fields.Add(new FilterField() { PropertyName = "Amount", Operator = FilterOpEnum.ncNotEqualTo, FilterValueArray = "0", IsHidden = true , FieldType = DataTypeEnum.ncQuantity});
            }

            if (nclistInfo.LayoutType == LayoutTypeEnum.EmbededForm)
            {
                // Embedded forms under a customer or lead are scoped by CustomerRef.Id. Tasks are
                // skipped because the embedded Task branch already limits them through
                // RelatedToEntityRef and AssignedToRef.
                if (nclistInfo.ParentType == RecordTypeEnum.Customer || nclistInfo.ParentType == RecordTypeEnum.Lead)
                {
                    if (nclistInfo.Type != RecordTypeEnum.Task)
                    {
                        nclistInfo.Filters.Fields.Add(new FilterField() { IsHidden = true, PropertyName = "CustomerRef.Id", FilterValueArray = nclistInfo.ParentId.ToString(), FieldType = DataTypeEnum.ncInt });
                    }
                }
            }

            if (nclistInfo.Type == RecordTypeEnum.Item && nclistInfo.LayoutType == LayoutTypeEnum.DashBoardList)
            {
                // Item dashboards exclude rows that have a StyleMatrixId, naming the table and
                // column directly instead of a property path.
                nclistInfo.Filters.Fields.Add(new FilterField() { IsHidden = true, TableName = "ItemInventory", FieldName = "StyleMatrixId", Operator = FilterOpEnum.ncIsNull, FieldType = DataTypeEnum.ncInt });
            }

            if ((nclistInfo.Type == RecordTypeEnum.ItemGroup))
            {
                // Item groups filter the tblMakeUseType.IsUIHidden column to 0 by table and column
                // name.
                nclistInfo.Filters.Fields.Add(new FilterField() {IsHidden = true,TableName= "tblMakeUseType", FieldName = "IsUIHidden", FilterValueArray = "0",  FieldType = DataTypeEnum.ncYesNo });
            }

            // Task dashboards are limited to the current user plus the user's groups, unless an
            // AssignedToRef.Id filter is already in the fields.
            if (nclistInfo.LayoutType == LayoutTypeEnum.DashBoardList && nclistInfo.Type == RecordTypeEnum.Task)
            {
                //Limit Reminder tasks to current user for Task Assignee
                if (nclistInfo.Filters.Fields.Where(f => f.PropertyName == "AssignedToRef.Id").Count() == 0) //OnlyAdd AssignedTo=AOId of TaskAssignee dashlet when Filters.Fields is empty
                {
                    if (AppSession.UserGroup != null && AppSession.UserGroup.Count() > 0)
                    {
                        // For example, UserGroup {4, 7} and AOId 12 give the IN list "4,7,12".
                        // With no groups the list is just the AOId.
                        nclistInfo.Filters.Fields.Add(new FilterField() { PropertyName = "AssignedToRef.Id", Operator = FilterOpEnum.ncIn, FilterValueArray = string.Join(",", AppSession.UserGroup) + "," + AppSession.AOId.ToString(), FieldType = DataTypeEnum.ncInt });
                    }
                    else
                    {
                        nclistInfo.Filters.Fields.Add(new FilterField() { PropertyName = "AssignedToRef.Id", Operator = FilterOpEnum.ncIn, FilterValueArray = AppSession.AOId.ToString(), FieldType = DataTypeEnum.ncInt });
                    }
                }
            }

            if (nclistInfo.Type == RecordTypeEnum.SyncQueue)
            {
                int syncJobId = 0;
                // Needs HttpContext.Current with session state. A stored value must be a boxed
                // int, or the cast below throws InvalidCastException.
                object sessionSyncJobId = System.Web.HttpContext.Current.Session["SyncJobId"];

                if (sessionSyncJobId != null)
                {
                    syncJobId = (int)sessionSyncJobId;
                }

                // With no job id in session the filter becomes SyncQJobId IS NULL; the "0" value
                // is still set, but the null operator is used. With job 9 in session it becomes
                // SyncQJobId = 9.
                nclistInfo.Filters.Fields.Add(new FilterField() { PropertyName = "SyncQJobId", Operator = syncJobId == 0 ? FilterOpEnum.ncIsNull : FilterOpEnum.ncEqualTo, FilterValueArray = syncJobId.ToString(), IsHidden = true, FieldType = DataTypeEnum.ncInt });
            }

            if (nclistInfo.Type == RecordTypeEnum.etScratchPadOpenPOs || nclistInfo.Type == RecordTypeEnum.etScratchPadCheckResults || nclistInfo.Type == RecordTypeEnum.etScratchPadStockStatusItems || nclistInfo.Type == RecordTypeEnum.BatchInvoice)
            {
                //Hide transaction types the role has no right to view
                Role role = SessionHelper.GetRole(AppSession.RoleId, null);

                // Each record type exception on which the role lacks View rights adds its own
                // TranType != filter, so a role missing two types gets two separate hidden
                // filters. Types without an exception entry are not checked.
                foreach (RecordTypeException exception in role.RecordTypeExceptions)
                {
                    if (!role.GetHasRight(exception.RecordType, RoleRightsEnum.View))
                    {
                        nclistInfo.Filters.Fields.Add(new FilterField() { PropertyName = "TranType", Operator = FilterOpEnum.ncNotEqualTo, FilterValueArray = ((int)exception.RecordType).ToString(), FieldType = DataTypeEnum.ncInt, IsHidden = true });
                    }
                }
            }


            // The location restriction applies only when the session holds a non-empty location
            // list, the list has property units, and it is not a repair order labor or component
            // list.
            if (AppSession.LocationFilter != null && AppSession.LocationFilter.Count() > 0)
            {
                if(nclistInfo.PropertyUnits != null && nclistInfo.Type != RecordTypeEnum.RepairOrderLineItemLabor && nclistInfo.Type != RecordTypeEnum.RepairOrderLineItemComponent)
                { 
                                          
                    //Add filter for Primary Location
                    if (nclistInfo.PropertyUnits.Where(p => p != null && p.ParentProperty == "LocationRef").Count() > 0)
                    {
                        // Skipped when a LocationRef.Id filter already exists, such as the one an
                        // ItemBinLocation child list staged, so that child filter stands alone.
                        if (nclistInfo.Filters.Fields.Where(f => f.PropertyName == "LocationRef.Id").Count() == 0)
                        {
                            // For example, LocationFilter {2, 5} gives LocationRef.Id IN "2,5".
                            nclistInfo.Filters.Fields.Add(new FilterField() { PropertyName = "LocationRef.Id", Operator = FilterOpEnum.ncIn, FilterValueArray = string.Join(",", AppSession.LocationFilter), FieldType = DataTypeEnum.ncInt, IsHidden = true });
                        }
                    }

                    //Add filter for From Location - ONLY for General Journals
                    if (nclistInfo.PropertyUnits.Where(p => p != null && p.ParentProperty == "FromLocationRef").Count() > 0)
                    {
                        // FromLocationRef follows the same rule: added only when that property is
                        // present and no FromLocationRef.Id filter exists yet.
                        if (nclistInfo.Filters.Fields.Where(f => f.PropertyName == "FromLocationRef.Id").Count() == 0)
                        {
                            nclistInfo.Filters.Fields.Add(new FilterField() { PropertyName = "FromLocationRef.Id", Operator = FilterOpEnum.ncIn, FilterValueArray = string.Join(",", AppSession.LocationFilter), FieldType = DataTypeEnum.ncInt, IsHidden = true });
                        }
                    }
                }
                
            }

            // The sales-rep restriction applies only when the session holds a non-empty sales rep
            // list and the list has property units.
            if (AppSession.SalesRefFilter != null && AppSession.SalesRefFilter.Count() > 0)
            {
                if (nclistInfo.PropertyUnits != null)
                {
                    //Add filter for Sales Rep
                    if (nclistInfo.PropertyUnits.Where(p => p != null && p.ParentProperty == "SalesRepRef").Count() > 0)
                    {
                        // Added only if no SalesRepRef.Id filter exists yet, so an earlier one is
                        // left untouched.
                        if (nclistInfo.Filters.Fields.Where(f => f.PropertyName == "SalesRepRef.Id").Count() == 0)
                        {
                            nclistInfo.Filters.Fields.Add(new FilterField() { PropertyName = "SalesRepRef.Id", Operator = FilterOpEnum.ncIn, FilterValueArray = string.Join(",", AppSession.SalesRefFilter), FieldType = DataTypeEnum.ncInt, IsHidden = true  });
                        }
                    }

                    // Scratch pad lists also restrict the related customer and the entity type,
                    // each only when that property is present and not already filtered.
                    if (nclistInfo.Type == RecordTypeEnum.etScratchPadCheckResults || nclistInfo.Type == RecordTypeEnum.etScratchPadOpenPOs || nclistInfo.Type == RecordTypeEnum.etScratchPadStockStatusItems)
                    {
                        //Add filter for Customer
                        if (nclistInfo.PropertyUnits.Where(p => p != null && p.ParentProperty == "RelatedToEntityRef").Count() > 0)
                        {
                            if (nclistInfo.Filters.Fields.Where(f => f.PropertyName == "RelatedToEntityRef.Id").Count() == 0)
                            {
                                // Customers are limited through a statement whose {!filter} is
                                // replaced by the comma-joined sales rep ids.
                                nclistInfo.Filters.Fields.Add(new FilterField() { PropertyName = "RelatedToEntityRef.Id", Operator = FilterOpEnum.ncIn, InSelectStatement = SystemConsts.INSELECT_REPS_IN_CUSTOMERS.Replace("{!filter}", String.Join(",", AppSession.SalesRefFilter)), FieldType = DataTypeEnum.ncInt, IsHidden = true });
                            }
                        }
                        //Add filter for RelatedToEntityType
                        if (nclistInfo.PropertyUnits.Where(p => p != null && p.ParentProperty == "RelatedToEntityType").Count() > 0)
                        {
                            if (nclistInfo.Filters.Fields.Where(f => f.PropertyName == "RelatedToEntityType").Count() == 0)
                            {
                                // The entity-type filter is the fixed pair 120 and 500, joined as
                                // "120,500" for the IN operator.
                                nclistInfo.Filters.Fields.Add(new FilterField() { PropertyName = "RelatedToEntityType", Operator = FilterOpEnum.ncIn, FilterValueArray = string.Join(",", new List<int> { 120, 500 }), FieldType = DataTypeEnum.ncInt, IsHidden = true });
                            }
                        }
                    }
                }
            }
        }
    }
}
