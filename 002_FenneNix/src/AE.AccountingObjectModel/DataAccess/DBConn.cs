/*
 * Wraps one SQL Server connection whose connection string is rewritten at construction to point at
 * master, while the real catalog name is kept and switched to with a USE statement each time the
 * closed connection is opened. Every query helper calls OpenConnection first, so the connection
 * opens lazily and stays open until CloseConnection or Dispose. Each helper also attaches the
 * current transaction if StartTransaction has set one. Failures in ExecNonQuery, ExecScalar and
 * ExecReader go to HandleError, which logs most errors with a random reference code and throws a
 * UIException; when IgnoreHandleError is set, the original exception is rethrown instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Data.SqlClient;
using System.Configuration;
using System.Data;

namespace FenneNix
{
    public class DBConn : IDisposable
    {
        #region member variables

        /// <summary>
        /// Single connection reused by every call; commands created from it share its session, so
        /// the USE switch and any transaction persist across calls while it stays open.
        /// </summary>
        private SqlConnection _conn;
        /// <summary>
        /// Set by StartTransaction and cleared after commit or rollback; while set, every command
        /// helper enlists in it.
        /// </summary>
        private SqlTransaction _transaction;
        /// <summary>
        /// Rewritten string that points at master, reapplied by OpenConnection whenever the
        /// connection's own string is empty.
        /// </summary>
        private string _connString;
        /// <summary>
        /// Catalog name taken from the caller's Initial Catalog value; stays null when the string
        /// has no such key.
        /// </summary>
        private string _dbname;

        // This value is required because some sql statements need to fail silently without an exception or a logged message.
        public bool IgnoreHandleError;

        #endregion

        #region member functions

        #region Constructors and Parsing

        /// <summary>
        /// Reads the connection string named DatabaseConnection from application configuration; a
        /// missing entry yields a null settings object, so this line throws NullReferenceException
        /// before any connection exists.
        /// </summary>
        public DBConn()
        {            
            _connString = ParseConnectionString(ConfigurationManager.ConnectionStrings["DatabaseConnection"].ConnectionString);
            _conn = new SqlConnection();
            _conn.ConnectionString = _connString;
        }

        /// <summary>
        /// Same master rewriting as the parameterless constructor, applied to a caller-supplied
        /// string.
        /// </summary>
        public DBConn(string connectionString)
        {
            _connString = ParseConnectionString(connectionString);
            _conn = new SqlConnection(_connString);
        }

        /// <summary>
        /// Splits on ';' and then on '=', and swaps only the value whose key trims to exactly
        /// Initial Catalog; all other parts pass through untouched. Example: Data Source=s;Initial
        /// Catalog=Books;Integrated Security=True becomes Data Source=s;Initial
        /// Catalog=master;Integrated Security=True, with _dbname set to Books. A key spelled
        /// differently, such as Database, is not rewritten.
        /// </summary>
        private string ParseConnectionString(string connectionString)
        {
            // Create list of database connection parameters
            string[] connstrings = connectionString.Split(';');
            List<string> connlist = new List<string>();

            // Edit the connection string before passing it along
            foreach (string str in connstrings)
            {
                string[] connval = str.Split('=');

                // Replace database name with the master database
                if (connval[0].Trim() == "Initial Catalog")
                {
                    this._dbname = connval[1];
                    connval[1] = "master";
                    connlist.Add(String.Join("=", connval));
                }
                // Grab all other parameters
                else
                {
                    connlist.Add(str);
                }
            }
            return String.Join(";", connlist);
        }

        /// <summary>
        /// Only a Closed connection is opened; an already open one is left as is, so the USE
        /// statement runs once per open rather than once per command.
        /// </summary>
        public void OpenConnection()
        {
            // Restores the stored string if the SqlConnection's own string has been emptied.
            if (this._conn.ConnectionString == null || this._conn.ConnectionString.Length == 0)
            {
                this._conn.ConnectionString = this._connString;
            }

            if (this._conn.State == System.Data.ConnectionState.Closed)
            {
                this._conn.Open();

                // The connection is open to the master database instead of the true database after applying a new connection string.
                SqlCommand switchdb = this._conn.CreateCommand();
                switchdb.CommandType = CommandType.Text;
                // Doubling ']' escapes the name inside the bracket-quoted identifier, so a catalog
                // called a]b produces USE [a]]b];.
                switchdb.CommandText = string.Format("USE [{0}];", this._dbname == null ? null : this._dbname.Replace("]", "]]"));
                switchdb.Connection = this._conn;
                switchdb.ExecuteNonQuery();
            }
        }

        #endregion

        #region Transaction work

        public SqlTransaction Transaction
        {
            get { return _transaction; }
        }

        /// <summary>
        /// Must be followed by CommitTransaction or RollBackTransaction; until then every command
        /// helper runs inside this transaction.
        /// </summary>
        public void StartTransaction()
        {
            // Opens connection because opening one is a pre-requisite to begin a transaction.
            OpenConnection();
            _transaction = _conn.BeginTransaction();
        }

        public bool HasTransaction
        {
            get { return (this.Transaction != null); }
        }

        /// <summary>
        /// Does nothing without an active transaction. Clearing the field afterwards makes later
        /// commands run outside any transaction while the connection stays open.
        /// </summary>
        public void CommitTransaction()
        {
            // Committing a transaction is independent of the database connection.
            if (_transaction != null)
            {
                _transaction.Commit();
                _transaction = null;
            }
        }

        /// <summary>
        /// Same pattern as CommitTransaction: a no-op when none is active, then the field is
        /// cleared so HasTransaction turns false.
        /// </summary>
        public void RollBackTransaction()
        {
            if (_transaction != null)
            {
                _transaction.Rollback();
                _transaction = null;
            }
        }

        #endregion

        #region Connection control

        // The connection will be open on demand and closed on demand.

        public SqlConnection Connection
        {
            // Each read opens the connection and switches to the real catalog if it is closed, so
            // callers always get a ready connection; InternalConnection returns it without
            // opening.
            get
            {
                OpenConnection();
                return _conn;
            }
        }

        /// <summary>
        /// Closing drops the session, so the next OpenConnection repeats the USE switch. Always
        /// returns true.
        /// </summary>
        public bool CloseConnection()
        {
            if (_conn.State != ConnectionState.Closed)
            {
                _conn.Close();
            }
            return true;
        }

        #endregion

        #region Query calls

        // These functions help to execute a query using system.data.client.
        public DataSet GetDataSet(string sql)
        {
            // Errors here are not routed through HandleError; they propagate as thrown. Because
            // the connection is already open, Fill leaves it open afterwards.
            this.OpenConnection();
            DataSet ds = new DataSet();
            SqlDataAdapter da = new SqlDataAdapter();
            SqlCommand myCommand = _conn.CreateCommand();

            myCommand.Connection = _conn;

            if (this.Transaction != null) { myCommand.Transaction = this.Transaction; }

            myCommand.CommandType = CommandType.Text;
            myCommand.CommandText = sql;

            da.SelectCommand = myCommand;
            da.Fill(ds);

            return ds;
        }

        /// <summary>
        /// Returns the affected row count. On failure, HandleError throws a UIException; with
        /// IgnoreHandleError set, the original exception is rethrown without logging.
        /// </summary>
        public int ExecNonQuery(string sql)
        {
            OpenConnection();
            SqlCommand myCommand = _conn.CreateCommand();
            myCommand.CommandType = CommandType.Text;
            myCommand.CommandText = sql;
            myCommand.Connection = this._conn;
            if (this.Transaction != null) { myCommand.Transaction = this.Transaction; }
            try
            {
                return myCommand.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                if (!IgnoreHandleError)
                {
                    return HandleError(e, sql, "ExecNonQuery");
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Same as ExecNonQuery but sets CommandTimeout in seconds, where 0 means no limit; the log
        /// labels failures ExecNonQuery_timeout.
        /// </summary>
        public int ExecNonQuery(string sql, int timeout)
        {
            OpenConnection();
            SqlCommand myCommand = _conn.CreateCommand();
            myCommand.CommandType = CommandType.Text;
            myCommand.CommandText = sql;
            myCommand.CommandTimeout = timeout;
            myCommand.Connection = this._conn;
            if (this.Transaction != null) { myCommand.Transaction = this.Transaction; }
            try
            {
                return myCommand.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                if (!IgnoreHandleError)
                {
                    return HandleError(e, sql, "ExecNonQuery_timeout");
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns the first column of the first row: null when there are no rows, and DBNull.Value
        /// when that column is NULL.
        /// </summary>
        public object ExecScalar(string sql)
        {
            SqlCommand myCommand = _conn.CreateCommand();
            myCommand.CommandType = CommandType.Text;
            myCommand.CommandText = sql;

            OpenConnection();
            myCommand.Connection = this._conn;
            if (this.Transaction != null) { myCommand.Transaction = this.Transaction; }
            try
            {
                return myCommand.ExecuteScalar();
            }
            catch (Exception e)
            {
                if (!IgnoreHandleError)
                {
                    return HandleError(e, sql, "ExecScalar");
                }
                else
                {
                    throw;
                }
            }
        }

        public string ExecScalarString(string sql)
        {
            // Both null and DBNull end up as an empty string, because DBNull.ToString returns an
            // empty string.
            object result = this.ExecScalar(sql);

            if (result == null) { return string.Empty; }

            return result.ToString();
        }

        /// <summary>
        /// The returned reader keeps the connection busy until the caller closes it; other commands
        /// on this connection must wait for that unless the connection string enables multiple
        /// active result sets.
        /// </summary>
        public SqlDataReader ExecReader(string sql)
        {
            OpenConnection();
            SqlCommand myCommand = _conn.CreateCommand();
            myCommand.CommandType = CommandType.Text;
            myCommand.CommandText = sql;
            if (this.Transaction != null) { myCommand.Transaction = this.Transaction; }
            try
            {
                return myCommand.ExecuteReader();
            }
            catch (Exception e)
            {
                if (!IgnoreHandleError)
                {
                    // HandleError always throws, so the failure reaches the caller as a
                    // UIException.
                    HandleError(e, sql, "ExecReader");
                    return null;
                }
                else
                {
                    throw;
                }
            }
        }

        #endregion

        #region Logging

        /// <summary>
        /// Builds a message, optionally logs, then always throws UIException; the int return type
        /// only lets callers write return HandleError(...). A random number from 0 to 999999 goes
        /// into both the user message and the log entry, so a reported error can be matched to the
        /// logged SQL.
        /// </summary>
        private int HandleError(Exception ex, string sql, string method)
        {
            var rand = new Random();
            int code = rand.Next(0, 1000000);

            // http://support.microsoft.com/kb/304272
            string message = string.Format(Resources.ValidationErrors.CriticalError, code);
            bool log = true;

            if (ex is SqlException)
            {
                // https://msdn.microsoft.com/en-us/library/system.data.sqlclient.sqlerrorcollection.item(v=vs.110).aspx
                SqlException sqlex = (SqlException)ex;

                if (sqlex.Errors.Count > 0)
                {
                    // Only the first error in the collection decides the message. The listed
                    // numbers get specific resource messages and skip logging; any other number,
                    // or a non-SQL exception, keeps the generic message and is logged.
                    switch (sqlex.Errors[0].Number)
                    {
                        case 2627:
                        case 2601:
                            message = Resources.ValidationErrors.DuplicateItem;
                            log = false;
                            break;
                        case 8152:
                            message = Resources.ValidationErrors.SQLTruncatedError;
                            log = false;
                            break;
                        case 547:
                            message = Resources.ValidationErrors.DeleteForeignKeyViolation;
                            log = false;
                            break;
                    }
                }
            }

            if (log)
            {
                // The log entry holds the code, catalog name, full SQL text, the calling method's
                // label and the exception message.
                string err = string.Format("Code: {0}", code) + Environment.NewLine +
                    string.Format("DB: {0}", _dbname) + Environment.NewLine +
                    string.Format("Sql: {0}", sql) + Environment.NewLine +
                    string.Format("Method: {0}", method) + Environment.NewLine +
                    string.Format("Err: {0}", ex.Message);

                Loggers.ApplicationLogger.Error(err);
            }

            throw new UIException(message);
        }

        #endregion

        #region utilities

        /// <summary>
        /// Returns the connection as is, without opening it or switching database, unlike
        /// Connection.
        /// </summary>
        internal SqlConnection InternalConnection
        {
            get
            {
                return _conn;
            }
        }

        // System.Data.SqlClient.SqlConnection implements the IDisposable interface.
        public void Dispose()
        {
            // Closes before disposing; an active transaction is not committed here.
            if (_conn != null)
            {
                _conn.Close();
                _conn.Dispose();
            }
        }

        #endregion
        #endregion
    }
}
