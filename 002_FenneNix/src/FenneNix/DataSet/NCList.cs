/*
 * Describes the fields of each record-type list and runs that list's paged stored procedure.
 * NCListService.GetListInfo builds an NCList: it loads the list's NCListColumn rows filtered by
 * record type, then takes the name and transaction flag from the matching TranType. NCList carries
 * the session that every one of its database calls uses. Display needs Name to be set, because
 * Name forms part of the procedure name.
 */
using System;
using System.Collections.Generic;
using NLog;
using System.Linq;
using System.Web.Script.Serialization;
using System.ComponentModel.DataAnnotations;
using System.Data.SqlClient;
using System.Xml;
namespace FenneNix
{
    [Obsolete]
    public class NCListColumn : IAORecord
    {
        /// <summary>
        /// The NCColumn names map these properties to differently named columns in the field table;
        /// TableId is also the key column passed by NCListService.
        /// </summary>
        [NCColumn(Name="TableId")]
        public int Id { get; set; }

        [NCColumn(Name="ListID")]
        public RecordTypeEnum RecordType { get; set; }

        public string Name { get; set; }
        public int Col { get; set; }
        public string Caption { get; set; }
        [NCColumn(Name="TypeID")]
        public DataTypeEnum DataType { get; set; }
        public bool IsHidden { get; set; }
        public bool IsID { get; set; }
        public bool IsFIlter { get; set; }
        public bool IsDefaultFilter { get; set; }
        public bool CanShow { get; set; }
        public bool IsLocationField { get; set; }
        public bool IsSalesRepField { get; set; }

        public bool IsSearchFilter { get; set; }

        public string FieldName { get; set; }
        public string ImageName { get; set; }

        public NCListColumn()
        {
        }
    }

    [Obsolete]
    public class NCList
    {

        public NCList()
        {
        }

        [ScriptIgnore]
        public SessionInfo AppSession { get; set; }
        public RecordTypeEnum Id { get; set; }
        public string Name { get; set; } 
        public bool IsTxn { get; set; }
        public List<NCListColumn> Fields { get; set; }
     
        /// <summary>
        /// Passes five named parameters to the procedure "sp_List" + Name + "Paging". For example,
        /// Name "Customer" runs "EXEC sp_ListCustomerPaging". Where is built from each filter's
        /// BuildFilter(false, AppSession), joined with " AND ". An empty filter list gives an empty
        /// Where string.
        /// </summary>
        public SqlDataReader Display(List<FilterField> filters, string orderBy, int pageNumber, int recordPerPage, string sortDir = "asc")
        {
            List<FilterField> sp_parameters = new List<FilterField>();

            sp_parameters.Add(new FilterField { FieldName = "Where", FilterValueArray = string.Join(" AND ", filters.Select(f => f.BuildFilter(false, AppSession))) });
            sp_parameters.Add(new FilterField { FieldName = "OrderBy", FilterValueArray = orderBy });
            sp_parameters.Add(new FilterField { FieldName = "sortDir", FilterValueArray = sortDir });
            sp_parameters.Add(new FilterField { FieldName = "pageNumber", FilterValueArray = pageNumber.ToString() });
            sp_parameters.Add(new FilterField { FieldName = "recordsPerPage", FilterValueArray = recordPerPage.ToString() });
            return DBFunc.GetSP(AppSession.GetDBContext(), "EXEC sp_List" + Name + "Paging", sp_parameters);
        }

        /// <summary>
        /// Reads the user's Prefs XML and returns the List node under User/ListState/NCList whose
        /// name attribute equals this list's Name. The result is null when the query returns null
        /// or when no node matches.
        /// </summary>
        public XmlNode GetUserListPrefs()
        {
            XmlNode ret = null;
            string sql = " select Prefs from [User] where NCUserId = " + AppSession.AOId;
            DBConn db = AppSession.GetDBContext();
            try
            {
                Object oPrefs = db.ExecScalar(sql);
                if (oPrefs != null)
                {
                    XmlDocument xPrefs = new XmlDocument();
                    xPrefs.LoadXml(Convert.ToString(oPrefs));
                    ret = xPrefs.SelectSingleNode("User/ListState/NCList/List[@name='" + Name + "']");
                }
            }
            finally
            {
                // Runs in finally, so the connection is closed even if ExecScalar or LoadXml
                // throws.
                DBFunc.HandleCloseConnection(db);
            }

            return ret; // This could be null
        }

      }

    [Obsolete]
    public class NCListService : DataServiceAttributes<NCListColumn>
    {
        public NCListService(SessionInfo session)
            : base(session, "refNCListFields", "TableId", RecordTypeEnum.None, true)
        {
 
        }

        /// <summary>
        /// Fields are filtered on RecordType equal to the enum's integer value. Id, IsTxn and Name
        /// are then copied from the TranType loaded with that same integer. Display needs the Name
        /// copied here.
        /// </summary>
        public NCList GetListInfo(RecordTypeEnum type)
        {
            NCList ncList = new NCList { AppSession = this.AppSession };
            //get fields
            var filters = new List<FilterField>();
            filters.Add(new FilterField {PropertyName = "RecordType", Operator = FilterOpEnum.ncEqualTo, FilterValueArray = ((int)type).ToString()});
            ncList.Fields = List(filters, null, "");

            TranType tt = (new refTranTypeService(AppSession)).Load((int)type);
            ncList.Id = type;
            ncList.IsTxn = tt.IsTxn;
            ncList.Name = tt.TxnTypeName;

            return ncList;
        }
    }
}
