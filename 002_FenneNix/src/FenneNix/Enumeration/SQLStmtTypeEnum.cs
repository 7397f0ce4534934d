/*
 * SQL statement kinds numbered 0 to 5, with ncSELECT as the default value.
 */
namespace FenneNix
{
	public enum SQLStmtTypeEnum
	{
		ncSELECT = 0,
		ncINSERT = 1,
		ncUPDATE = 2,
		ncDELETE = 3,
		ncINSERTINTO = 4,
		ncSP = 5
	}
}
