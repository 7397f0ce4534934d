/*
 * Defines a price-level type record and a service over refPriceLevelType keyed by
 * PriceLevelTypeID. It uses the non-attribute base service, so the properties carry no column
 * mappings.
 */
namespace FenneNix
{
    public class PriceLevelType 
    {
        public int PriceLevelTypeID { get; set; }
        public string PriceLevelTypeName { get; set; }
        public string Description { get; set; }
        public bool IsVendorPrice { get; set; }
    }


    public class PriceLevelTypeService : DataServiceNonFields<PriceLevelType>
    {
        #region Constructors
        public PriceLevelTypeService(SessionInfo session) : base(session, "refPriceLevelType", "PriceLevelTypeID", false)
        {
        }
        #endregion

    }

}
