/*
 * Applies update scripts stored in an Access file to a SQL database. A public run method builds a
 * Jet query that selects UpdateCtrl rows by version window and SaaS flag. CreateReader then loads
 * those rows, sorts them by version, run order and id, and hands each one to RunScript, which
 * splits the script into batches and executes them one at a time. The highest version loaded flows
 * back to the caller, which can record it as Major.Minor.Build in the CompanyPreference table.
 * Errors are collected rather than thrown, in a list that each public run replaces and the private
 * steps append to.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;

namespace FenneNix
{
    public class DatabaseUpdater
    {
        /// <summary>
        /// Optional progress callback, invoked before each script with its 1-based position and the
        /// total count; when left null, no progress is reported.
        /// </summary>
        public System.Action<int, int> ReportCurrentScriptNumber;
        #region Private Properties
        /// <summary>
        /// Path of the Access file, used as the Data Source of the Jet OLE DB connection string
        /// that each run builds.
        /// </summary>
        private string m_UpdateMdbPath { get; set; }

        /// <summary>
        /// Each public run replaces this list, and CreateReader and RunScript append to it, so
        /// those helpers rely on a run having set it first; the same list object is returned to the
        /// caller.
        /// </summary>
        private List<string> ErrorList { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Construct a DatabaseUpdater object, and pass in the file path.
        /// </summary>
        /// <param name="mdbPath"></param>
        public DatabaseUpdater(string mdbPath)
        {
            // The path is not checked here; a bad path only shows up when CreateReader opens the
            // connection, where it is logged as an error.
            m_UpdateMdbPath = mdbPath;
        }

        #endregion

        /// <summary>
        /// Run a range of scripts and log errors.
        /// </summary>
        /// <param name="start">Start update run after this version.</param>
        /// <param name="end">Stop update run at this version.</param>
        /// <param name="aoConnection">A SQL connection string</param>
        /// <returns>List of errors which can be shown in UI.</returns>
        public List<string> RunUpdateRange(Version start, Version end, string aoConnection, bool updateCustVer = false, bool saasOnly = false, bool includeSaasOnly = false)
        {
            ErrorList = new List<string>();
            try
            {
                string queryString = "";
                string mdbConnection = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + m_UpdateMdbPath;

                // saasOnly takes precedence over includeSaasOnly: with saasOnly only rows flagged
                // SaasOnly are taken, with includeSaasOnly rows of both flags are taken, and
                // otherwise only unflagged rows.
                if (saasOnly)
                {
                    // The window excludes start and includes end, compared column by column with
                    // Version.Build standing for Rev; for start 2.1.5 and end 2.3.0, rows 2.1.6
                    // and 2.3.0 are taken but 2.1.5 and 2.3.1 are not.
                    queryString = string.Format("SELECT * FROM UpdateCtrl WHERE (SaasOnly = True) and " +
                                   "(Major > {0} OR (Major = {0} AND Minor > {1}) or (Major = {0} AND Minor = {1} AND Rev > {2})) AND " +
                                   "(Major < {3} OR (Major = {3} AND Minor < {4}) OR (Major = {3} AND Minor = {4} AND Rev <= {5})) " +
                                   "ORDER BY CtrID ", start.Major, start.Minor, start.Build, end.Major, end.Minor, end.Build);
                }
                else if (includeSaasOnly)
                {
                    queryString = string.Format("SELECT * FROM UpdateCtrl WHERE " +
                                                "(Major > {0} OR (Major = {0} AND Minor > {1}) or (Major = {0} AND Minor = {1} AND Rev > {2})) AND " +
                                                "(Major < {3} OR (Major = {3} AND Minor < {4}) OR (Major = {3} AND Minor = {4} AND Rev <= {5})) " +
                                                "ORDER BY CtrID ", start.Major, start.Minor, start.Build, end.Major, end.Minor, end.Build);
                }
                else
                {
                    queryString = string.Format("SELECT * FROM UpdateCtrl WHERE (SaasOnly = False) and " +
                                                "(Major > {0} OR (Major = {0} AND Minor > {1}) or (Major = {0} AND Minor = {1} AND Rev > {2})) AND " +
                                                "(Major < {3} OR (Major = {3} AND Minor < {4}) OR (Major = {3} AND Minor = {4} AND Rev <= {5})) " +
                                                "ORDER BY CtrID ", start.Major, start.Minor, start.Build, end.Major, end.Minor, end.Build);
                }
                //{0}.{1}.{2} (major.minor.rev)
                Version updatedVersion = CreateReader(start, mdbConnection, queryString, aoConnection);

                //Update Version
                if (updateCustVer)
                {
                    // Upsert of the version preference: updates the row if one exists, otherwise
                    // inserts it, storing Major.Minor.Build, for example 2.3.0.
                    var updateString = string.Format(@"    IF (SELECT COUNT (*) FROM   CompanyPreference  WHERE  PreferenceName = 'ELVODEX_Version')<>0  UPDATE CompanyPreference SET PreferenceValue = '{0}.{1}.{2}'  WHERE  PreferenceName = 'ELVODEX_Version'    ELSE   INSERT CompanyPreference (PreferenceName, PreferenceValue)  VALUES ('ELVODEX_Version','{0}.{1}.{2}')", updatedVersion.Major, updatedVersion.Minor, updatedVersion.Build);

                    var dbConn = new DBConn(aoConnection);
                    // The using block disposes the object returned by Connection once the
                    // statement has run.
                    using (dbConn.Connection)
                    {
                        dbConn.ExecNonQuery(updateString);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure here, including the version write, ends the run with this message
                // added after any script errors already collected.
                ErrorList.Add("Failed to run top level of script updater. Error: " + ex.Message);
                return ErrorList;
            }
            return ErrorList;
        }

        /// <summary>
        /// Run all scripts after a version and log errors.
        /// </summary>
        /// <param name="version">Start update run after this version.</param>
        /// <param name="aoConnection">A SQL connection string</param>
        /// <returns>List of errors which can be shown in UI.</returns>
        public List<string> RunUpdate(Version version, string aoConnection, bool includeSaasOnly = false)
        {
            ErrorList = new List<string>();
            try
            {
                string queryString = "";
                string mdbConnection = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + m_UpdateMdbPath;

                // Same selection as RunUpdateRange but with no upper bound: every row newer than
                // version, with or without SaaS-only rows.
                if (includeSaasOnly)
                {
                    queryString = string.Format("SELECT * FROM UpdateCtrl where " +
                        "(Major >  {0} or (Major = {0} AND Minor > {1} ) or (Major = {0} AND Minor = {1} AND Rev > {2})) " +
                        "ORDER BY CtrID ", version.Major, version.Minor, version.Build);

                }
                else
                {
                    queryString = string.Format("SELECT * FROM UpdateCtrl where (SaasOnly = False) and " +
                    "(Major >  {0} or (Major = {0} AND Minor > {1} ) or (Major = {0} AND Minor = {1} AND Rev > {2})) " +
                    "ORDER BY CtrID ", version.Major, version.Minor, version.Build);
                }
                //{0}.{1}.{2} (major.minor.rev)
                Version updatedVersion = CreateReader(version, mdbConnection, queryString, aoConnection);

                //Update Version

                var updateString = string.Format(@"    IF (SELECT COUNT (*) FROM   CompanyPreference  WHERE  PreferenceName = 'ELVODEX_Version')<>0  UPDATE CompanyPreference SET PreferenceValue = '{0}.{1}.{2}'  WHERE  PreferenceName = 'ELVODEX_Version'    ELSE   INSERT CompanyPreference (PreferenceName, PreferenceValue)  VALUES ('ELVODEX_Version','{0}.{1}.{2}')", updatedVersion.Major, updatedVersion.Minor, updatedVersion.Build);

                // Unlike RunUpdateRange, the version preference is always written here, even when
                // nothing matched and the value written is just version again.
                var dbConn = new DBConn(aoConnection);
                using (dbConn.Connection)
                {
                    dbConn.ExecNonQuery(updateString);
                }
            }
            catch (Exception ex)
            {
                ErrorList.Add("Failed to run top level of script updater. Error: " + ex.Message);
                return ErrorList;
            }
            return ErrorList;
        }

        /// <summary>
        /// Take a subset of the access database and process all the scripts.
        /// </summary>
        /// <param name="version">Version is the AO version of the database. Versions will be updated one near a time from this version till current lib version.</param>
        /// <param name="mdbConnection"></param>
        /// <param name="queryString"></param>
        /// <param name="aoConnection"></param>
        /// <returns></returns>
        private Version CreateReader(Version version, string mdbConnection, string queryString, string aoConnection)
        {
            // Starts at the caller's version so it is returned unchanged when the query yields no
            // rows.
            Version updatedVersion = version;
            try
            {
                List<ScriptObject> allObjs = new List<ScriptObject>();
                using (OleDbConnection connection = new OleDbConnection(mdbConnection))
                {
                    connection.Open();
                    OleDbCommand command = new OleDbCommand(queryString, connection);

                    using (OleDbDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Columns are read by position: 0 id, 1 to 3 Major, Minor and Rev, 4
                            // script, 6 file, 7 run order; the int casts throw if those values are
                            // not Int32, which aborts the whole step through the catch below.
                            Version sowVersion = new Version((int)reader[1], (int)reader[2], (int)reader[3]);
                            // Tracks the highest row version; for rows 2.1.6 and 2.3.0 it ends at
                            // 2.3.0 whichever order they arrive in.
                            if (sowVersion > updatedVersion)
                            {
                                updatedVersion = sowVersion;
                            }
                            allObjs.Add(new ScriptObject(reader[0].ToString(), sowVersion, reader[4].ToString(), reader[6].ToString(), (int)reader[7]));
                        }
                    }

                    var dbConn = new DBConn(aoConnection);
                    //go through and ignore any errors. The database scripts are set up to check
                    //  if the intended change has already been made. We don't need to know about the change already being in place.
                    dbConn.IgnoreHandleError = true;

                    // Used only for progress; current counts from 1, so three scripts report
                    // (1,3), (2,3) and (3,3).
                    int total = allObjs.Count;
                    int current = 1;



                    using (dbConn.Connection)
                    {
                        // This in-memory sort replaces the query's CtrID order: zero-padded
                        // version text first, then RunOrder, then Id compared as text.
                        foreach (var x in allObjs.OrderBy(x => x.GetVersionSimple()).ThenBy(x => x.RunOrder).ThenBy(x => x.Id))
                        {
                            if(ReportCurrentScriptNumber != null)
                            {
                                ReportCurrentScriptNumber(current, total);
                            }
                            
                            // RunScript logs its own batch failures, so one bad script does not
                            // stop the scripts after it.
                            RunScript(x, dbConn);
                            current++;
                        }
                    }

                }


            }
            catch (Exception ex)
            {
                // Reached for failures outside the per-batch handling, such as opening the Access
                // file or a bad column cast; the version is reset so the caller records the
                // starting version.
                ErrorList.Add("Error during middle step: " + ex.Message);
                updatedVersion = version;
            }
            return updatedVersion;
        }

        private void RunScript(ScriptObject scriptRow, DBConn dbConn)
        {
            string currentScript = "";
            //Access does this
            string[] splitScript = scriptRow.Script.Split(new string[] { "\rgo", "\ngo", "\rGo", "\nGo", "\rGO", "\nGO" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var q in splitScript)
            {
                currentScript = q;
                if (currentScript != "")
                {
                    try
                    {
                        dbConn.ExecNonQuery(currentScript);
                    }
                    catch (Exception ex)
                    {
                        // A failed batch adds a line with the script's version, id and file, and
                        // the loop goes on to the next batch of the same script.
                        ErrorList.Add(string.Format("Script Error: {0}, {1}, {2}: {3}", scriptRow.Version.ToString(), scriptRow.Id, scriptRow.File, ex.Message));
                    }
                }
            }

        }

        /// <summary>
        /// Holds one UpdateCtrl row in memory so the rows can be sorted after the reader has
        /// closed.
        /// </summary>
        private class ScriptObject
        {
            //U.Id,U.Major, U.Minor, U.Rev, P.Script
            public ScriptObject(string Ids, Version version, string Scripts, string Files, int runOrder)
            {
                Id = Ids;
                Version = version;
                Script = Scripts;
                File = Files;
                RunOrder = runOrder;
            }

            public string Id { get; set; }
            public string Script { get; set; }
            public String File { get; set; }
            public int RunOrder { get; set; }
            public Version Version { get; set; }

            public string GetVersionSimple()
            {
                // Builds a 12-digit key of four zero-padded three-digit parts, so text order
                // matches version order while each part stays below 1000; 1.2.10 gives
                // 001002010000 and 1.2.9 gives 001002009000. Rows are built from three parts, so
                // Revision is -1 and is written as 000.
                return string.Format("{0}{1}{2}{3}", Version.Major.ToString("000"), Version.Minor.ToString("000"), Version.Build.ToString("000"), Version.Revision < 0 ? 0.ToString("000") : Version.Revision.ToString("000"));
            }
        }
    }
}
