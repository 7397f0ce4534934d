/*
 * Maps tblCountry rows, keyed on the text CountryID, to country id and name pairs served by a
 * plain service.
 */
using System.ComponentModel.DataAnnotations;
using FenneNix.Resources;
using Newtonsoft.Json;

namespace FenneNix
{
    public class cCountry
    {
        
        public string CountryID { get; set; }
       
        public string Country { get; set; }
    }

    public class CountryService : DataServiceNonFields<cCountry>
    {
        public CountryService(SessionInfo session) : base(session,"tblCountry","CountryID",false){}
    }
}
