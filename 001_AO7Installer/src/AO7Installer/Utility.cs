namespace AO7Installer
{
	public static class Utility
	{
		// The database a connection string names: its "Initial Catalog" value, read as FenneNix.DBConn reads it
		// (DBConn connects to master and then switches to this database). Null when the string names none.
		public static string GetDatabaseName(string connectionString)
		{
			foreach (string part in connectionString.Split(';'))
			{
				string[] pair = part.Split('=');
				if (pair[0].Trim() == "Initial Catalog" && pair.Length > 1)
					return pair[1];
			}
			return null;
		}
	}
}
