using System;

namespace FenneNix
{
    [NCDisplayHint(ValueProperty = "Id", TextProperty = "Name")]
    public class TimeZone
    {
        /// <summary> Id </summary>
        public short Id { get; set; }

        /// <summary> Name</summary>
        public string Name { get; set; }

        /// <summary> Use Daylight Time </summary>
        public bool UseDaylightTime { get; set; }

        /// <summary> Time adjustment from GMT time</summary>
        public short GmtAdjustment { get; set; }
    }

	public class TimeZoneService : DataServiceNonFields<TimeZone> 
	{
        /// <summary>
        /// Create a Service class using a session and pass it to the Service. Does not check for login information.
        /// </summary>
        /// <param name="session"></param>
        public TimeZoneService(SessionInfo session) : base(session, "refTimeZone", "Id") { }
	}
}
