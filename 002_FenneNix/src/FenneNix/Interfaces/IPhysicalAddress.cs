namespace FenneNix
{
    /// <summary>
    /// Human readable location of a valid physical real-world place, 
    /// e.g., 103 Main Street, Anytown TN or 103 Main St, Tampico UK. 
    /// Addresses are given in the locally significant language, 
    /// character set, and collating order; 
    /// however, many national addresses are followed by a free format word, phrase, or list of words recognized in all countries. 
    /// These additional components are usually acronyms or abbreviations of commonly used UN expressions.
    /// </summary>
    public interface IPhysicalAddress
    {
        /// <summary>
        /// Addr1 to Addr4 hold the street lines in order. City, State, Zip and Country are separate
        /// strings, so values written in any local format fit.
        /// </summary>
        string Addr1 { get; set; }
        string Addr2 { get; set; }
        string Addr3 { get; set; }
        string Addr4 { get; set; }
        string City { get; set; }
        string State { get; set; }
        string Zip { get; set; }
        string Country { get; set; }
    }
}
