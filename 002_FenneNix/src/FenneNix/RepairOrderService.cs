using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using NLog;
using System.Threading.Tasks;

namespace FenneNix
{
    public class RepairOrderService : DataServiceAttributes<RepairOrder>
    {
        public RepairOrderService(SessionInfo session)
            : base(session, "tblRepairOrder", "ROID", RecordTypeEnum.RepairOrder, false)
        {
        }

        public override RepairOrder Load(int docNo)
        {
            return base.Load(docNo);
        }

        public RepairOrder LoadAll(int docNo, bool withFillBins = false)
        {
            RepairOrder data = Load(docNo);
            data.IsNew = false;
            data.AppSession = this.AppSession;
            data.LoadItemsAndComponents(withFillBins);
            return data;
        }

        public override RepairOrder Save(RepairOrder data)
        {
            DocNoHelper docNoHelper = new DocNoHelper(this.AppSession);
            data.IsNew = docNoHelper.IsNew(data);

            bool hadDB = false;
            if (DB == null)
                DB = AppSession.GetDBContext();
            else
                hadDB = true;

            data.AppSession = this.AppSession;
            if (RunSaveSubFunc())
            {
                // this is called even when data is Deactivated so service method gets an updated item ref and original item ref
                data.Calculate();
            }

            if (data._docWasVoided)
            {// this is set by DataHeaderService. Note can only be set after calling RunSaveSubFunc() because that's when the
                //  complete DB structure is loaded that contains the original and voided values
                // DocWasVoided is set when an existing transaction is voided, so it had been
                //  created before and had (or might) had items and component members.
                data.AppSession = this.AppSession;
                data.LineItems.Clear();
                data.LoadItemsAndComponents(true);
            }

            if (data.CustomerRef != null && data.CustomerRef.Id == 0)
                data.CustomerRef = null;

            if(!hadDB)
            {
                DB.OpenConnection();
                DB.StartTransaction();
            }
            try
            {
                // create the tabel to use for the Vendor/Customer voids.
                data.VoidIfNecessary(DB, true);
                // This is called before each donoloadchanges because it can alter the values that are used to make the adjustments
                data.ReopenROIfNecessary(DB, null);
                data.CloseROIfNecessary(DB);

                ConversionsHelper.PrepareDocForSave(data);
                data = base.Save(data);

                if(DB.HasTransaction && !hadDB)
                    DB.CommitTransaction();
            }
            catch
            {
                if (DB.HasTransaction && !hadDB)
                    DB.RollBackTransaction();
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
                ConversionsHelper.PrepareDocForDisplay(data);
            }
            return data;
        }

        public override bool Delete(int id)
        {
            DB = AppSession.GetDBContext();
            RepairOrder RO = LoadAll(id, true);
            
            if (RO.IsReadOnly)
                throw new Exception(Resources.ValidationErrors.DocIsReadOnly);

            try
            {
                bool result = base.Delete(id);

                SessionInfo sessionClone = ReflectionHelper.CopyCommonProperties(AppSession, new SessionInfo());

                Task.Factory.StartNew(() =>
                {
                    // Recalculates inventory availability for each itemRef
                    InventoryThreadHelper.RecalcAvailWithParam(sessionClone, RO.LineItems.SelectMany(i => i.ComponentItems).Select(l => l.ItemRef.Id).ToArray());

                    if (InventoryThreadHelper.DoLedger(sessionClone))
                    {
                        InventoryLedgerService invLedgerSrvc = new InventoryLedgerService(sessionClone);
                        
                        foreach(RepairOrderLineItem lineItem in RO.LineItems)
                            foreach (RepairOrderItemComponent roic in lineItem.ComponentItems)
                                if (ConversionsHelper.IsTrackQuantityType(roic.ItemType))
                                    foreach (FillBin bin in roic.Bins)
                                        if (roic.TrackLotOrSerial)
                                            foreach (FillLotOrSerial los in bin.LotOrSerials)
                                                invLedgerSrvc.Delete(RO, roic, los);
                                        else
                                            invLedgerSrvc.Delete(RO, roic, bin);

                        WipService srvc = new WipService(sessionClone);
                        srvc.Delete(RO.DocNo, RO.TranType);
                    }
                });
                return result;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
        }

        public SalesOrder CreateReplacementSalesOrder(RepairOrder RO, int roiId)
        {
            RepairOrderLineItem roi = RO.LineItems.Where(i => i.Id == roiId).FirstOrDefault();
            if (!PreLinkedDocValidation(RecordTypeEnum.SalesOrder, RO, roi))
                return null;

            RepairOrderLineItemService rois = new RepairOrderLineItemService(AppSession);

            ShipDocLineItem sdli = rois.GetShipDocLineItem(RO.CustomerRef.Id, roi.ItemRef.Id, roi.LotOrSerialNo);

            try
            {
                // create the new doc
                SalesOrder doc = new SalesOrder(AppSession);
                doc.IsNew = true;
                doc.CustomerRef = RO.CustomerRef;
                doc.ShipToRef = RO.ShipToRef;
                doc.CustomerPO = RO.CustomerPO;
                doc.TermRef = RO.TermRef;
                doc.SalesRepRef = RO.SalesRepRef;
                doc.ClassRef = RO.ClassRef;
                doc.LocationRef = roi.LocationRef;
                doc.Date = RO.Date;
                doc.PromiseDate = RO.EstCompletionDate;
                doc.Memo = String.Format(Resources.EmailMsgs.SOROMemo, RO.DocNo);
                DocNoHelper helper = new DocNoHelper(AppSession);
                doc.DocNo = helper.GetDocNo(true, 0, RecordTypeEnum.SalesOrder);

                // save it. We need to save it before we can add child records. DocNo needs to be set before saving
                SalesOrderService srvc = new SalesOrderService(AppSession);
                doc = srvc.Save(doc);

                RegularSalesOrderLineItem lineItem = null;

                // add the line item after doc is saved
                if (sdli != null)
                {// the item had been Shipped to the customer at some point and so we can use the sold price
                    ShipDoc sd = new ShipDocService(AppSession).Load(sdli.DocNo);
                    decimal price = ConversionsHelper.GetDisplayAmount(sdli.UomConversionRate, sdli.Price, sd.ExchangeRate);
                    lineItem = doc.AddRegularSalesOrderLineItem(roi.ItemRef.Id, roi.Quantity, price);
                }
                else
                {
                    lineItem = doc.AddRegularSalesOrderLineItem(roi.ItemRef.Id, roi.Quantity);
                }

                lineItem.LineInstructions = roi.TechNote;
                doc.SaveRegularSalesOrderLineItem(lineItem);

                if (RO.DiscountRef != null)
                {
                    doc.DiscountRef = RO.DiscountRef;
                    doc.DiscountAmount = RO.DiscountAmount;
                }

                doc = srvc.Save(doc);

                SaveDocLink(RecordTypeEnum.SalesOrder, doc, roi);

                return doc;

            }
            catch
            {
                throw;
            }
        }

        public CustomerReturn IssueCustomerReturn(RepairOrder RO, int roiId)
        {
            RepairOrderLineItem roi = RO.LineItems.Where(i => i.Id == roiId).FirstOrDefault();
            if (!PreLinkedDocValidation(RecordTypeEnum.CustomerReturn, RO, roi))
                return null;

            RepairOrderLineItemService rois = new RepairOrderLineItemService(AppSession);

            ShipDocLineItem sdli = rois.GetShipDocLineItem(RO.CustomerRef.Id, roi.ItemRef.Id, roi.LotOrSerialNo);

            try
            {
                // create the new doc
                CustomerReturn doc = new CustomerReturn();
                doc.AppSession = AppSession;
                doc.IsNew = true;
                doc.CustomerRef = RO.CustomerRef;
                doc.ShipToRef = RO.ShipToRef;
                doc.CustomerPO = RO.CustomerPO;
                doc.TermRef = RO.TermRef;
                doc.SalesRepRef = RO.SalesRepRef;
                doc.ClassRef = RO.ClassRef;
                doc.LocationRef = roi.LocationRef;
                doc.Date = AppSession.GetUserCurrentDateTime();
                doc.Memo = String.Format(Resources.EmailMsgs.DocROMemo, Resources.ClassNames.CustomerReturn, RO.DocNo);
                DocNoHelper helper = new DocNoHelper(AppSession);
                doc.DocNo = helper.GetDocNo(true, 0, RecordTypeEnum.CustomerReturn);

                // save it. We need to save it before we can add child records. DocNo needs to be set before saving
                CustomerReturnService srvc = new CustomerReturnService(AppSession);
                doc = srvc.Save(doc);

                ShipDocLineItem lineItem = null;

                // add the line item after doc is saved
                if (sdli != null)
                {// the item had been Shipped to the customer at some point and so we can use the sold price
                    ShipDoc sd = new ShipDocService(AppSession).Load(sdli.DocNo);
                    decimal price = ConversionsHelper.GetDisplayAmount(sdli.UomConversionRate, sdli.Price, sd.ExchangeRate);
                    lineItem = doc.AddShipDocLineItem(roi.ItemRef.Id, roi.Quantity, price);
                }
                else
                {
                    lineItem = doc.AddShipDocLineItem(roi.ItemRef.Id, roi.Quantity);
                }
                lineItem.LineInstructions = roi.TechNote;

                lineItem = doc.SaveShipDocLineItem(lineItem);

                if (lineItem.TrackLotOrSerial)
                {
                    DocFillLotOrSerial bin = new DocFillLotOrSerial()
                    {
                        ItemRef = lineItem.ItemRef,
                        LotOrSerialNo = roi.LotOrSerialNo,
                        BinRef = roi.BinRef,
                        Quantity = ConversionsHelper.GetDisplayQty(lineItem.UomConversionRate, roi.Quantity)
                    };
                    lineItem.SaveFillLotOrSerial(AppSession, doc, bin);
                }

                if (RO.DiscountRef != null)
                {
                    doc.DiscountRef = RO.DiscountRef;
                    doc.DiscountAmount = RO.DiscountAmount;
                }

                // save it
                doc = srvc.Save(doc);

                SaveDocLink(RecordTypeEnum.CustomerReturn, doc, roi);

                roi.ReceivedDate = doc.Date;
                rois.UpdateSingle(roi.Id, roi.ReceivedDate.Value, "ReceivedDate");

                return doc;

            }
            catch
            {
                throw;
            }
        }

        public VendorReturn IssueVendorReturn(RepairOrder RO, int roiId)
        {
            RO.AppSession = AppSession;
            RepairOrderLineItem roi = RO.LineItems.Where(i => i.Id == roiId).FirstOrDefault();
            if (!PreLinkedDocValidation(RecordTypeEnum.VendorReturn, RO, roi))
                return null;

            RepairOrderLineItemService rois = new RepairOrderLineItemService(AppSession);

            ReceiverLineItem rli = rois.GetReceiverLineItem(roi.ItemRef.Id, roi.LotOrSerialNo);

            int docNo = 0;

            bool wasClosed = false;

            decimal exchRate = 1m;
            decimal vendorCost = 0m;
            int vendId = 0;
            if (rli != null)
            {// the item had been received into inventory at some point and so we can use the purchase cost
                Receiver receiver = new ReceiverService(AppSession).Load(rli.DocNo);
                exchRate = receiver.ExchangeRate;
                vendId = receiver.VendorRef.Id;

            }
            else
            {
                // if there was not a previous purchase then we'll get the acquisition cost of the last vendor

                List<FilterField> filters = new List<FilterField>();
                filters.Add(new FilterField()
                {
                    IsHidden = true,
                    PropertyName = "ItemRef.Id",
                    FilterValueArray = String.Format("{0}", roi.ItemRef.Id),
                    FieldType = DataTypeEnum.ncInt
                });

                // load the ItemVendors based on the ItemRef
                ItemVendorService ivsrv = new ItemVendorService(AppSession);
                List<ItemVendor> ivs = ivsrv.List(filters);
                if (ivs.Count() == 0)
                {//vendors must exist
                    throw new Exception(Resources.ValidationErrors.NoItemVendors);
                }

                ItemVendor defaultIV = ivs.Where(v => v.IsDefault).FirstOrDefault();
                // if nothing tagged as default then we get the first ItemVendor
                if (defaultIV == null)
                    defaultIV = ivs.FirstOrDefault();

                if (defaultIV.VendorRef != null)
                    vendId = defaultIV.VendorRef.Id;
                vendorCost = defaultIV.Cost;
                Vendor vendor = new VendorService(AppSession).Load(defaultIV.VendorRef.Id);
                if (vendor.CurrencyRef != null)
                    exchRate = new CurrencyService(AppSession).Load(vendor.CurrencyRef.Id).ExchangeRate;
            }

            // create the new VendorReturn
            VendorReturn doc = null;
            VendorReturnService srvc = new VendorReturnService(AppSession);

            try
            {
                RO.CloseROI(roi, null, false);
                wasClosed = true;

                // create the new doc
                doc = new VendorReturn();
                doc.AppSession = AppSession;
                doc.IsNew = true;
                doc.VendorRef = new EntityRef() { Id = vendId };
                doc.TermRef = RO.TermRef;
                doc.ClassRef = RO.ClassRef;
                doc.LocationRef = roi.LocationRef;
                doc.Date = AppSession.GetUserCurrentDateTime();
                doc.Memo = String.Format(Resources.EmailMsgs.DocROMemo, Resources.ClassNames.VendorReturn, RO.DocNo);
                DocNoHelper helper = new DocNoHelper(AppSession);
                doc.DocNo = helper.GetDocNo(true, 0, RecordTypeEnum.VendorReturn);

                // save it. We need to save it before we can add child records. DocNo needs to be set before saving
                doc = srvc.Save(doc);
                // keep for delete if an error
                docNo = doc.DocNo;

                ReceiverLineItem lineItem = null;
                // add the line item after doc is saved
                if (rli != null)
                {// the item had been received into inventory at some point and so we can use the purchase cost
                    decimal amount = ConversionsHelper.GetDisplayAmount(rli.UomConversionRate, rli.Cost, exchRate);
                    lineItem = doc.AddReceiverLineItem(roi.ItemRef.Id, roi.Quantity, amount);
                }
                else
                {
                    lineItem = doc.AddReceiverLineItem(roi.ItemRef.Id, roi.Quantity, ConversionsHelper.GetDisplayAmount(decimal.One, vendorCost, exchRate));
                }

                lineItem = doc.SaveReceiverLineItem(lineItem);

                if (lineItem.TrackLotOrSerial)
                {
                    DocFillLotOrSerial bin = new DocFillLotOrSerial()
                    {
                        ItemRef = lineItem.ItemRef,
                        LotOrSerialNo = roi.LotOrSerialNo,
                        BinRef = roi.BinRef,
                        Quantity = ConversionsHelper.GetDisplayQty(lineItem.UomConversionRate, roi.Quantity)
                    };
                    lineItem.SaveFillLotOrSerial(AppSession, doc, bin);
                }
                else if(ConversionsHelper.IsTrackQuantityType(lineItem.ItemType))
                {
                    FillBin bin = new FillBin()
                    {
                        ItemRef = lineItem.ItemRef,
                        BinRef = roi.BinRef,
                        Quantity = ConversionsHelper.GetDisplayQty(lineItem.UomConversionRate, roi.Quantity)
                    };
                    lineItem.SaveFillBin(AppSession, doc, bin);
                }

                SaveDocLink(RecordTypeEnum.VendorReturn, doc, roi);

                RO.CloseROIInLedger(roi);

                // don't save RepairOrder because it was not changed

                return doc;

            }
            catch (Exception)
            {
                // if there was an error we can remove the header and reopen the ROI
                if (docNo != 0)
                {
                    try { srvc.Delete(docNo); }
                    catch { }
                }

                // if we closed the ROI and we didn't successfully create the doc what we linked we need to reopen it
                if (wasClosed)
                {
                    DBConn newDB = AppSession.GetDBContext();
                    try
                    {
                        RO.ReopenROIfNecessary(newDB, roi);
                    }
                    catch { }
                    // if those failed, we just can't set the LinkedDocNo on the ROI Record in the DB, but that's not terrible since the Close ROI did fail.
                    finally { DBFunc.HandleCloseConnection(newDB); }

                }
                throw;
            }
        }


        public Adjustment WriteOff(RepairOrder RO, int roiId)
        {
            RO.AppSession = AppSession;
            RepairOrderLineItem roi = RO.LineItems.Where(i => i.Id == roiId).FirstOrDefault();
            if (!PreLinkedDocValidation(RecordTypeEnum.Adjustment, RO, roi))
                return null;

            // load the item so we can retrieve the COGS account
            ItemHasQuantity item = new ItemHasQuantityService(AppSession).Load(roi.ItemRef.Id);

            AdjustmentService srvc = new AdjustmentService(AppSession);

            int docNo = 0;

            bool wasClosed = false;

            try
            {
                RO.CloseROI(roi, null, false);
                wasClosed = true;

                // create the new Adjustment
                Adjustment doc = new Adjustment();
                doc.AppSession = AppSession;
                doc.IsNew = true;
                doc.AccountRef = new EntityRef() { Id = item.COGSAccountRef.Id };
                doc.ClassRef = RO.ClassRef;
                doc.LocationRef = roi.LocationRef;
                doc.Date = AppSession.GetUserCurrentDateTime();
                doc.Memo = String.Format(Resources.EmailMsgs.DocROMemo, Resources.ClassNames.Adjustment, RO.DocNo);
                DocNoHelper helper = new DocNoHelper(AppSession);
                doc.DocNo = helper.GetDocNo(true, 0, RecordTypeEnum.Adjustment);

                // save it. We need to save it before we can add child records. DocNo needs to be set before saving
                doc = srvc.Save(doc);
                // keep for delete if an error
                docNo = doc.DocNo;

                AdjustmentLineItem lineItem = null;
                // add the line item after doc is saved
                lineItem = doc.AddAdjustmentLineItem(roi.ItemRef.Id);

                lineItem = doc.SaveAdjustmentLineItem(lineItem);

                if (lineItem.TrackLotOrSerial)
                {
                    DocFillLotOrSerial bin = new DocFillLotOrSerial()
                    {
                        ItemRef = lineItem.ItemRef,
                        LotOrSerialNo = roi.LotOrSerialNo,
                        BinRef = roi.BinRef,
                        Quantity = -ConversionsHelper.GetDisplayQty(lineItem.UomConversionRate, roi.Quantity)
                    };
                    lineItem.SaveFillLotOrSerial(AppSession, doc, bin);
                }
                else if (ConversionsHelper.IsTrackQuantityType(lineItem.ItemType))
                {
                    FillBin bin = new FillBin()
                    {
                        ItemRef = lineItem.ItemRef,
                        BinRef = roi.BinRef,
                        Quantity = -ConversionsHelper.GetDisplayQty(lineItem.UomConversionRate, roi.Quantity)
                    };
                    lineItem.SaveFillBin(AppSession, doc, bin);
                }
                SaveDocLink(RecordTypeEnum.Adjustment, doc, roi);

                RO.CloseROIInLedger(roi);

                // don't save RepairOrder because it was not changed

                return doc;

            }
            catch (Exception)
            {
                // if there was an error we can remove the header and reopen the ROI
                if (docNo != 0)
                {
                    try { srvc.Delete(docNo); }
                    catch { }
                }

                // if we closed the ROI and we didn't successfully create the doc what we linked we need to reopen it
                if (wasClosed)
                {
                    DBConn newDB = AppSession.GetDBContext();
                    try
                    {
                        RO.ReopenROIfNecessary(newDB, roi);
                    }
                    catch { }
                    // if those failed, we just can't set the LinkedDocNo on the ROI Record in the DB, but that's not terrible since the Close ROI did fail.
                    finally { DBFunc.HandleCloseConnection(newDB); }

                }
                throw;
            }
        }

        private bool PreLinkedDocValidation(RecordTypeEnum trantype, RepairOrder RO, RepairOrderLineItem roi)
        {
            if (RO.StatusType < StatusTypeEnum.Approved)
                throw new Exception(Resources.ValidationErrors.OrderNotApproved);

            if(((roi.RepairType == RepairTypeEnum.ReturnAndRepairForCustomer || RO.IsInternal) && 
                (trantype == RecordTypeEnum.SalesOrder || trantype == RecordTypeEnum.CustomerReturn ||trantype == RecordTypeEnum.VendorReturn)) || 
                (roi.RepairType == RepairTypeEnum.ReturnAndRepairForCustomer && trantype == RecordTypeEnum.Adjustment))
                throw new InvalidOperationException();

            if (roi.Quantity <= 0)
                throw new Exception(Resources.ValidationErrors.QuantityCannotBeZero);

            if(!RO.IsInternal)
            {
                if (!roi.ReceivedDate.HasValue)
                {
                    if (trantype == RecordTypeEnum.VendorReturn || trantype == RecordTypeEnum.Adjustment)
                        throw new Exception(Resources.ValidationErrors.RONotReceived);
                }
            }

            RepairOrderLineItemLinkedDocService rolids = new RepairOrderLineItemLinkedDocService(AppSession);
            List<FilterField> filters = new List<FilterField>();
            filters.Add(new FilterField()
            {
                IsHidden = true,
                PropertyName = "RepairOrderLineRef.Id",
                FilterValueArray = roi.Id.ToString(),
                FieldType = DataTypeEnum.ncInt
            });
            filters.Add(new FilterField()
            {
                IsHidden = true,
                PropertyName = "RecordType",
                FilterValueArray = String.Format("{0}", (int)trantype),
                FieldType = DataTypeEnum.ncInt
            });
            List<RepairOrderLineItemLinkedDoc> lds = rolids.List(filters);
            if (lds.Count > 0)
            {
                RepairOrderLineItemLinkedDoc ld = lds.FirstOrDefault();
                throw new Exception(String.Format(Resources.ValidationErrors.ROILinkedAlreadyCreated,
                    ReflectionHelper.GetResourceString(trantype.ToString(), typeof(Resources.EnumNames)) + " No. " + ld.DocNo));
            }

            if (trantype == RecordTypeEnum.VendorReturn || trantype == RecordTypeEnum.Adjustment)
            {
                // check OnHandQty. Quantity for Different UOM in Same Type is converted into BaseUnit. 
                // so even if multiple units of measure are used. they should all be greater than ROI.Quantity
                InventoryService invSrvc = new InventoryService(AppSession);
                filters.Clear();
                filters.Add(new FilterField() { IsHidden = true, PropertyName = "LotOrSerialNo", FilterValueArray = roi.LotOrSerialNo });
                filters.Add(new FilterField() { IsHidden = true, PropertyName = "BinRef.Id", FilterValueArray = roi.BinRef.Id.ToString(), FieldType = DataTypeEnum.ncInt });
                filters.Add(new FilterField() { IsHidden = true, PropertyName = "ItemRef.Id", FilterValueArray = roi.ItemRef.Id.ToString(), FieldType = DataTypeEnum.ncInt });
                Inventory inv = invSrvc.Load(filters);
                if (inv.OnHand < roi.Quantity)
                {
                    CompanyPrefService cpSrvc = new CompanyPrefService(AppSession);
                    int decDigits = cpSrvc.GetPrefValue("QtyDecimal", typeof(int), 2);
                    throw new UIException(String.Format(Resources.ValidationErrors.InsufficientInventoryDetailLotSer, 
                        roi.ItemRef.Name, roi.BinRef.Name, roi.LocationRef.Name, inv.OnHand.ToString("N" + decDigits)));
                }
            }

            return true;
        }

        private void SaveDocLink(RecordTypeEnum trantype, IDoc doc, RepairOrderLineItem roi)
        {
            RepairOrderLineItemLinkedDocService rolids = new RepairOrderLineItemLinkedDocService(AppSession);

            // create the new join record to the new doc
            RepairOrderLineItemLinkedDoc rold = new RepairOrderLineItemLinkedDoc()
            {
                RepairOrderLineRef = new EntityRef() { Id = roi.Id },
                DocNo = doc.DocNo,
                RecordType = trantype
            };

            rolids.Save(rold);
        }


    }
}
