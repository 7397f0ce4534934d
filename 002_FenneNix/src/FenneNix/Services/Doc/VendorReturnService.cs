/*
 * Loads, saves and deletes vendor return documents kept in tblBill, and builds new ones from
 * receivers. The service shares its DB context and SaveMode across calls. Save opens a context
 * only when none is set, and CreateFromRD clears DB and switches save modes around its saves.
 * Delete and Save hand alert, availability and inventory ledger work to background tasks that each
 * get a copied session, so the caller returns before that work ends. Return builds a header, then
 * CreateFromRD saves it header-only, adds and fills lines in batch mode, and saves again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using FenneNix.Resources;

namespace FenneNix
{
    public class VendorReturnService : DataServiceAttributes<VendorReturn>
    {
        /// <summary>
        /// Adds a hidden equality filter on TranType with value 8 to the default filters, creating
        /// the list first if it is null so the add cannot fail.
        /// </summary>
        public VendorReturnService(SessionInfo session)
            : base(session, "tblBill", "BillID", FenneNix.RecordTypeEnum.VendorReturn, false)
        {
            if (DefaultFilters == null)
                DefaultFilters = new List<FilterField>();
            DefaultFilters.Add(new FilterField
            {
                IsHidden = true,
                Operator = FenneNix.FilterOpEnum.ncEqualTo,
                PropertyName = "TranType",
                FilterValueArray = 8.ToString(),
                FieldType = DataTypeEnum.ncInt
            });
        }

        /// <summary>
        /// Marks the header as existing and attaches the session before its lines load; the
        /// connection is closed even if loading the lines throws.
        /// </summary>
        public VendorReturn LoadAll(int docNo, bool withFillBins = false)
        {
            var data = Load(docNo);
            data.IsNew = false;
            data.AppSession = AppSession;
            try
            {
                data.LoadItems(withFillBins);
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
            return data;
        }

        /// <summary>
        /// Loads the document with fill bins before deleting, because its receiver lines and bins
        /// are still needed after the rows are gone.
        /// </summary>
        public override bool Delete(int id)
        {
            var invServ = new InventoryService(AppSession);
            invServ.DB = DB;
            var data = LoadAll(id, true);
            var recitems = data.GetReceiverLineItems();
            try
            {
                this.Delete(data, id, id);

                new RepairOrderLineItemLinkedDocService(AppSession) { DB = DB }.Delete(id, FenneNix.RecordTypeEnum.VendorReturn);

                // The background work gets its own SessionInfo instance, and Delete returns true
                // without waiting, so errors there do not reach the caller.
                var sessionClone = ReflectionHelper.CopyCommonProperties<SessionInfo, SessionInfo>(AppSession, new SessionInfo());
                Task.Factory.StartNew(() =>
                {
                    var aServ = new AlertService(sessionClone);
                    aServ.ProcessAlert(data, RecordTypeEnum.VendorReturn, RunAlertAfterEnum.Delete);
                });

                // Availability is recalculated for the deleted lines' items. When ledgering is on,
                // entries are removed per lot or serial for lot-tracked lines and per bin
                // otherwise. Lines that do not track quantity are skipped.
                if (recitems.Count > 0)
                {
                    var sessionClone2 = ReflectionHelper.CopyCommonProperties<SessionInfo, SessionInfo>(AppSession, new SessionInfo());
                    Task.Factory.StartNew(() =>
                    {
                        InventoryThreadHelper.RecalcAvailWithParam(sessionClone2, recitems.Select(l => l.ItemRef.Id).ToArray());
                        if (InventoryThreadHelper.DoLedger(sessionClone2))
                        {
                            InventoryLedgerService invLedSvc = new InventoryLedgerService(sessionClone2);
                            foreach (var recItem in recitems)
                            {
                                if (recItem.ItemType.IsTrackQuantityType())
                                {
                                    foreach (var bin in recItem.Bins)
                                    {
                                        if (recItem.TrackLotOrSerial)
                                        {
                                            foreach (var lotOrSer in bin.LotOrSerials)
                                            {
                                                invLedSvc.Delete(data, recItem, lotOrSer);
                                            }
                                            continue;
                                        }
                                        invLedSvc.Delete(data, recItem, bin);
                                    }
                                }
                            }
                        }
                    });
                }

                return true;
            }
            catch
            {
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
        }
        
        /// <summary>
        /// A DB context already set means the caller owns the connection, and after-save procedures
        /// are not run here.
        /// </summary>
        public override VendorReturn Save(VendorReturn data)
        {
            var docHelper = new DocNoHelper(AppSession);
            bool isnew = data.IsNew;
            bool hasdbconnection = false;

            if (DB != null) hasdbconnection = true;
            else DB = AppSession.GetDBContext();

            data.AppSession = AppSession;

            // A changed location invalidates the loaded fills, so lines are reloaded with fill
            // bins before calculating.
            if (data.LocationIsDirty)
            {
                data.AppSession = AppSession;
                data.LineItems.Clear();
                data.LoadItems(true);
            }

            try
            {
                if (RunSaveSubFunc(""))
                {
                    data.Calculate();
                }

                bool dorecorddel = false;

                // A changed rate or date flags the ledger for re-recording, but a location change
                // clears the flag. Example: a date change alone gives true, while a date and
                // location change gives false.
                if (!isnew)
                {
                    dorecorddel = data.ExchangeRateIsDirty || data.DateIsDirty || data.LocationIsDirty;
                    if (data.DateIsDirty)
                        data.ChangeDateIfNecessary();

                    data.UpdateExhcnageRateIfNecessary(DB);

                    if (dorecorddel && data.LocationIsDirty)
                        dorecorddel = false;

                    data.ChangeLocationIfNecessary(DB);
                }
                
                // The document is converted for display again in finally, so it returns in display
                // form even if the save throws.
                ConversionsHelper.PrepareDocForSave(data);
                data = base.Save(data);

                if (!hasdbconnection)
                    data.RunAfterSaveProcs(isnew);

                // Reloads the saved document with its fills and re-records its ledger entries in
                // the background.
                if (dorecorddel)
                {
                    var curdata = LoadAll(data.DocNo, true);
                    var sessionClone = ReflectionHelper.CopyCommonProperties<SessionInfo, SessionInfo>(AppSession, new SessionInfo());
                    Task.Factory.StartNew(() =>
                    {
                        if (InventoryThreadHelper.DoLedger(sessionClone))
                        {
                            var svc = new InventoryLedgerService(sessionClone);
                            svc.RecordAll(curdata);
                        }
                    });
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
                ConversionsHelper.PrepareDocForDisplay(data);
            }

            return data;
        }
        /// <summary>
        /// Copies vendor, class, location and bill address and takes the default vendor-return
        /// status; CreateFromRD then numbers and saves the document.
        /// </summary>
        public VendorReturn Return(Receiver RD)
        {
            var dst = new DocStatusService(AppSession);
            var defStatus = dst.LoadDefault(RecordTypeEnum.VendorReturn);

            VendorReturn VR = new VendorReturn();           
            VR.AppSession = AppSession;
            VR.VendorRef = RD.VendorRef; 
            VR.ClassRef = RD.ClassRef;
            VR.LocationRef = RD.LocationRef;      
            VR.BillAddressRef = RD.BillAddressRef;        
            VR.StatusRef = new EntityRef { Id = defStatus.Id };

            CreateFromRD(VR, RD);
            return VR;
        }   
     
        /// <summary>
        /// Picks the first active status for TranTypeId 8 by display order. It uses status type 540
        /// for a returned document with lines and 100 otherwise, including a returned document with
        /// no lines. It sets the backing field directly, then writes the status id with
        /// UpdateSingle.
        /// </summary>
        public void UpdateStatus(VendorReturn data)
        {
            if (data.StatusRef == null || data.IsReturned)
            {
                var svc = new DocStatusService(AppSession);
                
                string sqlStr = "SELECT TOP 1  * FROM  tblRMAStatus WHERE TranTypeId= 8 AND StatusTypeId = {0} AND IsActive = 1 order by displayorder";
                if (data.LineItems.Count == 0)
                {
                    sqlStr = string.Format(sqlStr, 100);
                }
                else if (data.IsReturned)
                {
                    sqlStr = string.Format(sqlStr, 540);
                }
                else
                {
                    sqlStr = string.Format(sqlStr, 100);
                }

                var DS = svc.List(sqlStr).FirstOrDefault();
                data._statusRef = new EntityRef { Id = DS.Id, Name = DS.Name };
                data.StatusType = DS.StatusType;
                UpdateSingle(data.DocNo, DS.Id, "StatusRef");
            }
        }

        /// <summary>
        /// Throws NoItemsToReturn when sp_GetBillReturnInfo yields no rows for the receiver.
        /// </summary>
        private void CreateFromRD(VendorReturn VR, Receiver RD)
        {
            var currentLine = 0;
            DB = AppSession.GetDBContext();
            DataTable dt = null;
            using (DB.Connection)
            {
                dt = DB.GetDataSet(string.Format(" exec sp_GetBillReturnInfo {0},{1}", RD.DocNo, (int)RD.TranType)).Tables[0];
                DB.OpenConnection();
                dt = DB.GetDataSet(string.Format(" exec sp_GetBillReturnInfo {0},{1}", RD.DocNo, (int)RD.TranType)).Tables[0];

                if (dt.Rows.Count == 0)
                    throw new UIException(ValidationErrors.NoItemsToReturn);

            }
           // The header is numbered, dated and given zero charges. It is then saved header-only
           // with DB cleared, so Save opens its own connection and runs after-save procedures.
           var  docHelper = new DocNoHelper(AppSession);
           VR.DocNo = docHelper.GetDocNo(true, 0, RecordTypeEnum.VendorReturn);
           VR.IsNew = true;

           DateIntervalInfo DII = new DateIntervalInfo(AppSession);
           DII.InitializeDates(VR);
           VR.ChargesDutyAmount = 0;
           VR.ChargesInsuranceAmount = 0;
           VR.ChargesOtherAmount = 0;
           VR.ChargesShippingAmount = 0;

           VR.IntegrationRef = new DocExternalRef();

           this.SaveMode = SaveModeEnum.HeaderOnly;
         
            DBFunc.HandleCloseConnection(DB);
            DB = null;

            Save(VR);
            VR.IsNew = false;

            var recitems = RD.GetReceiverLineItems();
            ReceiverLineItem referenceLineItem = null;
            // Batch mode is set on both the service and the session, and both return to normal
            // before the final save.
            this.SaveMode = SaveModeEnum.Batch;
            AppSession.SaveMode = SaveModeEnum.Batch;

            var invsrv = new InventoryService(AppSession);
            invsrv.DB = DB;
            // A new line is added only when BItemSeqNo changes, so rows for one receiver line must
            // be adjacent. Example: sequences 1, 1, 2 give two lines, the first filled twice.
            foreach (DataRow dr in dt.Rows)
            {
                int tempRecItemLineNo = Convert.ToInt32(dr["BItemSeqNo"]);
                if (currentLine != tempRecItemLineNo)
                {
                    var recitem = recitems.Where(l => l.LineNo == tempRecItemLineNo).FirstOrDefault();
                    referenceLineItem = new ReceiverLineItem();
                    // Copies the receiver line without its bins, resets its id to 0 so it saves as
                    // new, and links it back to the receiver line.
                    ReflectionHelper.CopyCommonProperties(recitem, referenceLineItem, new string[] { "Bins" });
                    referenceLineItem.Id = 0;
                    referenceLineItem.Bins = null;

                    referenceLineItem.DocNo = VR.DocNo;
                    referenceLineItem.TranType = VR.TranType;
                    referenceLineItem.LinkedInfo = new LinkedLineItemInfo 
                        { 
                            DocNo = RD.DocNo,
                            LineNo = recitem.LineNo,
                            TranType = RD.TranType,
                            PromiseDate = RD.Date 
                        };

                    VR.AddReceiverLineItem(referenceLineItem);
                    currentLine = tempRecItemLineNo;
                }

                // Lines that do not track quantity take SumLine in display units; tracked lines
                // pass null and get their quantity through the fills below.
                decimal? qty = null;
                if (!referenceLineItem.ItemType.IsTrackQuantityType())
                {
                    qty = referenceLineItem.UomConversionRate.GetDisplayQty(Convert.ToDecimal(dr["SumLine"]));
                }
                referenceLineItem = VR.SaveReceiverLineItem(referenceLineItem, qty);

                if (referenceLineItem.ItemType.IsTrackQuantityType())
                {
                    // Allocates SumLot units from inventory matching the item, location and
                    // ILNoNumber. Each saved lot or serial copies its id and references back, and
                    // continue skips AttemptFill.
                    if (referenceLineItem.TrackLotOrSerial)
                    {
                        var ILNoNumber = Convert.ToString(dr["ILNoNumber"]);
                        var Inv = invsrv.List(referenceLineItem.ItemRef.Id, VR.LocationRef.Id, null, ILNoNumber);
                        invsrv.Allocate(VR, referenceLineItem, referenceLineItem.UomConversionRate.GetDisplayQty(Convert.ToDecimal(dr["SumLot"])), Inv);
                        foreach (var bin in referenceLineItem.Bins)
                        {
                            foreach (FillLotOrSerial lotOrSer in bin.LotOrSerials)
                            {
                                DocFillLotOrSerial dfLotOrSer = new DocFillLotOrSerial();
                                ReflectionHelper.CopyCommonProperties(lotOrSer, dfLotOrSer);
                                referenceLineItem.SaveFillLotOrSerial(AppSession, VR, dfLotOrSer);
                                lotOrSer.Id = dfLotOrSer.Id;
                                lotOrSer.Ref1 = dfLotOrSer.Ref1;
                                lotOrSer.Ref2 = dfLotOrSer.Ref2;
                                lotOrSer.Ref3 = dfLotOrSer.Ref3;
                            }
                        }
                        continue;
                    }

                    VR.AttemptFill(referenceLineItem, referenceLineItem.UomConversionRate.GetDisplayQty(Convert.ToDecimal(dr["SumLine"])));
                }
            }
            this.SaveMode = SaveModeEnum.Normal;
            AppSession.SaveMode = SaveModeEnum.Normal;

            DBFunc.HandleCloseConnection(DB);
            DB = null;

            Save(VR);
                        
        }

    }
}
