
/*
 * Maps the ID and Name columns of refRepairType and gives a service keyed on ID.
 */
namespace FenneNix
{
    public class RepairType
    {
      
     
        public int ID { get; set; }
       
        public string Name { get; set; }
    }
    public class RepairTypeService : DataServiceNonFields<RepairType>
    {
        public RepairTypeService(SessionInfo session) : base(session, "refRepairType", "ID", false){}
    }
}
