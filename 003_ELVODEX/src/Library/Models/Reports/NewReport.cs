/*
 * Defines plain data holders for report sections, running totals, column controls and display
 * units, plus the page model for creating a report and a helper for report rights. Constructing
 * NewReportModel runs a role check and throws if that check returns a non-empty message. LoadLists
 * then fetches active report groupings ordered by DisplayOrder and passes them through
 * ApplyRolesToGroupings. That helper drops each grouping whose primary record types the current
 * role cannot view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Web;
using FenneNix;
namespace ELVODEX
{
	public class ReportSection
	{
		public ReportSection()
		{
			// A new section starts with LastValue as an empty string and RunningTotals as an empty
			// list, so neither is null.
			LastValue				= string.Empty;
			RunningTotals			= new List<ReportSectionSummary>();
		}
		public string Alias 										{ get; set; }
		public string LastValue 									{ get; set; }
		public short RunOrder 										{ get; set; }
		public List<ReportSectionSummary> RunningTotals 			{ get; set; }
		public bool IsStarted 										{ get; set; }
		public bool IsEnded 										{ get; set; }
		public ReportSectionDetails Details							{ get; set; }
		public string Key											{ get; set; }
	}
	public class ReportDataControl
	{
		public ReportDataControl()
		{
			SectionAlias				= string.Empty;
		}
		public string DataSourceKey 									{ get; set; }
		public string Alias 											{ get; set; }
		public string DataType 											{ get; set; }
		public string Caption 											{ get; set; }
		public bool IsEnum 												{ get; set; }
		public string UIHint 											{ get; set; }
		public string SectionAlias 										{ get; set; }
		public ColumnSummaryTypeEnum SummaryType 						{ get; set; }
		public string PropertyName 										{ get; set; }
		public List<string> PivolCols 									{ get; set; }
		public string Key 												{ get; set; }
		public List<RecordTypeEnum> Types 								{ get; set; }
		public bool RoleHide											{ get; set; }

	}
	public class ReportSectionSummary
	{
		public string Alias { get; set; }
		public decimal Amount { get; set; }
	}
	public class ReportSectionDetails
	{
		public ReportSectionDetails()
		{
			Units			= new List<ReportDataUnit>();
		}
		public List<ReportDataUnit> Units				{ get; set; }
		/// <summary>
		/// RowsPerUL is set only here, so call this after Units is filled: it is half the unit
		/// count rounded up, e.g. 5 units gives 2.5 then 3, and 0 units gives 0.
		/// </summary>
		internal void Initialize()
		{
			double divided			= Convert.ToDouble(Units.Count)/2;
			RowsPerUL				= Convert.ToInt32(Math.Ceiling(divided));
		}
		public int RowsPerUL											{ get; set; }
	}
	public class ReportDataUnit
	{
		public string Alias 										{ get; set; }
		public string Label 										{ get; set; }
		public string Value 										{ get; set; }
		public string UnderlyingValue 								{ get; set; }
		public bool IsHeader 										{ get; set; }
		public string Key											{ get; set; }
	}
	public class NewReportModel : AppPageModel
	{
		public NewReportModel()
		{
			// A non-empty message means the role may not add reports; the exception stops the page
			// model from being built.
			string msg				= SessionHelper.GetCheckRoleAddOrEditMsg(AppSession.RoleId, true, RecordTypeEnum.Report, AppSession);
			if (msg.Length > 0) 
				throw new Exception(msg);
			MenuId	= MenuConst.REPORT_NEW;
		}
		public List<ReportGrouping> Groupings						{ get; set; }
		public void LoadLists()
		{
			var dsg 						= new ReportGroupingService(AppSession);
			var filters						= new List<FenneNix.FilterField>();
			// The hidden filter limits the list to groupings whose IsActive field is yes.
			filters.Add(new FilterField()
			{
				IsHidden					= true,
				FieldType					= DataTypeEnum.ncYesNo,
				FieldName					= "IsActive",
				FilterValueArray			= "1"
			});

			// Hide production only reports if this not production enabled org
			if (!SessionHelper.IsProductionEnabled())
			{
				// Without production enabled, groupings whose RoleGroup equals "Production" are
				// excluded through the not-equal operator.
				filters.Add(new FilterField()
				{
					IsHidden				= true,
					FieldName				= "RoleGroup",
					FilterValueArray		= "Production",
					Operator				= FilterOpEnum.ncNotEqualTo
				});
			}

			// Sorting happens before role filtering; RemoveAll keeps the relative order of the
			// remaining items.
			var rawgrouping					= dsg.List(filters).OrderBy(o => o.DisplayOrder).ToList();
			Groupings		 				= ReportsModelHelper.ApplyRolesToGroupings(rawgrouping, AppSession);
		}
	}
	public class ReportsModelHelper
	{
		/// <summary>
		/// The report argument is not used; only the role's Create right decides.
		/// </summary>
		public static bool CanCreateReport(SessionInfo session, SavedReport report)
		{
			Role role						= SessionHelper.GetRole(session.RoleId);
			bool allowed					= role.GetHasRight(RecordTypeEnum.Report, RoleRightsEnum.Create);
			return allowed;
		}
		public static bool CanEditReport(SessionInfo session, SavedReport report)
		{
			Role role						= SessionHelper.GetRole(session.RoleId);
			// Only the report's owner (AOId matching UserId) or the admin role passes; then the
			// Edit right is needed, and non-custom reports are never editable.
			if (session.AOId != report.UserId && session.RoleId != SystemConsts.AdminRoleId) 
				return false;
			bool allowed					= role.GetHasRight(RecordTypeEnum.Report, RoleRightsEnum.Edit);
			return report.IsCustom && allowed;
		}
		public static bool CanDeleteReport(SessionInfo session, SavedReport report)
		{
			Role role						= SessionHelper.GetRole(session.RoleId);
			// Same owner-or-admin gate as editing, then the Delete right, and the report must be
			// custom.
			if (session.AOId != report.UserId && session.RoleId != SystemConsts.AdminRoleId) 
				return false;
			bool allowed					= role.GetHasRight(RecordTypeEnum.Report, RoleRightsEnum.Delete);
			return report.IsCustom && allowed;
		}
		/// <summary>
		/// Remove report groupings that the role can't view
		/// </summary>
		public static List<ReportGrouping> ApplyRolesToGroupings(List<ReportGrouping> rawgrouping, SessionInfo session)
		{
			var service	= new ReportGroupingService(session);
			var gtypes 	= service.GetPrimaryTypes();
			var list	= new List<ReportGrouping>();
			// The join enumerates this copy while RemoveAll changes rawgrouping, so the lazy query
			// is never run over a list being modified.
			list.AddRange(rawgrouping);

			var q				= from g in list
								join t in gtypes on g.Id equals t.ReportGroupingId
								select t;
			var role		= SessionHelper.GetRole(session.RoleId, session);
			foreach (var t in q) 
			{
				// A grouping is removed only when the role can view none of its primary types;
				// groupings with no entry in gtypes never join and are kept.
				var count	= t.PrimaryTypes.Where(z => role.GetHasRight(z, RoleRightsEnum.View)).Count();
				if (count == 0)
					rawgrouping.RemoveAll(v => v.Id == t.ReportGroupingId);
			}

			// The caller's list is changed in place and returned as the same instance.
			return rawgrouping;
		}
	}
}
