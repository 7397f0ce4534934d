/*
 * Country record type and its data service over refCountry, keyed by CountryID.
 */
namespace FenneNix.Master
{
    public class refCountry : cCountry
    {

    }


    public class refCountryService : DataServiceNonFields<refCountry>
    {
        public refCountryService() : base(null, "refCountry", "CountryID", true) { }
    }

}
