using System.Data.SqlClient;

namespace FenneNix
{
    /// <summary>
    /// Row shape of tblStates; every ID here is a string.
    /// </summary>
    public class cState
    {
        /// <summary> State Id </summary>
        public string StateID { get; set; }

        /// <summary> State Name </summary>
        public string State { get; set; }

        /// <summary> Parent Country Id </summary>
        public string StateCountryID { get; set; }
    }
	/// <summary>
	/// Plain access to tblStates keyed by StateID, with no behaviour of its own.
	/// </summary>
	public class StateService:DataServiceNonFields<cState>
    {
        /// <summary>
        /// Create a Service class using a session and pass it to the Service. Does not check for login information.
        /// </summary>
        /// <param name="session"></param>
        public StateService(SessionInfo session)
			: base(session, "tblStates", "StateID")
		{
		}
	}
}
