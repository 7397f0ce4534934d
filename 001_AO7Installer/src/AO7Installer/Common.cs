/*
 * Backs up the SQL Server database named in a connection string to a .bak file under
 * C:\SQL\AOBackup, picking a name that leaves earlier backups in place.
 */
using System;
using System.IO;
using FenneNix;

namespace AO7Installer
{
	public static class Common
    {
		public static void BackupDatabase(string connectionString)
        {
			string sql;
			FenneNix.DBConn db;
			string backupDrive = "C:\\SQL";
			string backupFolder = Path.Combine(backupDrive, "AOBackup");
			string backupFile;
			int index = 1;

			if (!Directory.Exists(backupDrive))
            {
				Directory.CreateDirectory(backupDrive);
            }

			Directory.CreateDirectory(backupFolder);

			backupFile = Path.Combine(backupFolder, "AODatabaseBackup.bak");

			// Tries AODatabaseBackup.bak, then _1, _2 and so on; with the first two present, the
			// backup goes to AODatabaseBackup_2.bak.
			while (File.Exists(backupFile))
            {
				backupFile = Path.Combine(backupFolder, "AODatabaseBackup_" + index + ".bak");
				index++;
            }

			// Run the backup query.
			string databaseName = (Utility.GetDatabaseName(connectionString) ?? string.Empty).Replace("]", "]]");
			// Doubling ] and ' keeps the database name and path literal inside the T-SQL
			// delimiters.
			sql = string.Format("BACKUP DATABASE [{0}] TO DISK='{1}'", databaseName, backupFile.Replace("'", "''"));

			db = new DBConn(connectionString);

			using (db.Connection)
            {
				db.OpenConnection();
				db.ExecNonQuery(sql);
            }
        }
    }
}
