/*
 * Widget kinds with implicit values, Note 0 through Editor 5, so reordering the members changes
 * those values.
 */
namespace FenneNix
{
	public enum WidgetTypeEnum
	{
		Note,
		Chart,
		ItemStats,
		OrderVsFilled,
        ItemPrices,
        Editor
	}
}
