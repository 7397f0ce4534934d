/*
 * A record with id, name, enabled flag, status text and an optional last-modified time; the
 * constructor sets nothing.
 */
using System;

namespace FenneNix.Master
{
    public class UtilityController
    {
        public int Id { get; set; }
        public string Name { get; set; }

        public bool IsEnabled { get; set; }

        public string Status { get; set; }

        public DateTime? DateTimeModified { get; set; }

        public UtilityController()
        {

	    }
    }
} 
