/*
 * A generic data service for entity type T that turns a table name, an id column and filter, sort
 * and paging objects into SQL text and runs it through a DBConn. Filters are resolved against a
 * fresh T by PopulateFilterFieldNames and rendered by FilterField.BuildFilter into WHERE fragments
 * joined with AND. The list methods append DefaultFilters to these fragments. SqlParameters is
 * shared state that each query-building method resets before it collects parameters. DB is either
 * shared by a caller through ShareConnection or fetched from AppSession when null, and most
 * methods close it through DBFunc.HandleCloseConnection when they finish.
 */
using static FenneNix.Loggers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace FenneNix
{
	public partial class DataServiceAttributes<T> where T : new()
	{
		string _tablename;
		string _IdCol;
		RecordTypeEnum _recordType;

		List<CustomFieldDefinition> _custFieldSchema;
		[System.Web.Script.Serialization.ScriptIgnore]
		public SessionInfo AppSession { get; set; }
		bool _isAutoNumber = true;
		/// <summary>
		/// SaveMode is copied from the session once, here, so later session changes do not reach
		/// this instance. Synced record types start with a hidden default filter that keeps only
		/// rows whose IntegrationRef.IsSynced is not 0.
		/// </summary>
		public DataServiceAttributes(SessionInfo session, string tableName, string idCol, RecordTypeEnum recordType, bool isAutoNumber = true, bool processAlerts = false)
		{
			_tablename = tableName;
			ProcessAlerts = processAlerts;
			_IdCol = idCol;
			AppSession = session;
			_isAutoNumber = isAutoNumber;
			_recordType = recordType;
			SaveMode = AppSession.SaveMode;
			if (DataServiceHelper.IsSyncedEntity(RecordType) && DefaultFilters == null)
			{
				DefaultFilters = new List<FilterField>();
				DefaultFilters.Add(new FilterField() { PropertyName = "IntegrationRef.IsSynced", FilterValueArray = "0", Operator = FilterOpEnum.ncNotEqualTo, IsHidden = true });
			}
		}

		public List<FenneNix.FilterField> DefaultFilters { get; set; }
		public bool IgnoreDataConversion { get; set; }
		/// <summary>Run the user's alerts (AlertService) after each insert and update of this service.</summary>
		public bool ProcessAlerts { get; set; }

		List<SQLParameterInfo> SqlParameters { get; set; }


		/// <summary>
		/// With DefaultFilters null, List(), List(filters, ...) and PagedList add no default
		/// conditions.
		/// </summary>
		public void DisableDefaultFilters()
		{
			DefaultFilters = null;
		}

		public RecordTypeEnum RecordType
		{
			get { return _recordType; }
		}

		public SaveModeEnum SaveMode { get; set; }
		internal DBConn DB { get; set; }
		/// <summary>
		/// Passing null closes the current connection before dropping it. A non-null connection
		/// replaces DB without closing the previous one, and later methods reuse it because they
		/// fetch a new context only when DB is null.
		/// </summary>
		public void ShareConnection(DBConn _db)
		{
			if (_db == null)
			{
				DBFunc.HandleCloseConnection(DB);
			}
			DB = _db;
		}


		public string[] ExcludeProperties { get; set; }
		/// <summary>
		/// The argument names the properties to keep, and every other property of T not marked
		/// NCExcludeFromSave is stored as excluded. Example: with properties A, B and C, C marked,
		/// and includedProperties {A}, ExcludeProperties becomes {B}.
		/// </summary>
		public void SetExcludeProperties(string[] includedProperties)
		{

			T types = new T();
			var props = types.GetType().GetProperties(ReflectionHelper.GetFlags());
			var propNames = props.Where(p => p.GetCustomAttributes(typeof(NCExcludeFromSave), true).Count() == 0).Where(p => !((from x in includedProperties select x).Contains(p.Name))).Select(p => p.Name);

			ExcludeProperties = propNames.ToArray();
		}
		public virtual string TableName
		{
			get {
				return _tablename;
			}
		}

		public virtual string IdCol
		{
			get
			{
				return _IdCol;
			}
		}

		public virtual T Load(int id)
		{
			// The id condition is qualified with the bracketed table name and then passed through
			// GetDefaultFilterSQL before the string overload of Load runs.
			string filterStr = " WHERE [" + TableName + "]." + IdCol + "=" + id;
			filterStr = GetDefaultFilterSQL(filterStr);
			return Load(filterStr);

		}
		/// <summary>
		/// Returns false when T has no property named IsDefault or IsPrimary. The NCColumn name is
		/// used instead of the property name when the attribute is present. A null scalar converts
		/// to false.
		/// </summary>
		public virtual bool GetIsDefaultOrPrimary(int id, int parentId = 0)
		{
			var types = new T();
			var types1 = types.GetType().GetProperties(ReflectionHelper.GetFlags()).Where(p => p.Name == "IsDefault" || p.Name=="IsPrimary");
			if (types1.Count() == 0) return false;
			var prop = types1.First();
			var colName = prop.Name;
			var propInfo = (NCColumn)prop.GetCustomAttributes(typeof(NCColumn), true).FirstOrDefault();
			if (propInfo != null) colName = propInfo.Name;
			// DB is replaced with a fresh context here, and the using block disposes that
			// connection when the query ends.
			DB = AppSession.GetDBContext();
			using (DB.Connection)
			{
				return Convert.ToBoolean(DB.ExecScalar(string.Format("select top 1 {0} from {1} where {2}={3}", colName, TableName, IdCol, id)));
			}
		}
		/// <summary>
		/// DefaultFilters are not added on this path. SqlParameters is reset so that BuildFilter
		/// collects only this query's parameters.
		/// </summary>
		public virtual T Load(List<FilterField> filters)
		{
			PopulateFilterFieldNames(filters, new T());

			string filterStr = "";
			SqlParameters = new List<SQLParameterInfo>();
			foreach (FilterField rFilter in filters)
			{

				if (filterStr.Length == 0)
				{
					filterStr += " WHERE ";
				}
				else
				{
					filterStr += " AND ";
				}
				filterStr += rFilter.BuildFilter(false, AppSession, SqlParameters);
			}

			return Load(filterStr);
		}
		/// <summary>
		/// Default filters here are built with the two-argument BuildFilter, so no parameter list
		/// is collected for them.
		/// </summary>
		public virtual List<T> List()
		{
			string loadWhere = BuildLoadSQL(new T());
			string defaultFilters = "";
			if (DefaultFilters != null)
			{
				PopulateFilterFieldNames(DefaultFilters, new T());
				foreach (FilterField rFilter in DefaultFilters)
				{
					if (defaultFilters.Length == 0)
					{
						defaultFilters += " WHERE ";
					}
					else
					{
						defaultFilters += " AND ";
					}
					defaultFilters += rFilter.BuildFilter(false, AppSession);
				}
			}
			return List(loadWhere + defaultFilters);
		}

		/// <summary>
		/// The caller passes the bare condition without the WHERE keyword, and no default filters
		/// are applied.
		/// </summary>
		public virtual List<T> ListWhere(string where)
		{
			string loadWhere = BuildLoadSQL(new T());
			return List(loadWhere + " WHERE " + where);
		}

		/// <summary>
		/// Every result set the procedure returns is filled into the DataSet. Failures are logged
		/// and rethrown with their stack intact.
		/// </summary>
		public DataSet ExecuteStoredProcedure(string procedureName, List<SqlParameter> parameterCollection)
		{
			try
			{
				DataSet dataSet = new DataSet();
				DBConn dbContext = AppSession.GetDBContext();
				using (SqlCommand cmd = new SqlCommand(procedureName, dbContext.Connection))
				{
					cmd.CommandType = CommandType.StoredProcedure;
					// add params to collection
					if (parameterCollection != null && parameterCollection.Any())
					{
						foreach (SqlParameter param in parameterCollection)
						{
							cmd.Parameters.Add(param);
						}
					}

					using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
					{
						// read data reader into a dataset
						adapter.Fill(dataSet);
					}
				}
				return dataSet;
			}
			catch (Exception ex)
			{
				Loggers.ApplicationLogger.Error(ex, ex.Message);
				throw;
			}
		}
		/// <summary>
		/// Paging happens in one batch. First, the ids of all matching rows are inserted in sort
		/// order into a table variable whose IDENTITY column numbers them 1..n. The batch then
		/// returns the total count as the first result set and the requested page of rows as the
		/// second.
		/// </summary>
		public virtual List<T> PagedList(Filter filter, Sort sort, Paging paging)
		{

			RunPreProcessingRoutines();

			var types = new T();
			string IdColAlias = IdCol;
			// These two tables are keyed for paging by AddCntr instead of IdCol.
			if (TableName == "tblAddresses" || TableName == "tblVendorAddresses")
			{//special case use alias
				IdColAlias = "AddCntr";
			}
			bool hasTranType = false;
			string tranTypeCol = string.Empty;
			// For these record types, T must declare a TranType property or GetProperty returns
			// null and the next call throws. The TranType column is stored beside the id so the
			// page join matches on both.
			if (RecordType == RecordTypeEnum.ShipDocBase || RecordType == RecordTypeEnum.ReceiverBase)
			{
				object tinProp = types.GetType().GetProperty("TranType").GetCustomAttributes(typeof(NCColumn), true).FirstOrDefault();
				if (tinProp != null)
				{
					tranTypeCol = ((NCColumn)tinProp).Name;
					hasTranType = true;
				}
			}
			
			string sql = "SET NOCOUNT ON\r\n";
			sql += "DECLARE @RecsPerPage int, @Page int, @FirstRec int, @LastRec int\r\n";
			sql += "SET @Page =" + paging.PageNumber + "\r\n";
			sql += "SET @RecsPerPage =" + paging.RecordsPerPage + "\r\n";
			if (hasTranType)
			{
				sql += " DECLARE @TempTable table (ID bigint IDENTITY, TableId bigint, TranType smallint)\r\n";
				sql += "INSERT INTO @TempTable (TableId, TranType)\r\n";
				sql += "SELECT [" + TableName + "]." + IdColAlias + ",[" + TableName + "]." + tranTypeCol;
			}
			else
			{
				sql += " DECLARE @TempTable table (ID bigint IDENTITY, TableId bigint)\r\n";
				sql += "INSERT INTO @TempTable (TableId)\r\n";
				sql += "SELECT [" + TableName + "]." + IdColAlias;
			}
			sql += BuildFromSQL(new T());
			// The defaults are appended to the caller's own filter list, after the caller's
			// filters. The FilterLogic branch depends on this order.
			if (DefaultFilters != null)
			{
				filter.Fields.AddRange(DefaultFilters);
			}
			PopulateFilterFieldNames(filter.Fields, new T());

			var filterStrings = new List<string>();
			string whereClause = "";
			SqlParameters = new List<SQLParameterInfo>();
			foreach (FilterField rFilter in filter.Fields)
			{

				if (whereClause.Length == 0)
				{
					whereClause += " WHERE ";
				}
				else
				{
					whereClause += " AND ";
				}
				string newFilter = rFilter.BuildFilter(false, AppSession, SqlParameters);
				whereClause += newFilter;
				filterStrings.Add(newFilter);

			}
			// Whatever BuildParameters returns is placed ahead of the entire batch, and then the
			// list is cleared.
			string parameters = BuildParameters();
			if (!string.IsNullOrEmpty(parameters))
			{
				sql = parameters + Environment.NewLine + sql;
			}
			SqlParameters.Clear();

			if (whereClause.Length != 0)
			{
				//filter logic can come from the where clause ma be less tha the actual number of where filter values
				//due to value property filters, missing columns and other issues
				//so need to check that it's not null or empty
				if (!string.IsNullOrEmpty(filter.FilterLogic))
				{
					// FilterLogic is a format string whose {n} placeholders index filterStrings in
					// order. For example, "{0} OR {1}" with fragments a and b gives WHERE (a OR
					// b). The last DefaultFilters.Count fragments, which are the defaults, are
					// then ANDed on after it.
					whereClause = " WHERE (" + string.Format(filter.FilterLogic, filterStrings.ToArray()) + ")";
					if (DefaultFilters != null)
					{
						foreach (string defaultFilter in filterStrings.Skip(filterStrings.Count - DefaultFilters.Count))
						{
							whereClause += " AND " + defaultFilter;
						}
					}
				}
				sql += whereClause + "\r\n";
			}

			PopulateSortFieldNames(sort.Fields, new T());

			string sortClause = "";
			foreach (SortField rFilter in sort.Fields)
			{
				if (sortClause.Length != 0)
				{
					sortClause += " , ";
				}
				// The table prefix is used only when TableName is set, and Direction is written by
				// its enum name.
				sortClause += (string.IsNullOrEmpty(rFilter.TableName)?" ":rFilter.TableName+".") + rFilter.FieldName + " " + rFilter.Direction.ToString();
			}
			if (sortClause.Length != 0)
			{
				sql += " ORDER BY " + sortClause + "\r\n";
			}
			// Example: page 3 at 20 per page gives FirstRec 40 and LastRec 61, so the strict
			// comparisons below select numbered rows 41 through 60.
			sql += "SET @FirstRec = (@Page - 1) * @RecsPerPage\r\n";
			sql += "SET @LastRec = (@Page * @RecsPerPage + 1)\r\n";
			sql += " SELECT count (*) as TotalRecords FROM @TempTable \r\n";

			sql += BuildLoadSQL(new T());
			if (hasTranType)
			{
				sql += " INNER JOIN @TempTable T ON T.TableId =[" + TableName + "]." + IdColAlias + " AND T.TranType =[" + TableName + "]." + tranTypeCol;
			}
			else
			{
				sql += " INNER JOIN @TempTable T ON T.TableId =[" + TableName + "]." + IdColAlias ;
			}
			sql += " WHERE T.ID > @FirstRec AND T.ID < @LastRec ";

			// For IDoc types the default filters are also applied to the page rows, built without
			// parameters.
			if (new T() is IDoc && DefaultFilters != null)
			{
				PopulateFilterFieldNames(DefaultFilters, new T());
				foreach (FilterField rFilter in DefaultFilters)
				{
					sql += " AND ";
					sql += rFilter.BuildFilter(false, AppSession);
				}
			}
			sql += " ORDER BY T.ID ";

			List<T> list = new List<T>();
            if (DB == null)
            {
                DB = AppSession.GetDBContext();
            }
			SqlDataReader rdr = null;
            try
            {
				// The first result set holds the single count row. NextResult moves to the page
				// rows, which List(rdr, list) reads into the list.
				rdr = DB.ExecReader(sql);
                while (rdr.Read())
                {
                    paging.TotalRecords = DBFunc.DBInt32Value(rdr, "TotalRecords", 0);
                }
                rdr.NextResult();
                List(rdr, list);


            }
            catch (Exception eX)
            {
                Loggers.ApplicationLogger.Error(eX, String.Format("Exception encountered for sql - {0}: {1}", eX.Message, sql));
                throw eX;
            }
            finally
            {
				if(rdr!=null)
                rdr.Close();
                // The connection is closed whether the query succeeded or threw.
                DBFunc.HandleCloseConnection(DB);
            }
			// This runs on the caller's list, which now also holds the default filters appended
			// above.
			DataServiceHelper.RemoveHiddenFilters(filter.Fields);

			RunPostListProcedures(list);
			return list;
		}


		/// <summary>
		/// This method uses the same filter and FilterLogic handling as PagedList but returns every
		/// matching row in one query. The caller's filters list gains the default filters, and sort
		/// is optional.
		/// </summary>
		public List<T> List(List<FilterField> filters, Sort sort = null, string filterLogic = "")
		{

			RunPreProcessingRoutines();
			SqlParameters = new List<SQLParameterInfo>();
			if (DefaultFilters != null)
			{
				filters.AddRange(DefaultFilters);
			}
			PopulateFilterFieldNames(filters, new T());

			string filterStr = "";
			var filterStrings = new List<string>();
			foreach (FilterField rFilter in filters)
			{

				if (filterStr.Length == 0)
				{
					filterStr += " WHERE ";
				}
				else
				{
					filterStr += " AND ";
				}
				string newFilter = rFilter.BuildFilter(false, AppSession, SqlParameters);
				filterStr += newFilter;
				filterStrings.Add(newFilter);

			}

			//filter logic can come from the where clause ma be less tha the actual number of where filter values
			//due to value property filters, missing columns and other issues
			//so need to check that it's not null or empty
			if (filterStr.Length != 0 && !string.IsNullOrEmpty(filterLogic))
			{
				filterStr = " WHERE (" + string.Format(filterLogic, filterStrings.ToArray()) + ")";
				if (DefaultFilters != null)
				{
					foreach (string defaultFilter in filterStrings.Skip(filterStrings.Count - DefaultFilters.Count))
					{
						filterStr += " AND " + defaultFilter;
					}
				}
			}
			string sortClause = "";
			if (sort != null)
			{
				PopulateSortFieldNames(sort.Fields, new T());
				foreach (SortField sortField in sort.Fields)
				{
					if (sortClause.Length != 0)
					{
						sortClause += " , ";
					}
					sortClause += (string.IsNullOrEmpty(sortField.TableName) ? " " : sortField.TableName + ".") + sortField.FieldName + " " + sortField.Direction.ToString();
				}
				if (sortClause.Length != 0)
				{
					sortClause = " ORDER BY " + sortClause;
				}
			}
			string loadWhere = BuildLoadSQL(new T());
			DataServiceHelper.RemoveHiddenFilters(filters);

			return List(loadWhere + filterStr + sortClause);
		}
		/// <summary>
		/// The lookup first matches ListID against integrationRef.Id. If that finds nothing, it
		/// matches ListKeyField against ListKey. A ListKey given without ListKeyField throws
		/// KeyNotFoundException. The method returns 0 when neither lookup finds a row.
		/// </summary>
		public virtual int GetId(ExternalRefQry integrationRef)
		{ //look ups by listID on other Enties, does not support composite keys
			if (DB == null)
			{
				DB = AppSession.GetDBContext();
			}
			int id = 0;
			try
			{
				// The using block disposes DB.Connection even when DB was shared through
				// ShareConnection.
				using (DB.Connection)
				{
					if (integrationRef.Id != null && integrationRef.Id.Length > 0)
					{
						object res = DB.ExecScalar("select top 1 " + _IdCol + " from " + _tablename + " where ListID = " + DBFunc.FixString(integrationRef.Id));
						if (res != null) id = Convert.ToInt32(res);
					}
					if (id == 0)
					{
						if (integrationRef.ListKey != null && integrationRef.ListKey.Length > 0)
						{
							if (integrationRef.ListKeyField == null || integrationRef.ListKeyField.Length == 0) throw new KeyNotFoundException();
							object res = DB.ExecScalar("select top 1 " + _IdCol + " from " + _tablename + " where " + integrationRef.ListKeyField + " = " + DBFunc.FixString(integrationRef.ListKey));

							if (res != null) id = Convert.ToInt32(res);
						}
					}
				}
			}
			catch (Exception eX)
			{
				Loggers.ApplicationLogger.Error(eX);
				throw eX;
			}

			return id;
		}

		/// <summary>
		/// The id column itself is selected, so the result is nonzero only when a matching row
		/// exists. For that reason Exists(0) is false.
		/// </summary>
		public virtual bool Exists(int id)
		{
			if (DB == null)
			{
				DB = AppSession.GetDBContext();
			}
			int res = 0;
			try
			{
				using (DB.Connection)
				{
					object cnt = DB.ExecScalar(string.Format("select top 1 {0}  from {1} where {0} = {2} ", _IdCol, _tablename, id));
					if (cnt != null) res = Convert.ToInt32(cnt);
				}
			}
			catch (Exception eX)
			{
				Loggers.ApplicationLogger.Error(eX);
				throw eX;
			}
			return (res != 0);
		}
		/// <summary>
		/// T must derive from AOComplexSyncedEntity or the cast throws InvalidCastException. The
		/// parent is the row whose FullName equals record.Parent.
		/// </summary>
		public T GetParentRecord(T data)
		{
			AOComplexSyncedEntity record = (AOComplexSyncedEntity)(object)data;
			return Load(" WHERE [" + TableName + "].[FullName]=" + DBFunc.FixString(record.Parent));
		}

		/// <summary>
		/// For IAORecord, Unique is checked with the current Id before choosing between insert and
		/// update, and Id 0 means insert. IAORecordBig uses Id 0 without the Unique check. Any
		/// other T is cast to IDoc, whose IsNew flag decides.
		/// </summary>
		public virtual T Save(T data)
		{
			if (data is IAORecord)
			{
				IAORecord aorecord = (IAORecord)(object)data;
				Unique(data, aorecord.Id);
				if (aorecord.Id == 0)
				{
					return Insert(data);
				}
				else
				{
					return Update(data);
				}
			}
			if (data is IAORecordBig)
			{
				IAORecordBig aorecord = (IAORecordBig)(object)data;				
				if (aorecord.Id == 0)
				{
					return Insert(data);
				}
				else
				{
					return Update(data);
				}
			}
			else
			{
				if (((IDoc)(object)data).IsNew)
				{
					return Insert(data);
				}
				else
				{
					return Update(data);
				}
			}
		}
		/// <summary>
		/// The note goes through an nvarchar(max) variable set from a FixString literal. The Notes
		/// column of the single row is updated, and the connection is always closed afterwards.
		/// </summary>
		public virtual bool UpdateSingle(int id, string note)
		{
			if (DB == null)
			{
				DB = AppSession.GetDBContext();
			}
			try
			{
				string sql = " declare @note nvarchar(max)  " + Environment.NewLine;
				sql += " set @note =" + DBFunc.FixString(note) + Environment.NewLine;
				sql += " Update " + _tablename + " set " + " Notes = @note " + " where " + _IdCol + " =" + DBFunc.FixNonString(id);
				DB.ExecNonQuery(sql);
				return true;
			}
			catch (Exception dEx)
			{
				ApplicationLogger.Error(dEx);
				throw;
			}
			finally
			{
				DBFunc.HandleCloseConnection(DB);
			}
		}
		/// <summary>
		/// buildUpdateSnippet returns the SET assignment for the property and fills parms when the
		/// value needs a variable. That variable is declared and set ahead of the UPDATE, and
		/// buildUpdateFilterSnippet supplies the id condition.
		/// </summary>
		public virtual bool UpdateSingle(int id, object value, string propertyName)
		{
			string sql = string.Empty;
			var refObj = new T();
			if (DB == null)
			{
				DB = AppSession.GetDBContext();
			}
			var parms = new SQLParameterInfo();
			var updateSnippet = buildUpdateSnippet(value, propertyName, refObj, parms);
			string sql1 = updateSnippet + buildUpdateFilterSnippet(id, refObj);

			if (!string.IsNullOrEmpty(parms.ParameterName))
			{
				sql = string.Format("declare {0} {1}", parms.ParameterName, parms.ParameterType) + Environment.NewLine;
				sql += string.Format("set {0} = {1}", parms.ParameterName, parms.ParameterValue) + Environment.NewLine;
			}
			sql += " UPDATE [" + _tablename + "] SET " + sql1;
			try
			{
				DB.ExecNonQuery(sql);
				return true;
			}
			catch (Exception dEx)
			{
				ApplicationLogger.Error(dEx);
				throw;
			}
			finally
			{
				DBFunc.HandleCloseConnection(DB);
			}
		}

		/// <summary>
		/// Each pair becomes one assignment, and the assignments are joined by commas into a single
		/// UPDATE. Every variable produced by a snippet is declared and set once, ahead of that
		/// statement.
		/// </summary>
		public virtual bool UpdateMultiple(int id, Dictionary<string, object> propValPairs)
		{
			string sql = string.Empty;
			var refObj = new T();
			if (DB == null)
			{
				DB = AppSession.GetDBContext();
			}
			List<string> snippets = new List<string>();
			SqlParameters = new List<SQLParameterInfo>();
			foreach (var item in propValPairs)
			{
				var parms = new SQLParameterInfo();
				snippets.Add(buildUpdateSnippet(item.Value, item.Key, refObj, parms));
				if (!string.IsNullOrEmpty(parms.ParameterName)) SqlParameters.Add(parms);
			}
			foreach (SQLParameterInfo parms in SqlParameters)
			{
				sql += string.Format("declare {0} {1}", parms.ParameterName, parms.ParameterType) + Environment.NewLine;
				sql += string.Format("set {0} = {1}", parms.ParameterName, parms.ParameterValue) + Environment.NewLine;
			}
			string str = "UPDATE [" + _tablename + "] SET ";
			str += string.Join(",", snippets);			
			sql += str + buildUpdateFilterSnippet(id, refObj);
			try
			{
				DB.ExecNonQuery(sql);
				return true;
			}
			catch (Exception dEx)
			{
				ApplicationLogger.Error(dEx);
				throw;
			}
			finally
			{
				DBFunc.HandleCloseConnection(DB);
			}
		}
	}

}
