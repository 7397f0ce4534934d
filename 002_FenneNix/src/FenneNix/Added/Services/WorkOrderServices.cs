using System;
using System.Collections.Generic;
using System.Linq;

namespace FenneNix
{
    /// <summary>Work orders and disassemblies share table tblWorkOrder (key WOID, document number WODocNo, tran type
    /// WOTranType); the services differ in the document type they load.</summary>
    public abstract class WorkOrderBaseService<T> : DataServiceAttributes<T> where T : WorkOrderBase, new()
    {
        protected WorkOrderBaseService(SessionInfo session, RecordTypeEnum tranType)
            : base(session, "tblWorkOrder", "WOID", tranType, true)
        {
            if (DefaultFilters == null)
                DefaultFilters = new List<FilterField>();
            DefaultFilters.Add(new FilterField { IsHidden = true, Operator = FilterOpEnum.ncEqualTo, PropertyName = "TranType", FilterValueArray = ((int)tranType).ToString(), FieldType = DataTypeEnum.ncInt });
        }

        /// <summary>A new document: its key (WOID) is the identity the insert gives, its document number the one it carries
        /// (NCDataService.Insert gives a document's identity to its DocNo).</summary>
        internal override T Insert(T data)
        {
            int docNo = data.DocNo;
            data = base.Insert(data);
            data.Id = data.DocNo;
            data.DocNo = docNo;
            return data;
        }

        /// <summary>The document of this type with a document number (work orders and disassemblies number apart), with its
        /// steps and components (and their fills) when asked.</summary>
        public T LoadByDocNo(int docNo, bool withStepsAndComponents = true, bool withFillBins = false)
        {
            var filters = new List<FilterField>
            {
                new FilterField { IsHidden = true, PropertyName = "DocNo", FilterValueArray = docNo.ToString(), FieldType = DataTypeEnum.ncInt },
                new FilterField { IsHidden = true, PropertyName = "TranType", FilterValueArray = ((int)RecordType).ToString(), FieldType = DataTypeEnum.ncInt }
            };
            T doc;
            try
            {
                doc = Load(filters);
            }
            finally
            {
                DBFunc.HandleCloseConnection(DB);
            }
            if (doc == null || doc.Id == 0)
                return doc;
            doc.IsNew = false;
            doc.AppSession = AppSession;
            // kept with the document's direction (SaveWorkOrder: a disassembly's are negative), shown without it
            decimal factor = ConversionsHelper.GetFillItemLineFactor(doc.TranType);
            doc.QuantityOrdered = factor * doc.QuantityOrdered;
            doc.Quantity = factor * doc.Quantity;
            if (withStepsAndComponents)
                doc.LoadStepsAndComponents(withFillBins);
            return doc;
        }

        /// <summary>Gives a document that has no status yet the status a new one starts in (Waiting), as the other
        /// documents' services do for their display pages.</summary>
        public void UpdateStatus(T data)
        {
            if (data.StatusRef == null)
            {
                DocStatus status = new DocStatusService(AppSession).LoadDefault(data.TranType, StatusTypeEnum.Waiting);
                data.StatusRef = new EntityRef { Id = status.Id, Name = status.Name };
                data.StatusType = status.StatusType;
                UpdateSingle(data.Id, status.Id, "StatusRef");
            }
        }
    }

    public class WorkOrderService : WorkOrderBaseService<WorkOrder>
    {
        public WorkOrderService(SessionInfo session) : base(session, RecordTypeEnum.WorkOrder) { }

        /// <summary>The stocked components of the work order that are not filled in full, by name; empty when all are.</summary>
        public string WarnComponentsNotAllocated(WorkOrder wo)
        {
            if (wo.Steps == null || wo.Steps.Count == 0)
                wo.LoadStepsAndComponents();
            var names = wo.Steps.SelectMany(s => s.Components)
                          .Where(c => ConversionsHelper.IsTrackQuantityType(c.ItemType) && c.QuantityRemaining > 0)
                          .Select(c => c.ItemRef.Name)
                          .Distinct()
                          .ToList();
            return string.Join(", ", names);
        }

        /// <summary>How many bins the finished item of a work order is put into.</summary>
        public int GetLineItemBinCount(int id)
        {
            var ownDb = DB == null;
            if (ownDb) DB = AppSession.GetDBContext();
            try
            {
                return Convert.ToInt32(DB.ExecScalar(
                    "SELECT COUNT(L.ItemLotID) FROM tblWorkOrder W INNER JOIN tblItemLot L ON L.ItemLotSourceID = W.WODocNo AND L.ItemLotTxnTypeID = W.WOTranType " +
                    "AND L.ItemLotItemID = W.WOItemID WHERE W.WOID = " + id));
            }
            finally
            {
                if (ownDb) DBFunc.HandleCloseConnection(DB);
            }
        }
    }

    public class DisassemblyService : WorkOrderBaseService<Disassembly>
    {
        public DisassemblyService(SessionInfo session) : base(session, RecordTypeEnum.Disassembly) { }
    }

    /// <summary>The steps of work orders (table tblWOProcess).</summary>
    public class WorkOrderStepService : DataServiceAttributes<WorkOrderStep>
    {
        public WorkOrderStepService(SessionInfo session)
            : base(session, "tblWOProcess", "WOPID", RecordTypeEnum.WorkOrderStep, true)
        {
        }
    }
}
