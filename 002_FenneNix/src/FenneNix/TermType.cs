
namespace FenneNix
{
    public class TermType
    {
        /// <summary> Id </summary>
        public byte ID { get; set; }

        /// <summary> Name</summary>
        public string Name { get; set; }

        /// <summary> Description</summary>
        public string Desc { get; set; }

        /// <summary> Display Order</summary>
        public short displayorder { get; set; }
    }

	public class TermTypeService : DataServiceNonFields<TermType>
    {
        /// <summary>
        /// Create a Service class using a session and pass it to the Service. Does not check for login information.
        /// </summary>
        /// <param name="session"></param>
        public TermTypeService(SessionInfo session)
			: base(session, "refTermType", "ID") {}
	}
}
