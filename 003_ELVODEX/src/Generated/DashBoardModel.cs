/*
 * Builds a dashboard page model for one menu: the constructor sets the title and empty lists, and
 * Load fills a menu-specific list of quick links and a grid of charts from ChartService. Charts
 * are placed row by row, two per row, so each DisplayWidgetChart carries a 1-based Row and Column.
 * The Get* methods then let a view walk that grid, by asking for the row and column counts and
 * fetching the chart at each cell. Load must run before those methods return anything other than 0
 * or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELVODEX.Resources;
using FenneNix;

namespace ELVODEX
{
	public partial class DashBoardModel : AppPageModel
	{
		public DashBoardModel(int menuId) : base (false, true)
		{
			// MenuId chooses both the page title and, later in Load, which quick links and charts
			// are built.
			MenuId = menuId;
			PageTitle = UIHelper.GetPageTitleFromMenu(menuId, AppSession);
			// Both lists start empty because Load only appends to them; calling Load a second time
			// adds a second set of links and charts.
			QuickLinks = new List<LinkInfo>();
			Charts = new List<DisplayWidgetChart>();
		}

		#region Properties

		public List<DisplayWidgetChart> Charts { get; set; }
		
		#endregion

		#region Methods
		/// <summary>
		/// Gives the highest Column number used by any chart, which is at most 2 when the charts
		/// come from Load.
		/// </summary>
		public int GetTotalCols()
		{
			// Max throws on an empty sequence, so an empty grid is answered with 0 before it is
			// called.
			if (Charts.Count == 0)
				return 0;

			return Charts.Select(d => d.Column).Max();
		}

		public int GetTotalRows()
		{
			if (Charts.Count == 0)
				return 0;

			return Charts.Select(d => d.Row).Max();
		}

		/// <summary>
		/// Gives the highest Column used in the given row; with charts from Load, a full row gives
		/// 2 and the last, half-filled row can give 1.
		/// </summary>
		public int GetColsForRow(int row)
		{
			try
			{
				// A row with no charts makes Max throw on the empty sequence, and the catch turns
				// that, and any other exception, into 0.
				return Charts.Where(d => d.Row == row).Select(d => d.Column).Max();
			}
			catch (Exception ex)
			{
				return 0;
			}
		}

		public int GetRowsForCol(int col)
		{
			try
			{
				// For example, with three charts at (1,1), (1,2) and (2,1), column 1 gives 2 and
				// column 2 gives 1.
				return Charts.Where(d => d.Column == col).Select(d => d.Row).Max();
			}
			catch (Exception ex)
			{
				return 0;
			}
		}

		/// <summary>
		/// Returns the first chart placed at the given cell, or null when the cell is empty, so a
		/// view can leave gaps in a partly filled last row.
		/// </summary>
		public DisplayWidgetChart GetDisplayWidgetChart (int row, int col)
		{
			IEnumerable<DisplayWidgetChart> displayTileCountElems = Charts.Where(d => d.Row == row && d.Column == col);

			if (displayTileCountElems.Count() > 0)
				return displayTileCountElems.First();
			else
				return null;
		}

		/// <summary>
		/// Quick links are chosen by MenuId, and charts come from ChartService for the same MenuId,
		/// so both parts follow the menu the model was built for.
		/// </summary>
		public void Load ()
		{
			ChartService cs = new ChartService(AppSession);
			int row;
			int col;

			row = 1;
			col = 1;
			// di numbers the quick links 1, 2, 3 and so on in the order they are added, so
			// DisplayOrder matches list order even when optional links are skipped.
			short di = 1;

			switch (MenuId)
			{
				case 3:
					QuickLinks.Add(new LinkInfo()
					{
						DisplayOrder = di++,
						Uri = "~/customer",
						LinkText = UIMsgs.SearchCustomers
					});

					QuickLinks.Add(new LinkInfo()
					{
						DisplayOrder = di++,
						Uri = "~/lead",
						LinkText = UIMsgs.SearchLeads,
						HRAfter = true
					});

					QuickLinks.Add(new LinkInfo()
					{
						DisplayOrder = di++,
						Uri = "~/item",
						LinkText = UIMsgs.SearchItems
					});

					QuickLinks.Add(new LinkInfo()
					{
						DisplayOrder = di++,
						Uri = "~/lists/fl/Inventory",
						LinkText = UIMsgs.SearchInventory,
						HRAfter = true
					});

					QuickLinks.Add(new LinkInfo()
					{
						DisplayOrder = di++,
						Uri = "~/lists/fl?id=SalesOrder&filter=" + FilterConstEnum.OrdersPlacedToday.ToString (),
						LinkText = UIMsgs.OrdersPlacedToday
					});

					QuickLinks.Add(new LinkInfo()
					{
						DisplayOrder = di++,
						Uri = "~/lists/fl?id=Quote&filter=" + FilterConstEnum.OrdersPlacedToday.ToString (),
						LinkText = UIMsgs.QuotesPlacedToday,
						HRAfter = true
					});

					QuickLinks.Add(new LinkInfo()
					{
						DisplayOrder = di++,
						Uri = "~/lists/fl?id=SalesOrder&filter=" + FilterConstEnum.OrdersDueToday.ToString (),
						LinkText = UIMsgs.OrdersDueToday
					});

					QuickLinks.Add(new LinkInfo()
					{
						DisplayOrder = di++,
						Uri = "~/lists/fl?id=SalesOrder&filter=" + FilterConstEnum.OrdersDueThisWeek.ToString (),
						LinkText = UIMsgs.OrdersDueThisWeek
					});

					QuickLinks.Add(new LinkInfo()
					{
						DisplayOrder = di++,
						Uri = "~/lists/fl?id=SalesOrder&filter=" + FilterConstEnum.OrdersPastDue.ToString (),
						LinkText = UIMsgs.OrdersPastDues,
						HRAfter = true
					});

					QuickLinks.Add(new LinkInfo()
					{
						DisplayOrder = di++,
						Uri = "~/lists/fl?id=ShipDoc&filter=" + FilterConstEnum.UnshippedShipDocs.ToString (),
						LinkText = UIMsgs.UnshippedShipDocs
					});

					QuickLinks.Add(new LinkInfo()
					{
						DisplayOrder = di++,
						Uri = "~/lists/fl?id=ShipDoc&filter=" + FilterConstEnum.UninvoicedShipDocs.ToString (),
						LinkText = UIMsgs.UninvoicedShipDocs
					});
					// The fulfillment-batch link is added only when that menu is active, and it
					// always comes last, so the links before it keep their numbers either way.
					if (UIHelper.IsMenuActive (ApplicationMenuIdEnum.FulfillmentBatch, false))
					{
						QuickLinks.Add(new LinkInfo()
						{
							DisplayOrder = di++,
							Uri = "~/fulfillmentbatch/Index",
							LinkText = FenneNix.Resources.ClassNames.FulfillmentBatch,
							HRAfter = true
						});
					}
					break;
				case 4:
					QuickLinks.Add(new LinkInfo()
					{
						DisplayOrder = di++,
						Uri = "~/vendor",
						LinkText = UIMsgs.SearchVendors
					});

					QuickLinks.Add(new LinkInfo()
					{
						DisplayOrder = di++,
						Uri = "~/item",
						LinkText = UIMsgs.SearchItems
					});

					QuickLinks.Add(new LinkInfo()
					{
						DisplayOrder = di++,
						Uri = "~/lists/fl/Inventory",
						LinkText = UIMsgs.SearchInventory,
						HRAfter = true
					});

					QuickLinks.Add(new LinkInfo()
					{
						DisplayOrder = di++,
						Uri = "~/lists/fl?id=PurchaseOrder&filter=" + FilterConstEnum.OrdersPlacedToday.ToString (),
						LinkText = UIMsgs.OrdersPlacedToday
					});

					QuickLinks.Add(new LinkInfo()
					{
						DisplayOrder = di++,
						Uri = "~/lists/fl?id=PurchaseOrder&filter=" + FilterConstEnum.OrdersDueToday.ToString (),
						LinkText = UIMsgs.OrdersDueToday
					});

					QuickLinks.Add(new LinkInfo()
					{
						DisplayOrder = di++,
						Uri = "~/lists/fl?id=PurchaseOrder&filter=" + FilterConstEnum.OrdersDueThisWeek.ToString (),
						LinkText = UIMsgs.OrdersDueThisWeek
					});

					QuickLinks.Add(new LinkInfo()
					{
						DisplayOrder = di++,
						Uri = "~/lists/fl?id=PurchaseOrder&filter=" + FilterConstEnum.OrdersPastDue.ToString (),
						LinkText = UIMsgs.OrdersPastDues,
						HRAfter = true
					});

					// The reorder-analysis link is optional and comes last, as in the previous
					// case.
					if (UIHelper.IsMenuActive (ApplicationMenuIdEnum.ReorderAnalysis, false))
					{
						QuickLinks.Add(new LinkInfo()
						{
							DisplayOrder = di++,
							Uri = "~/reorderanalysis/Index",
							LinkText = UIMsgs.ReorderAnalysis,
							HRAfter = true
						});
					}
					break;
				case 5:
					QuickLinks.Add(new LinkInfo()
					{
						DisplayOrder = di++,
						Uri = "~/item",
						LinkText = UIMsgs.SearchItems
					});

					QuickLinks.Add(new LinkInfo()
					{
						DisplayOrder = di++,
						Uri = "~/lists/fl/Inventory",
						LinkText = UIMsgs.SearchInventory
					});

					QuickLinks.Add(new LinkInfo()
					{
						DisplayOrder = di++,
						Uri = "~/lists/fl/BOM",
						LinkText = UIMsgs.SearchBillOfMaterials,
						HRAfter = true
					});

					QuickLinks.Add(new LinkInfo()
					{
						DisplayOrder = di++,
						Uri = "~/lists/fl?id=WorkOrder&filter=" + FilterConstEnum.OrdersPlacedToday.ToString (),
						LinkText = UIMsgs.OrdersPlacedToday
					});

					QuickLinks.Add(new LinkInfo()
					{
						DisplayOrder = di++,
						Uri = "~/lists/fl?id=WorkOrder&filter=" + FilterConstEnum.OrdersDueToday.ToString (),
						LinkText = UIMsgs.OrdersDueToday
					});

					QuickLinks.Add(new LinkInfo()
					{
						DisplayOrder = di++,
						Uri = "~/lists/fl?id=WorkOrder&filter=" + FilterConstEnum.OrdersDueThisWeek.ToString (),
						LinkText = UIMsgs.OrdersDueThisWeek
					});

					QuickLinks.Add(new LinkInfo()
					{
						DisplayOrder = di++,
						Uri = "~/lists/fl?id=WorkOrder&filter=" + FilterConstEnum.OrdersPastDue.ToString (),
						LinkText = UIMsgs.OrdersPastDues,
						HRAfter = true
					});

					if (UIHelper.IsMenuActive (ApplicationMenuIdEnum.ReorderAnalysis, false))
					{
						QuickLinks.Add(new LinkInfo()
						{
							DisplayOrder = di++,
							Uri = "~/reorderanalysis/Index",
							LinkText = UIMsgs.ReorderAnalysis,
							HRAfter = true
						});
					}
					break;
				// Any other MenuId gets no quick links but still gets its charts below.
				default:
					break;
			}
			
			// Setup Charts

			foreach (FenneNix.Chart chart in cs.GetChartsForPage (MenuId))
			{
				DisplayWidgetChart displayChartElem = new DisplayWidgetChart();
				displayChartElem.Row = row;
				displayChartElem.Column = col;
					
				// The grid position is set before the chart data is fetched, so each chart takes
				// the next cell in page order.
				displayChartElem.Chart = cs.GetData (chart);

				Charts.Add (displayChartElem);

				// Moves across two columns and then wraps: the 1st chart goes to (1,1), the 2nd to
				// (1,2), the 3rd to (2,1) and the 4th to (2,2).
				col += 1;
				if (col > 2)
				{
					row += 1;
					col = 1;
				}
			}
		}
		#endregion
	}
}
