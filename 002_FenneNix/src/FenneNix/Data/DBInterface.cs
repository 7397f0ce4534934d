using System.Data.SqlClient;

namespace FenneNix
{
	/// <summary>
	/// A struct with only string fields, so default(DocNoInfo) leaves every name null rather than
	/// empty.
	/// </summary>
	struct DocNoInfo
	{
		public string TableName;
		//blank when TranType does not exist
		public string DocNoField;
		public string TranTypeField;
		public string NextDocNoName;
		public string IncrementDocNoName;
		public string RevisionField;
	}
}
