/*
 * Maps Gateway table rows to an id and a name, served by a service keyed on ID.
 */
using Newtonsoft.Json;

namespace FenneNix
{
    public class GatewayType  
    {
        public int ID { get; set; }
     
        public string Gateway { get; set; }
    }

    public class GatewayService : DataServiceNonFields<GatewayType>
    {
        public GatewayService(SessionInfo session) : base(session, "Gateway", "ID", false){}
    }
}
