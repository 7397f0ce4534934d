/*
 * Persists inventory count documents in tblCount and runs their lifecycle. Saving a new count
 * seeds its line items from a stock snapshot taken at the count's location and date, and advances
 * the document number counter. Finalize turns the nonzero counted differences into one closed
 * adjustment and then closes the count, and Definalize deletes that adjustment again. Save, Delete
 * and the Count status setter all raise alerts on background tasks, each using a copied session.
 * Helper queries check for other unfinalized counts at a location and read a count's location.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;

namespace FenneNix
{
    public class CountService : DataServiceAttributes<Count>
    {
        public CountService(SessionInfo session): base(session, "tblCount",
            "CntID", RecordTypeEnum.Count, false)
        {
            
        }

        /// <summary>
        /// Runs sp_GetItemCount for the count's location and date, skips rows whose quantity is
        /// zero, and turns each remaining row into a CountItem. Each item is stored with
        /// QuantityInSystem, lot/serial and unit of measure, saved through a batch-mode
        /// CountItemService, and also added to the returned list.
        /// </summary>
        List<CountItem> InitializeCountItems(Count data)
        {
            DB = AppSession.GetDBContext();
            var countItems = new List<CountItem>();
            var cntService = new CountItemService(AppSession);
            cntService.SaveMode = SaveModeEnum.Batch;
            // The using block disposes the connection once the reader has been read through.
            using (DB.Connection)
            {
                string sql = " EXEC sp_GetItemCount " + data.LocationRef.Id + "," + DBFunc.FixDate(data.Date.Date);
                using (var rdr = DB.ExecReader(sql))
                {
                    while (rdr.Read())
                    {
                        var qTotal = DBFunc.DBDecimalValue(rdr, "Quantity", 0);
                        if (qTotal != decimal.Zero)
                        {
                            var det = new CountItem
                            {
                                DocNo = data.DocNo,
                                ItemRef = new EntityRef
                                {
                                    Id = DBFunc.DBInt32Value(rdr, "ItemID", 0),
                                    Name = DBFunc.DBStringValue(rdr, "fullname", ""),
                                    Description = DBFunc.DBStringValue(rdr, "SalesDesc", "")
                                },
                                BinRef = new EntityRef
                                {
                                    Id = DBFunc.DBInt32Value(rdr, "BinID", 0),
                                    Name = DBFunc.DBStringValue(rdr, "binname", ""),
                                },
                                QuantityInSystem = qTotal,
                                LotOrSerialNo =  DBFunc.DBStringValue(rdr, "LotSer", ""),
                                TrackLotOrSerial = DBFunc.DBBoolValue(rdr, "HasLotSer", false),
                                UomRef = new EntityRef
                                {
                                    Id = DBFunc.DBInt32Value(rdr, "NCUnitOfMeasureID", 0),
                                    Name = DBFunc.DBStringValue(rdr,"UOMShort", "")
                                }
                            };
                            cntService.Save(det);
                            countItems.Add(det);
                        }
                    }
                }
            }
            return countItems;
        }

        /// <summary>
        /// IsNew is captured before the base save so that both the new-count branch and the alert
        /// kind reflect the document's state on entry.
        /// </summary>
        public override Count Save(Count data)
        {
            var isNew = data.IsNew;

            data = base.Save(data);

            if (isNew)
            {
                // Only new counts are seeded with line items, after the base save has produced
                // their DocNo.
                InitializeCountItems(data);

                var numHlpr = new DocNoHelper(AppSession);
                
                numHlpr.SetNextDocNo(RecordTypeEnum.Count, data.DocNo);
            }
            else
            {
                data.IsNew = false;
            }

            SessionInfo sessionClone = ReflectionHelper.CopyCommonProperties(AppSession, new SessionInfo());

            // A new count raises a Create alert, and every other save raises ChangeStatus.
            RunAlertAfterEnum alertEnum = isNew ? RunAlertAfterEnum.Create : RunAlertAfterEnum.ChangeStatus;

            Task.Factory.StartNew(() =>
            {
                var svc = new AlertService(sessionClone);
                svc.ProcessAlert(data, RecordType, alertEnum);
            });

            return data;
        }

        /// <summary>
        /// Reloads the count to read its calculated AdjustmentDocNo. A finalized count cannot be
        /// deleted, while a null value compares as not greater than 0 and lets the delete go ahead.
        /// </summary>
        public override bool Delete(int id)
        {
            var svc = new CountService(AppSession);
            var cnt = svc.Load(id);

            if (cnt.AdjustmentDocNo > 0) {
                throw new Exception(Resources.ValidationErrors.DocIsReadOnly);
            }

            var res = base.Delete(cnt, id, id);

            SessionInfo sessionClone = ReflectionHelper.CopyCommonProperties(AppSession, new SessionInfo());

            Task.Factory.StartNew(() =>
            {
                var asvc = new AlertService(sessionClone);
                asvc.ProcessAlert(cnt, RecordType, RunAlertAfterEnum.Delete);
            });

            return res;
        }

        /// <summary>
        /// Builds one closed adjustment from the count and returns its document number. It takes
        /// only lines with a counted quantity and a nonzero difference, then closes the count
        /// itself.
        /// </summary>
        public int Finalize(int docNo)
        {
            var count = Load(docNo);

            var ciSvc = new CountItemService(AppSession);
            var dsSvc = new DocStatusService(AppSession);
            var fltr = new List<FilterField>();
            var statusItm = dsSvc.LoadDefault(RecordTypeEnum.Count, StatusTypeEnum.Closed);

            fltr.Clear();
            fltr.Add(new FilterField
            {
                IsHidden = true,
                PropertyName = "DocNo",
                FilterValueArray = count.DocNo.ToString(),
                FieldType= DataTypeEnum.ncInt
            });
            fltr.Add(new FilterField
            {
                IsHidden = true,
                PropertyName = "QuantityCounted",
                Operator = FilterOpEnum.ncNotIsNull,
                FieldType = DataTypeEnum.ncQuantity
            });
            // Sorting by item and then by bin puts each item's rows next to each other, so the
            // loop below opens exactly one adjustment line per item.
            var lineItems = ciSvc.List(fltr).Where(x => x.Difference.HasValue && x.Difference.Value != 0).OrderBy(i => i.ItemRef.Id).
                ThenBy(b => b.BinRef.Id).ToList();

            
            
            DB = AppSession.GetDBContext();
            
            var dh = new DocNoHelper(AppSession);
            
            var adjSvc = new AdjustmentService(AppSession);
            adjSvc.DB = DB;
            var adjustment = new Adjustment()
            {
                Date = count.Date,
                CountDocNo = count.DocNo,
                AccountRef = count.AccountRef,
                LocationRef = count.LocationRef,
                ClassRef = count.ClassRef,
                IsNew = true,
                DocNo = dh.GetDocNo(true, 0, RecordTypeEnum.Adjustment)
            };

            var curItemId = 0;
            AdjustmentLineItem adjLi = null;
            try
            {
                // The first save creates the adjustment header so that lines and fills can attach
                // to it. Clearing IsNew afterwards tells the catch block there is a saved
                // adjustment to remove.
                adjSvc.Save(adjustment);
                
                adjustment.IsNew = false;
                
                adjustment.AppSession = AppSession;
                foreach (var itm in lineItems)
                {
                    // A new adjustment line starts whenever the item id changes. For example, rows
                    // for items 5, 5 and 8 produce two lines.
                    if (curItemId != itm.ItemRef.Id)
                    {
                        adjLi = adjustment.AddAdjustmentLineItem(itm.ItemRef.Id);
                        adjustment.SaveAdjustmentLineItem(adjLi, null, null);
                        curItemId = itm.ItemRef.Id;
                    }

                    //finilize Count
                    if (itm.TrackLotOrSerial)
                    {
                        var lotOrSerItem = new DocFillLotOrSerial
                        {
                            BinRef = itm.BinRef,
                            UomConversionRate = 1,
                            LotOrSerialNo = itm.LotOrSerialNo,
                            Quantity = itm.Difference.Value
                        };
                        
                        adjLi.SaveFillLotOrSerial(AppSession, adjustment, lotOrSerItem);
                    }
                    else
                    {
                        var binItem = new FillBin
                        {
                            BinRef = itm.BinRef,
                            UomConversionRate = 1,
                            Quantity = itm.Difference.Value
                        };

                        adjLi.SaveFillBin(AppSession, adjustment, binItem);
                    }
                }
                // The second save closes the adjustment with the count check bypassed, and the
                // flag is reset afterwards.
                adjustment.ByPassCountCheck = true;
                var statusITm = dsSvc.LoadDefault(RecordTypeEnum.Adjustment, StatusTypeEnum.Closed);
                adjustment.StatusRef = new EntityRef
                {
                    Id = statusITm.Id,
                    Name = statusITm.Name
                };
                adjSvc.Save(adjustment);
                adjustment.ByPassCountCheck = false;

                // The count is marked Closed only after the adjustment has been saved
                // successfully.
                UpdateSingle(count.DocNo, statusItm.Id, "StatusRef.Id");
            }
            catch
            {
                if (!adjustment.IsNew) // the adjustment made before the failure goes, or the count reads as finished by it
                {
                    adjSvc.ByPassCountCheck = true;
                    adjSvc.Delete(adjustment.DocNo);
                }
                throw;
            }
            finally
            {
                // The shared DB context is closed whether or not the work succeeded.
                DBFunc.HandleCloseConnection(DB);
            }
            return adjustment.DocNo;
        }

        /// <summary>
        /// Deleting the linked adjustment clears the calculated AdjustmentDocNo, which un-finalizes
        /// the count. The count check is bypassed so the delete is allowed. This expects
        /// AdjustmentDocNo to have a value.
        /// </summary>
        public bool Definalize(Count count)
        {
            var adjSvc = new AdjustmentService(AppSession);
            adjSvc.ByPassCountCheck = true;
            return adjSvc.Delete(count.AdjustmentDocNo.Value);
        }

        /// <summary>
        /// Returns true when any other count at the given location has no adjustment referencing
        /// it. A null scalar is taken to mean no such count.
        /// </summary>
        public bool HasOpenCount(int countid, int locationId)
        {
            string sqlCnt=
                $"select cntid from tblCount left outer join tbladj on tblcount.cntid = tbladj.adjcntid where cntid <> {countid} and tbladj.adjcntid is null and tblcount.cntlocid = {locationId}";

            DB = AppSession.GetDBContext();

            using (DB.Connection)
            {
                DB.OpenConnection();
                
                if (DB.ExecScalar(sqlCnt) == null)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reads the count's CntLocID. If no row is found it returns SystemConsts.DefaultLocation.
        /// </summary>
        public int GetLocation(int countId)
        {
            DB = AppSession.GetDBContext();
            using (DB.Connection)
            {
                DB.OpenConnection();
                
                var retVal = DB.ExecScalar(string.Format("select top 1 {0} from [{1}] where {2}={3}", "CntLocID", TableName, IdCol, countId));
                
                if (retVal == null)
                {
                    return SystemConsts.DefaultLocation;
                }
                else
                {
                    return Convert.ToInt32(retVal);
                }
            }
        }

        /// <summary>
        /// Runs only when the count has no status. It picks the first active status by display
        /// order, using status type 600 when the count has an adjustment and 100 otherwise. It
        /// assigns the backing field directly, which skips the setter's lookup and alert, and then
        /// stores the id.
        /// </summary>
        public void UpdateStatus(Count data)
        {
            if (data.StatusRef == null)
            {
                var dsSvc = new DocStatusService(AppSession);
                var status = "SELECT TOP 1 * FROM tblRMAStatus WHERE TranTypeId= 22 AND StatusTypeId = {0} AND IsActive = 1 order by displayorder";
                status = string.Format(status, data.AdjustmentDocNo.HasValue ? 600 : 100);
                var statusItem = dsSvc.List(status).FirstOrDefault();
                data._statusRef = new EntityRef
                {
                    Id = statusItem.Id,
                    Name = statusItem.Name
                };
                data.StatusType = statusItem.StatusType;
                UpdateSingle(data.DocNo, statusItem.Id, "StatusRef");
            }
        }
    }
}
