/*
 * A work order record that starts like a disassembly, with no steps and Waiting status, and adds
 * two read-only per-unit amounts derived from totals on WorkOrderBase.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using FenneNix.Resources;

namespace FenneNix
{
    public class WorkOrder : WorkOrderBase
    {
        public WorkOrder() : base(null, RecordTypeEnum.WorkOrder)
        {
            Steps = new List<WorkOrderStep>();
            WOStatus = StatusTypeEnum.Waiting;
        }

        [UIHint("Amount")]
        [NCReadOnly]
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        public decimal UnitStdCost
        {
            get
            {
                // A zero QuantityOrdered gives 0 instead of a divide-by-zero exception, so a total
                // of 150 over 3 ordered gives 50, while 0 ordered gives 0.
                return QuantityOrdered != 0
                    ? TotalStdCostAmount/QuantityOrdered
                    : 0;
            }
        }

        [NCReadOnly]
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [UIHint("Amount")]
        public decimal UnitValueAmount
        {
            get
            {
                // This divides by Quantity, not QuantityOrdered, so it can differ from UnitStdCost
                // when those two counts differ.
                return Quantity != 0
                    ? ValueAmount/Quantity
                    : 0;
            }
        }
    }
}
