using FenneNix;
using FenneNix.Resources;
using Newtonsoft.Json;
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Web;

namespace ELVODEX
{
	public class ViewReportModel : AppPageModel
	{
		public int _reportId;
		public string _reportKey = string.Empty;

		public ViewReportModel(int id = 0, string key = "")
		{
			//make sure the user has access to this model
			string viewMsg = SessionHelper.GetCheckRoleViewMsg(
				AppSession.RoleId,
				RecordTypeEnum.SavedReport,
				null
				);

			if (viewMsg.Length > 0)
			{
				throw new Exception(viewMsg);
			}

			MenuId = (int)MenuIdEnum.RunReport;
			PageTitle = UIHelper.GetPageTitleFromMenu(MenuId, AppSession);

			_reportId = id;
			_reportKey = key;
			HideSideMenu = true;

			Messages.Add(new Notification() { Message = Resources.UIMsgs.EnterNewReportName, Title = "EnterNewReportName" });
			Messages.Add(new Notification() { Message = Resources.UIMsgs.NameCannotBeBlank, Title = "NameCannotBeBlank" });


			SavedReportService sr = new SavedReportService(AppSession);
			Report = sr.Load(_reportId);

		}

		public NCReport ReportEngine { get; set; }

		[JsonIgnore()]
		public SqlDataReader ReportData { get; set; }

		public SavedReport Report { get; set; }
		public int VisibleColumns { get; set; }

		[JsonIgnore()]
		public DBConn DB { get; set; }

	
		public void RunReport()
		{
			//setup the saved Report
			if (_reportId != 0)
			{
				//see if the object in the model has been loaded, if not, load it...
				if (null == Report || Report.Id == 0)
				{
					SavedReportService sr = new SavedReportService(AppSession);
					Report = sr.Load(_reportId);
				}

				//load the report engine object
				ReportEngine = new NCReport(AppSession, Report);
			}
			else
			{
				if (_reportKey.Length == 0)
				{
					throw new Exception(ValidationErrors.IdCannotBeFound);
				}

				//get the report engine from the cache
				string json = HttpContext.Current.Session[_reportKey].ToString();

				ReportEngine = JsonHelper.ToObjectAuto<NCReport>(json);

				//the report engine has to be refreshed with live data...
				ReportGroupingService svc = new ReportGroupingService(AppSession);
				// The key has the form "{groupingId}_{guid}", built further down, so key[0] is the
				// grouping id; a GUID string has no underscores.
				string[] key = _reportKey.Split('_');

				var rg = svc.BuildDataSources(Convert.ToInt32(key[0]));
				ReportEngine.EnableProcessing(AppSession, rg);

				//set the report's id into the report engine...
				_reportId = Convert.ToInt32(ReportEngine.Identifier[1]);
				// Identifier[1] of zero means the cached report was never saved, so a new unsaved
				// report is named from its grouping.
				if (_reportId != 0)
				{
					SavedReportService sr = new SavedReportService(AppSession);
					Report = sr.Load(_reportId);
				}
				else
				{
					Report = new SavedReport() { Name = rg.Name + "-" + Resources.MiscLabels.NewReport };
				}

			}


			//now that the report is loaded.. reset the essentials...
			ReportEngine.Identifier[0] = ReportEngine.GetGrouping().Id.ToString();
			// Identifier always ends up as [0] grouping id, [1] report id (0 if unsaved), [2]
			// session key.
			ReportEngine.Identifier[1] = _reportId.ToString();

			if (_reportKey.Length == 0)
			{
				// A key is made only on the saved-report path; a cached report keeps the key it
				// was loaded with.
				_reportKey = $"{ReportEngine.Identifier[0]}_{Guid.NewGuid().ToString()}";
			}

			ReportEngine.Identifier[2] = _reportKey;


			// The connection stays open because ReportData is a live reader; FinishReport closes
			// it.
			DB =  AppSession.GetDBContext();
			ReportData = ReportEngine.RunReport(DB);

			Viewer = new ReportViewer(ReportEngine);
		}


		public ReportViewer Viewer { get; set; }

		/// <summary>
		/// Call after ReportData has been read, since this closes the connection behind it.
		/// </summary>
		public void FinishReport()
		{
			//handle close the connection...
			DBFunc.HandleCloseConnection(DB);

			// History is recorded only for reports that have a saved id.
			if (_reportId != 0)
			{
				SessionHelper.SaveRecordHistory(AppSession,
				RecordTypeEnum.SavedReport, _reportId,
				$"{EnumHelper<RecordTypeEnum>.GetDisplayValue(RecordTypeEnum.SavedReport)} - {Report.Name}");
			}
		}
	}
}
