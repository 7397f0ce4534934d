/*
 * Same shape as IAORecord, but with a long Id for a wider key range.
 */
namespace FenneNix
{
	public interface IAORecordBig
	{
		long Id { get; set; }
	}
}
