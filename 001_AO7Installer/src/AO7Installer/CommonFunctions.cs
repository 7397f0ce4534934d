/*
 * Looks for an update database file named UpdateELVODEX.mdb beside the running executable, hands
 * it to a DatabaseUpdater and runs its scripts against the given connection string. When asked, a
 * range run from version 0.0.0 up to the target version goes first, and its error strings are
 * merged with those of the main run into one list. Each error is then matched against known SQL
 * Server messages about objects that already exist or are already missing. Matched errors are only
 * counted and the rest are logged in full. The outcome is reported through the callbacks and the
 * returned flag.
 */
using FenneNix;
using ZALVARIA;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace AO7Installer
{
	public static class CommonFunctions
	{
		/// <summary>
		/// Returns true after calling successCallback whenever the file is found and the runs
		/// finish, even if scripts reported errors. Returns false when the file is missing or
		/// anything throws.
		/// </summary>
		public static bool ScriptUpdater(Logger logger, Version m_Version, string connectionString, Action successCallback, Action<int, int> updateCallback, Action<Exception> errorCallback, bool runOldSaasScripts = false)
		{
			try
			{
				String updateFile = Directory.GetFiles(Path.GetDirectoryName(Application.ExecutablePath), "UpdateELVODEX.mdb").FirstOrDefault();

				if (updateFile != null)
				{
					DatabaseUpdater m_Util = new DatabaseUpdater(updateFile);

					// The property is set only when a callback is supplied, so a null
					// updateCallback leaves it untouched.
					if (updateCallback != null)
						m_Util.ReportCurrentScriptNumber = updateCallback;

					List<String> errors = new List<string>();

					// Because this runs first, the range run's errors come first in the merged
					// list.
					if (runOldSaasScripts)
					{
						List<String> oldSaasScriptsErrors = m_Util.RunUpdateRange(new Version(0, 0, 0), m_Version, connectionString, false, true, false);
						errors.AddRange(oldSaasScriptsErrors);
					}

					List<String> scriptErrors = m_Util.RunUpdate(m_Version, connectionString, false);
					errors.AddRange(scriptErrors);

					Boolean reportErrors = true;

					logger.LogLine(String.Format("Script updater finished with {0} error(s)", errors.Count));

					Int32 objExists = 0;
					Int32 colDuplicated = 0;
					Int32 keyInsertDup = 0;
					Int32 defConstraintExists = 0;
					Int32 objDontExists = 0;

					// The first matching test wins, so each error adds to at most one counter.
					// Most tests need both phrases and are case-sensitive, while the drop column
					// and drop table tests lower-case the text first.
					foreach (String error in errors)
					{
						if (reportErrors)
						{
							if (error.Contains("There is already an object named") && error.Contains("in the database"))
								objExists++;
							else if (error.Contains("Column names in each table must be unique") && error.Contains("is specified more than once"))
								colDuplicated++;
							else if (error.Contains("Violation of PRIMARY KEY constraint") && error.Contains("Cannot insert duplicate key in object"))
								keyInsertDup++;
							else if (error.Contains("Violation of UNIQUE KEY constraint") && error.Contains("Cannot insert duplicate key in object"))
								keyInsertDup++;
							else if (error.Contains("Column already has a DEFAULT bound to it"))
								defConstraintExists++;
							else if (error.Contains("Cannot drop the procedure") && error.Contains("because it does not exist or you do not have permission"))
								objDontExists++;
							else if (error.Contains("is not a constraint"))
								objDontExists++;
							else if (error.Contains("Cannot drop the trigger") && error.Contains("because it does not exist"))
								objDontExists++;
							else if (error.Contains("Cannot drop the index") && error.Contains("because it does not exist"))
								objDontExists++;
							else if (error.Contains("Cannot drop the statistics") && error.Contains("because it does not exist"))
								objDontExists++;
							else if (error.Contains("an index or statistics with name") && error.Contains("already exists on table"))
							{
								objExists++;
							}
							else if (error.ToLower().Contains("alter table drop column failed because column") && error.ToLower().Contains("does not exist in table"))
								objDontExists++;
							else if (error.ToLower().Contains("cannot drop the table") && error.ToLower().Contains("because it does not exist"))
								objDontExists++;
							else
								logger.LogLine("\t" + error);
						}
						else
							logger.LogLine("\t" + error);
					}

					// A summary line is written only for counters above zero.
					if (objExists > 0)
					{
						logger.LogLine(String.Format("{0} Scripts tried to create objects that already exists", objExists));
					}
					if (colDuplicated > 0)
					{
						logger.LogLine(String.Format("{0} Scripts tried to add a column that already exists", colDuplicated));
					}
					if (keyInsertDup > 0)
					{
						logger.LogLine(String.Format("{0} Scripts tried to insert a primary or unique key that already exists", keyInsertDup));
					}
					if (defConstraintExists > 0)
					{
						logger.LogLine(String.Format("{0} Scripts tried to create a default constraint that already exists", defConstraintExists));
					}
					if (objDontExists > 0)
					{
						logger.LogLine(String.Format("{0} Scripts tried to drop a procedure, column, table, constraint, index, statistic or trigger that doesn't exist", objDontExists));
					}

					// For example, 10 errors with 3 already-existing objects and 2 missing objects
					// leave 10 - 5 = 5 needing attention.
					logger.LogLine(string.Format("{0} Script errors require attention", errors.Count - (objExists + colDuplicated + keyInsertDup + defConstraintExists + objDontExists)));

					// An exception thrown inside successCallback lands in the catch below, so
					// errorCallback runs and false is returned.
					successCallback();

					return true;
				}
				else
				{
					// This path only logs, so errorCallback is not called when the file is
					// missing.
					logger.LogLine("Unable to find the mdb file at path: " + Path.GetDirectoryName(Application.ExecutablePath));
				}
			}
			catch (Exception ex)
			{
				// Any exception from the file search, the updater or the callbacks is passed here
				// instead of propagating, and the method then returns false.
				errorCallback(ex);
			}

			return false;
		}
	}
}
