using FenneNix;
using FenneNix.Resources;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace ELVODEX
{
	public class ReportDisplayUnit
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public EntityRef GroupingRef { get; set; }
		public string RoleGroup { get; set; }
	}

	public class ReportsListModel : AppPageModel
	{
		public ReportsListModel()
		{
			MenuId = (int)MenuIdEnum.Reports;
			PageTitle = UIHelper.GetPageTitleFromMenu(MenuId, AppSession);

			//get the list of saved reports
			SavedReportService svc = new SavedReportService(AppSession);
			// Inactive saved reports are left out of the list.
			ReportList = svc.List()
													.Where(r => r.IsActive)
													.ToList();

			//get the recent history
			RecordHistoryService rhs = new RecordHistoryService(AppSession);
			RecentlyRun = rhs.GetRecentRecords(true);

			//get the reports listed in the given groupings
			ReportGroupingService grpService = new ReportGroupingService(AppSession);
			var sqlOpts = new List<FilterField>();
			sqlOpts.Add(
				new FilterField()
				{
					FieldName = "IsActive",
					FieldType = DataTypeEnum.ncYesNo,
					FilterValueArray = "1"
				}
			);

			//exclude Production choices when not in Prod mode
			if (!SessionHelper.IsProductionEnabled())
			{
				// Hidden filter so Production groupings drop out of the query whenever production
				// mode is off.
				sqlOpts.Add(
					new FilterField()
					{
						IsHidden = true,
						FieldName = "RoleGroup",
						Operator = FilterOpEnum.ncNotLike,
						FilterValueArray = "Production"
					}
				);

			}

			// Role filtering runs after the SQL filters, so a grouping must pass both to be
			// listed.
			Groupings =
				ReportsModelHelper.ApplyRolesToGroupings(
					grpService.List(sqlOpts)
					.ToList()
				, AppSession);

			//translate the grouping names...
			foreach (var g in Groupings)
			{
				//get the translation for the grouping name
				g.Name = UIHelper.GetResourceString("RG_" + g.Id, typeof(Resources.AppMenuLabels), g.Name);
			}
		}

		public List<SavedReport> ReportList { get; set; }
		public List<ReportGrouping> Groupings { get; set; }
		public List<RecordHistory> RecentlyRun { get; set; }

	}
}
