
/*
 * Maps the AccountType table, whose NCAccountTypeID key is text rather than a number, along with
 * display order and visibility flags, behind a plain service.
 */
using Newtonsoft.Json;

namespace FenneNix
{
    public class cAccountType
    {
        
               
        public string NCAccountTypeID { get; set; }
             
       
        public string AccountType { get; set; }
               
        public short DisplayOrder { get; set; }
       
        public bool Visible { get; set; }
    }

    public class AccountTypeService : DataServiceNonFields<cAccountType>
    {
        public AccountTypeService(SessionInfo session) : base(session,"AccountType","NCAccountTypeID",false){}
    }

}
