using System.Collections.Generic;
using FenneNix;

namespace ELVODEX
{
    /// <summary>A time entry (hours an employee or vendor spent) on a document's line or step (timeentryController).</summary>
    public class TimeEntryEditModel : GenericEditorModel<TimeEntry>, IEditModelExtention
    {
        public TimeEntryEditModel() : base(RecordTypeEnum.TimeEntry)
        {
        }

        /// <summary>Doc no of the document the entry belongs to.</summary>
        public int ParentId { get; set; }

        /// <summary>Transaction type of that document.</summary>
        public RecordTypeEnum ParentType { get; set; }

        public void LoadAll(int id)
        {
            CheckRole(id == 0);
            LoadLookupLists();
            LoadPropertyUnits(LayoutTypeEnum.Editor);
            LoadData(id);
        }

        /// <summary>The employees and vendors time can be entered for.</summary>
        public List<EmployeeOrVendor> GetList()
        {
            return new EmployeeOrVendorService(AppSession).List();
        }

        /// <summary>The costing item of an employee (what an hour of theirs costs).</summary>
        public EntityRef GetCosting(int employeeId)
        {
            EmployeeOrOtherName employee = new EmployeeOrOtherNameService(AppSession).Load(employeeId);
            return employee == null ? null : employee.CostingItemRef;
        }
    }
}
