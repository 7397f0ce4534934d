/*
 * Report layouts: tabular, summary, pivot or document, numbered 1 to 4.
 */
namespace FenneNix
{
	public enum ReportRenderTypeEnum
	{
		Tabular = 1,
		Summary = 2,
		Pivot = 3,
		Document = 4
	}
}
