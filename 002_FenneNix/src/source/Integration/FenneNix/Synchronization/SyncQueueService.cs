using System;
using System.Linq;
using System.Collections.Generic;
using FenneNix;
using FenneNix.Resources;

namespace FenneNix.Synchronization
{
    public class SyncQueueService : DataServiceAttributes<SyncQueue>
    {
        public SyncQueueService(SessionInfo session)
            : base(session, "SyncQ", "SyncQID", RecordTypeEnum.SyncQueue, true)
        {
        }


        public void AddToSyncQ(RecordTypeEnum type, int id, Object data)
        {
            // In SaaS without an accounting integration, queuing is a no-op; the other entry
            // points apply the same rule.
            if (SystemVariables.IsSaaS && !AppSession.HasAccountingIntegration)
                return;

            // Leads are never queued.
            if (type == RecordTypeEnum.Lead)
                return;

            if (data is AOSyncedEntity == false)
                return;

            // Customers and items that have a proxy are never queued.
            bool hasFieldsing = false;
            if (data is Customer || data is Item)
                hasFieldsing = DataServiceHelper.GetNestedPropertyValue((dynamic)data, "HasProxy");
            if (hasFieldsing)
                return;

            bool bCloseConnection = false;
            if (DB == null)
                DB = AppSession.GetDBContext();
            else
                bCloseConnection = true;

            // Queue entries are keyed by the role record type, not by the type that was passed in.
            var roleType = DataServiceHelper.GetRecordTypeEnumForRole(type);
            var srv = DataServiceHelper.GetService(roleType, this.AppSession);
            var recordText = id.ToString();

            var nameField = "Name";
            if (data is AOComplexSyncedEntity)
                nameField = "FullName";

            try
            {
                // documents and payments keep their number as record text
                if (!(data is IDoc || data is PaymentBase))
                    recordText = Convert.ToString(DB.ExecScalar(string.Format("select top 1 {0} from {1} where {2}={3}", nameField, srv.TableName, srv.IdCol, id)));

                string markedForDeleteFilter = " where ForDelete=0";
                string strForInsert = markedForDeleteFilter + " AND TxnTypeID=" + (int)roleType + " AND UniqueId=" + id;
                // In SaaS, entries already taken by a job are ignored, so a record can get a fresh
                // entry while a job still holds the old one.
                if (SystemVariables.IsSaaS)
                    strForInsert += " and SyncQJobId is null";
                SyncQueue x = Load(strForInsert);
                // Id 0 means no matching pending entry was found, which keeps at most one pending
                // add entry per record and type.
                if (x.Id == 0)
                {
                    x.UniqueId = id;
                    x.RecordType = roleType;
                    x.RecordText = recordText;
                    Save(x);
                }
            }
            finally
            {
                // the connection is only closed when it was opened here
                if (!bCloseConnection)
                    DBFunc.HandleCloseConnection(DB);
            }
        }

        /// <summary>
        /// Saas Comment: SaaS Jobs are only posting transactions. If this object is not synced, it should not be added to the SyncQ.
        /// </summary>
        /// <param name="doc"></param>
        public void AddToSyncQ(IDoc doc)
        {
            if (SystemVariables.IsSaaS && !AppSession.HasAccountingIntegration)
                return;

            // there was a bug where tax adjustment was being added to Sync Q even if the settings checkbox
            // is unchecked. return if doc integrationref is preventsync = true
            var syncedDoc = (ISyncedDoc)doc;
            if (syncedDoc.IntegrationRef.PreventSync)
                return;

            string strForInsert = string.Format("  where ForDelete=0 AND TxnTypeID={0} AND UniqueId={1}", ((int)doc.TranType), doc.DocNo);
            if (SystemVariables.IsSaaS)
                strForInsert += " and SyncQJobId is null";
            // Id 0 means no pending entry exists for this document, so at most one is kept per
            // type and doc number.
            SyncQueue x = Load(strForInsert);
            if (x.Id == 0)
            {
                x.UniqueId = doc.DocNo;
                x.RecordType = doc.TranType;
                x.RecordText = doc.DocNo.ToString();
                Save(x);
            }

            //Note: the update query is executed separately because TranService.Save uses txn service. If the update
            // was done in txn service, then IntegrationRef.Id = TEMP will result to a missing and new IntegrationRef
            // if the insert SQL query failed

            var svc = DataServiceHelper.GetService(doc.TranType, AppSession);
            svc.DB = DB;
            int docNo = doc.DocNo;
            // Work orders and disassemblies are updated by Id because their doc numbers can
            // repeat, while the queue entry above still uses DocNo.
            if (doc.TranType == RecordTypeEnum.WorkOrder || doc.TranType == RecordTypeEnum.Disassembly)
                docNo = (doc as WorkOrderBase).Id;
            svc.UpdateSingle(docNo, "TEMP", "IntegrationRef.Id");
            // Keeps the in-memory reference in step with the row updated just above.
            syncedDoc.IntegrationRef.Id = "TEMP";
        }

        /// <summary>
        /// This functionw will basically add to SyncQFor Deletion if the data has already been integrated
        /// OR cleanup SyncQ 
        /// </summary>
        /// <param name="data"></param>
        public void AddToSyncQForDeletion(AOSyncedEntity data, RecordTypeEnum recordType)
        {
            if (SystemVariables.IsSaaS && !AppSession.HasAccountingIntegration)
                return;

            // There is dedicated functions in Lead background jobs that will delete these leads if ready
            if (data is Lead)
                return;

            if (DB == null)
                DB = AppSession.GetDBContext();

            bool blnAddIfNew = false;
            // Record types 100 to 119 are item subtypes and share the Item queue key; other types
            // keep their own value.
            RecordTypeEnum roleType = recordType;
            // Use item role if its item type, not ItemInvAdj
            if ((int)recordType >= 100 && (int)recordType < 120)
                roleType = RecordTypeEnum.Item;
            //Load Current SyncQ data before deleting
            List<FilterField> filters = new List<FilterField>();
            filters.Add(new FilterField { FieldName = "TxnTypeID", FilterValueArray = Convert.ToString((int)roleType) });
            filters.Add(new FilterField { FieldName = "UniqueId", FilterValueArray = Convert.ToString(data.Id) });
            if (SystemVariables.IsSaaS)
                filters.Add(new FilterField { FieldName = "SyncQJobId", Operator = FilterOpEnum.ncIsNull });

            var current = List(filters, null, "");

            // Pending add or update entries are deleted instead of queuing a delete, and no delete
            // entry is added in that case. A new delete entry is only created when the record has
            // no queue rows at all, so a second delete request never duplicates one.
            if (current.Where(x => !x.IsForDelete).Count() > 0)
            {
                //Delete from SyncQ if exists in SyncQ but not a mark for delete
                var ids = current.Where(x => !x.IsForDelete).Select(x => x.Id.ToString()).ToArray();
                DB.ExecNonQuery(" delete from syncq where [SyncQID] in (" + string.Join(",", ids) + ")");
            }
            else if (current.Where(x => x.IsForDelete).Count() == 0)
            {
                //Add to syncQ only if record does not exists in SyncQ
                SyncQueue obj = new SyncQueue();
                obj.RecordType = roleType;
                obj.IsForDelete = true;
                if (data != null)
                {
                    //only add to SyncQ if it was synced
                    if (data.IntegrationRef != null && !string.IsNullOrEmpty(data.IntegrationRef.Id))
                    {
                        blnAddIfNew = true;

                        obj.UniqueId = data.Id;
                        obj.ExternalId = data.IntegrationRef.Id;

                        if (data is Term)
                        {
                            // Standard terms and date-driven terms map to different external
                            // types.
                            if (((Term)data).Type == TermTypeEnum.Standard)
                                obj.ExternalType = "StandardTerms";
                            else
                                obj.ExternalType = "DateDrivenTerms";
                        }
                        else if (data is Discount)
                            obj.ExternalType = "ItemDiscount";
                        else if (data is Item)
                        {
                            //the ext type value of Inventory and InventoryAssembly are both ItemInvAdj
                            Item _itemBase = (Item)data;
                            // All item subtypes are queued under the Item record type, whatever
                            // the caller passed.
                            obj.RecordType = RecordTypeEnum.Item;
                            switch (_itemBase.Type)
                            {
                                case (ItemTypeEnum.Service):
                                case (ItemTypeEnum.Job):
                                    obj.ExternalType = "ItemService";
                                    break;
                                case (ItemTypeEnum.NonInventoryPart):
                                case (ItemTypeEnum.Kit):
                                    obj.ExternalType = "ItemNonInventory";
                                    break;
                                case (ItemTypeEnum.Assembly):
                                    bool isQBAssembly = false;
                                    AppSession.GetDBContext();
                                    try
                                    {
                                        object oQBAssembly = DB.ExecScalar("select top 1 IsQBAssembly from ItemInventory Where NCItemInventoryID = " + _itemBase.Id);
                                        if (oQBAssembly != null)
                                            isQBAssembly = (Convert.ToInt32(oQBAssembly) == 1);
                                    }
                                    catch
                                    {
                                        throw;
                                    }
                                    finally
                                    {
                                        DBFunc.HandleCloseConnection(DB);
                                    }

                                    if (isQBAssembly)
                                        obj.ExternalType = "ItemInventoryAssembly";
                                    else
                                        obj.ExternalType = "ItemInventory";
                                    break;
                                case (ItemTypeEnum.OtherCharge):
                                    obj.ExternalType = "ItemOtherCharge";
                                    break;
                                default:
                                    obj.ExternalType = "ItemInventory";
                                    break;
                            }
                        }
                        else
                            obj.ExternalType = roleType.ToString();

                        var nameField = "Name";
                        if (data is AOComplexSyncedEntity)
                            nameField = "FullName";

                        // The entity must expose a Name or FullName property with a non-null
                        // value, otherwise this line throws.
                        obj.RecordText = data.GetType().GetProperty(nameField).GetValue(data, null).ToString();
                    }
                }
                else if(data is IDoc)
                    throw new InvalidOperationException();

                // Only entities that already carry an external id get a delete entry; an entity
                // that was never synced leaves the queue untouched.
                if (blnAddIfNew)
                {
                    Save(obj);
                }
            }
        }

        /// <summary>
        /// Called when deleting these items:
        /// Disassembly
        /// Receiver
        /// Shipping
        /// Customer Return
        /// Purchase Order
        /// Sales Order
        /// Transfer
        /// Valuation Adjustment
        /// Vendor Return
        /// Work Order
        /// All Payments (PaymentBase)
        /// </summary>
        /// <param name="doc"></param>
        public void AddToSyncQForDeletion(IDoc doc)
        {
            if (SystemVariables.IsSaaS && !AppSession.HasAccountingIntegration)
                return;

            // we cannot proceed if it is not a syncable document
            if (!(doc is ISyncedDoc))
                return;

            if (DB == null)
                DB = AppSession.GetDBContext();

            //Load Current SyncQ data before deleting
            List<FilterField> filters = new List<FilterField>();
            filters.Add(new FilterField { FieldName = "TxnTypeID", FilterValueArray = Convert.ToString((int)doc.TranType) });
            filters.Add(new FilterField { FieldName = "UniqueId", FilterValueArray = Convert.ToString(doc.DocNo) });
            if (SystemVariables.IsSaaS)
                filters.Add(new FilterField { FieldName = "SyncQJobId", Operator = FilterOpEnum.ncIsNull });

            var current = List(filters, null, "");

            // Same rule as the entity overload: pending non-delete rows are removed and no delete
            // entry is queued; a delete entry is only added when no row of either kind exists.
            if (current.Where(x => !x.IsForDelete).Count() > 0)
            {
                //Delete from SyncQ if exists in SyncQ but not a mark for delete
                var ids = current.Where(x => !x.IsForDelete).Select(x => x.Id.ToString()).ToArray();
                DB.ExecNonQuery(" delete from syncq where [SyncQID] in (" + string.Join(",", ids) + ")");
            }
            else if (current.Where(x => x.IsForDelete).Count() == 0)
            {
                //Add to SyncQ if :
                //1. Record is not in the SyncQ to mark for deletion, AND 
                //2. does not exists in SyncQ as a mark for deletion

                var syncedDoc = (ISyncedDoc)doc;
                // check if the transaction data has already been sync'ed
                if (syncedDoc.IntegrationRef != null && syncedDoc.IntegrationRef.IsSyncedOrInQueue)
                {
                    SyncQueue obj = new SyncQueue();
                    obj.RecordType = doc.TranType;
                    obj.IsForDelete = true;
                    obj.UniqueId = doc.DocNo;
                    obj.RecordText = doc.DocNo.ToString();
                    obj.ExternalId = syncedDoc.IntegrationRef.Id;
                    // Value adjustments with a RefNo get "Id:RefNo" as their external id, for
                    // example "80-1:5".
                    if (doc.TranType == RecordTypeEnum.ValueAdjustment && !string.IsNullOrEmpty(syncedDoc.IntegrationRef.RefNo))
                        obj.ExternalId = string.Format("{0}:{1}", syncedDoc.IntegrationRef.Id, syncedDoc.IntegrationRef.RefNo);

                    // Runs after the RefNo case, so a JEId replaces it. For Id "80-1" and JEId
                    // "90-2" the external id becomes "80-1:90-2", and any RefNo is dropped.
                    if (!string.IsNullOrEmpty(syncedDoc.IntegrationRef.JEId))
                        obj.ExternalId = string.Format("{0}:{1}", syncedDoc.IntegrationRef.Id, syncedDoc.IntegrationRef.JEId);

                    switch (doc.TranType)
                    {
                        case (RecordTypeEnum.ShipDoc):
                            obj.ExternalType = "Invoice";
                            break;
                        case (RecordTypeEnum.CustomerReturn):
                            obj.ExternalType = "CreditMemo";
                            break;
                        case (RecordTypeEnum.VendorReturn):
                            obj.ExternalType = "VendorCredit";
                            break;
                        case (RecordTypeEnum.Receiver):
                        case (RecordTypeEnum.WorkOrder):
                        case (RecordTypeEnum.Disassembly):
                            string extType = "Bill";
                            var accntSettings = AppSession.GetAccountingSettings();
                            if (accntSettings != null)
                            {
                                // if "Re-receive to Items received", the type must be Items Receipt
                                if ((bool)accntSettings.GetPrefValue("SaveRecAsReceipt", typeof(bool), false))
                                    extType = "ItemReceipt";
                                obj.ExternalType = extType;
                            }
                            break;
                        case (RecordTypeEnum.Payment):
                        case (RecordTypeEnum.Refund):
                            // For payments and refunds the memo is used as the external type.
                            obj.ExternalType = doc.Memo;
                            break;
                        case (RecordTypeEnum.Adjustment):
                        case (RecordTypeEnum.ValueAdjustment):
                            // doesn't matter (but must be non-empty)
                            obj.ExternalType = "InventoryAdjustment";
                            break;
                        default:
                            obj.ExternalType = "Invoice";
                            break;
                    }
                    Save(obj);
                }
            }
            // prepare the transaction to be deleted on the user's qb
            ResetIntegrationRef(doc);
        }

        public void ResetIntegrationRef(IDoc doc)
        {
            if (DB == null)
                DB = AppSession.GetDBContext();

            // clear the integration ref for this record
            var tranService = DataServiceHelper.GetService(doc.TranType, this.AppSession);
            tranService.DB = DB;
            var syncedDoc = (ISyncedDoc)doc;
            var cols = new Dictionary<string, object>();
            cols.Add("IntegrationRef.Id", null);
            cols.Add("IntegrationRef.PreventSync", false);
            // Only the reference fields that exist for each document type are cleared: RefNo for
            // shipments, customer returns and value adjustments, EditSequence for payments and
            // refunds, and JEId for shipments, customer returns, receivers and vendor returns.
            if (doc.TranType == RecordTypeEnum.ShipDoc ||
                doc.TranType == RecordTypeEnum.CustomerReturn ||
                doc.TranType == RecordTypeEnum.ValueAdjustment)
                cols.Add("IntegrationRef.RefNo", null);
            if (doc.TranType == RecordTypeEnum.Payment ||
                doc.TranType == RecordTypeEnum.Refund)
                cols.Add("IntegrationRef.EditSequence", null);
            if (doc.TranType == RecordTypeEnum.ShipDoc ||
                doc.TranType == RecordTypeEnum.CustomerReturn ||
                doc.TranType == RecordTypeEnum.Receiver ||
                doc.TranType == RecordTypeEnum.VendorReturn)
                cols.Add("IntegrationRef.JEId", null);

            //For WO/DI the doc numbers are redundant, THERE will be 2 WO/DI with the same Doc No.
            //Avoid updating the WO/DI that is part of kit receipts. OR Update all, but will impact performance.
            int docNo = doc.DocNo;
            // Work orders and disassemblies can share a doc number, so the row is addressed by its
            // Id to update only this one.
            if (doc.TranType == RecordTypeEnum.WorkOrder || doc.TranType == RecordTypeEnum.Disassembly)
                docNo = (doc as WorkOrderBase).Id;
            tranService.UpdateMultiple(docNo, cols);
            // Replaces the in-memory reference with an empty one so the object matches the cleared
            // row.
            syncedDoc.IntegrationRef = new DocExternalRef();
        }

        public override bool Delete(int id)
        {

            DB = AppSession.GetDBContext();


            SyncQueue syncQ = Load(id);
            TranType logType = new refTranTypeService(AppSession).Load((int)syncQ.RecordType);
            // Payments and refunds count as transactions even when the type table does not mark
            // them as such.
            bool isTxn = logType.IsTxn || syncQ.RecordType == RecordTypeEnum.Payment
                || syncQ.RecordType == RecordTypeEnum.Refund;

            // Only transaction entries that no job has taken yet can be deleted here.
            if (syncQ.SyncQJobId.HasValue || !isTxn)
            {
                throw new Exception(ValidationErrors.AlreadySynced);
            }
            if (!syncQ.SyncQJobId.HasValue && !isTxn)
            {
                throw new Exception(ValidationErrors.CannotDeleteEntitySyncQ);
            }

            var srv = DataServiceHelper.GetService(syncQ.RecordType, AppSession);

            // Work orders and disassemblies are loaded by doc number; other transactions are
            // loaded in full with LoadAll, and everything else with Load.
            var doc = (syncQ.RecordType == RecordTypeEnum.WorkOrder || syncQ.RecordType == RecordTypeEnum.Disassembly) ?
                srv.LoadByDocNo(syncQ.UniqueId, false, false) : ((logType.IsTxn) ? srv.LoadAll(syncQ.UniqueId) : srv.Load(syncQ.UniqueId));




            try
            {
                // For documents other than payments, the queue row is removed inside UndoSync,
                // because AddToSyncQForDeletion deletes pending non-delete entries.
                return UndoSync(doc);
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

        public bool IsDuplicate(bool forDelete, int uniqueId, RecordTypeEnum rType)
        {
            List<FilterField> filters = new List<FilterField>();
            filters.Add(new FilterField { FieldName = "TxnTypeID", FilterValueArray = Convert.ToString((int)rType) });
            filters.Add(new FilterField { FieldName = "UniqueId", FilterValueArray = Convert.ToString(uniqueId) });
            filters.Add(new FilterField { FieldName = "ForDelete", FilterValueArray = forDelete ? "1" : "0" });
            if (SystemVariables.IsSaaS)
                filters.Add(new FilterField { FieldName = "SyncQJobId", Operator = FilterOpEnum.ncIsNull });
            // True when at least one matching entry exists; in SaaS, entries already taken by a
            // job do not count.
            return List(filters, null, "").Count > 0;
        }

        public void HandleAddToSyncQueue(object record, RecordTypeEnum rType, bool isNew)
        {
            // Only records that are both IAORecord and AOSyncedEntity are considered; others are
            // ignored.
            if (record is IAORecord && record is AOSyncedEntity)
            {
                bool syncRecord = true;

                // check if the accounting vendor supports, and is also enabled for that role
                // for PriceLevels:
                // 1. For Item PriceLevels I check the settings in the ItemAccntCustom.
                // 2. For Customer PriceLevels I check an AO setting: (SyncAccntCustomPricelevels)
                var settings = AppSession.GetAccountingSettings();
                // Nothing is queued without accounting settings or when the type is not enabled
                // for sync.
                if (settings == null)
                    syncRecord = false;
                else if (!settings.IsSynced(rType))
                    syncRecord = false;
                else if (rType == RecordTypeEnum.PriceLevel)
                {
                    var pl = (PriceLevel)record;
                    // checks if we must sync customer discounts/pricelevels
                    if (pl.Type == PriceLevelTypeEnum.CustomerDiscount || pl.Type == PriceLevelTypeEnum.CustomerItemPrice)
                        syncRecord = new SyncObjectService(this.AppSession).Load(1850).IsActive;
                    else
                        //item case handled in IsSynced (ItemAccntCustom.cs)
                        syncRecord = false;
                }
                else if (!isNew)
                {
                    // check if the property being editted is in the restrictions list
                    if (settings.GetPropertyRestrictions(rType).Count > 0)
                        syncRecord = false;
                }

                if (syncRecord)
                    AddToSyncQ(rType, ((dynamic)record).Id, record);
            }
        }


        public SyncQueue GetLastNonDelete(int uniqueId, RecordTypeEnum rType)
        {
            List<FilterField> filters = new List<FilterField>();
            filters.Add(new FilterField { FieldName = "TxnTypeID", FilterValueArray = Convert.ToString((int)rType) });
            filters.Add(new FilterField { FieldName = "UniqueId", FilterValueArray = Convert.ToString(uniqueId) });
            filters.Add(new FilterField { FieldName = "ForDelete", FilterValueArray = "0" });
            var sort = new Sort();
            sort.Fields.Add(new SortField { Direction = SortDirEnum.Desc, PropertyName = "RecordInfo.CreatedDate" });
            // Returns the newest pending add entry by creation date, or null when there is none.
            // Unlike the other lookups, this one also includes entries already assigned to a job.
            return List(filters, sort, "").FirstOrDefault();
        }

        // moved here from TranServiceBase, 
        public bool UndoSync(object doc)
        {
            if (DB == null)
                DB = AppSession.GetDBContext();
            try
            {
                if (doc is Payment || doc is Refund)
                {
                    var paySvc = new PaymentBaseService(AppSession);
                    paySvc.DB = this.DB;
                    ((dynamic)paySvc).SyncQProcess(doc, false, true);
                }
                else
                {
                    // Queues the delete first and clears the integration reference; the document
                    // is reopened only after that.
                    AddToSyncQForDeletion((IDoc)doc);

                    var printStatusSvc = new DocStatusService(AppSession);
                    printStatusSvc.DB = this.DB;
                    // The document goes back to the reopened status for its transaction type.
                    DocStatus draftStatus = printStatusSvc.GetReopenedStatus(((IDoc)doc).TranType);
                    ((dynamic)doc).AppSession = AppSession;


                    // for WO/DI, access the last/final step's status property
                    if (((dynamic)doc).TranType == RecordTypeEnum.WorkOrder ||
                        ((dynamic)doc).TranType == RecordTypeEnum.Disassembly)
                    {
                        // note doc only holds steps with draft status
                        WorkOrderBase wo = (WorkOrderBase)doc;
                        var step = wo.Steps.LastOrDefault();
                        // For work orders and disassemblies, only the last step's status is
                        // changed.
                        wo.ChangeStatus(step, draftStatus.Id, true, false);
                    }
                    else
                    {
                        // for everything else
                        ((dynamic)doc).StatusRef = new EntityRef()
                        {
                            Id = draftStatus.Id,
                            Name = draftStatus.Name
                        };
                        var svc = DataServiceHelper.GetService(((IDoc)doc).TranType, AppSession);
                        svc.DB = DB;
                        svc.Save(doc);
                    }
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
    }
}
