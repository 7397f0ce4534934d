/*
 * One health report linked by UtilityId, with a message, a healthy flag and a timestamp; the
 * constructor sets nothing.
 */
using System;

namespace FenneNix.Master
{
    public class UtilityHealth
    {
        public int Id { get; set; }
        public int UtilityId { get; set; }

        public string Message { get; set; }
        public bool IsHealthy { get; set; }

        public DateTime TimeStamp { get; set; }

        public UtilityHealth()
        {

	    }
    }
} 
