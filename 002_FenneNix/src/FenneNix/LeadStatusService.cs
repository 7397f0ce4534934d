/*
 * Stores lead statuses in the LeadStatus table keyed by ID and keeps the default flag on one
 * active record, so Save looks up any other active default before writing.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

namespace FenneNix
{
    public class LeadStatusService : DataServiceAttributes<LeadStatus>
    {
        public LeadStatusService(SessionInfo session) :
            base(session, "LeadStatus", "ID", RecordTypeEnum.LeadStatus, true)
        {

        }

        public override LeadStatus Save(LeadStatus data)
        {
            var filterList = new List<FilterField>();
            filterList.Add(new FilterField { IsHidden = true, PropertyName = "IsDefault", FilterValueArray = "1" });
            filterList.Add(new FilterField { IsHidden = true, PropertyName = "Id", Operator = FilterOpEnum.ncNotEqualTo, FilterValueArray = data.Id.ToString() });
            filterList.Add(new FilterField { FieldType = DataTypeEnum.ncYesNo, IsHidden = true, PropertyName = "IsActive", FilterValueArray = "1" });
            // The filters ask for a default, active record whose Id differs from the one being
            // saved; an Id of 0 on the result is treated as none found, so the saved record
            // becomes the active default.
            var ledStatus = base.Load(filterList);
            if (ledStatus.Id == 0)
            {
                data.IsDefault = true;
                data.IsActive = true;
            }
            else if (data.IsDefault)
            {
                // A record saved as the new default is forced active, and the old default is
                // cleared and saved before it.
                data.IsActive = true;
                ledStatus.IsDefault = false;
                base.Save(ledStatus);
            }
            return base.Save(data);
        }

      

    }

    }
