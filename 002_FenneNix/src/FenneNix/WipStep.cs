/*
 * Describes a work-in-progress step row and a service that loads one step by its parent id and
 * step id.
 */
using System;
using System.Collections.Generic;

namespace FenneNix
{
    public class WipStep : IAORecord
    {
        public Int32 Id { get; set; }

        public Int32 ValWipId { get; set; }

        public Int32 WOPId { get; set; }

        public Int32 BinId { get; set; }

        public DateTime MovementDate { get; set; }

        public decimal Quantity { get; set; }
    }

    public class WipStepService : DataServiceAttributes<WipStep>
    {
        public WipStepService(SessionInfo session)
            : base(session, "tblItemLotValuationWipStep", "Id", RecordTypeEnum.None, true) { }

        /// <summary>
        /// Builds two hidden filters, ValWipId from wipId and WOPId from stepId, both as strings,
        /// and hands them to the filter-based Load.
        /// </summary>
        public WipStep Load(int wipId, int stepId)
        {
            var filters = new List<FilterField>();
            filters.Add(new FilterField { IsHidden = true, PropertyName = "ValWipId", FilterValueArray = wipId.ToString() });
            filters.Add(new FilterField { IsHidden = true, PropertyName = "WOPId", FilterValueArray = stepId.ToString() });

            return Load(filters);
        }
    }
}
