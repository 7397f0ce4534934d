namespace ELVODEX
{
    /// <summary>One location of the location filter the reorder analysis page posts as JSON ([{"id":…}, …]).</summary>
    public class LocationStruct
    {
        public string id { get; set; }
    }
}
