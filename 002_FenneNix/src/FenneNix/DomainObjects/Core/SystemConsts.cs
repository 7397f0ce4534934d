/*
 * Gathers fixed values shared across the application: queue and special job names, file paths,
 * default record ids, role permission masks, product codes and SQL subquery templates. Most of
 * them are static getters returning a literal. Each read gives the same value, but a getter cannot
 * serve where C# needs a compile-time constant, such as attribute arguments or switch labels; only
 * the nested classes' const strings can. The path and URL fields are ordinary static fields, built
 * once when the type initializes.
 */
namespace FenneNix
{
    public class SystemConsts
    {
        /// <summary>
        /// Const strings are compiled into their callers, so callers in other assemblies keep the
        /// old value until they are rebuilt.
        /// </summary>
        public static class MessageQueueNames
        {
            public const string ReRecord = "rerecord";
            public const string JobQueue = "jobqueue";
            public const string TestQueue = "TestQueue";
        }

        public static class SpecialJobs
        {
            public const string ConvertCustomer = "ConvertCustomer";
            public const string ReRecord = "ReRecord";
            public const string CompleteReRecord = "CompleteReRecord";
            public const string Test = "Test";
        }

        /// <summary>
        /// Fill this with string.Format: id 5 and type 2 give /activity/Details?id=5&amp;actType=2.
        /// </summary>
        public static string ActvityDetailUrlTemplate = "/activity/Details?id={0}&actType={1}";
        /// <summary>
        /// Static initializers run in declaration order, so this field must stay above the two
        /// paths built from it. Those paths are computed only once, so assigning this field later
        /// does not change them.
        /// </summary>
        public static string SqlServerBasePath = @"C:\SQL\";
        public static string OTBaseBackupName = SqlServerBasePath + @"OTBase.bak";
        public static readonly string SqlServerRestorePath = SqlServerBasePath + @"NewCustomerDatabases\";

        public static int DefaultLocation { get { return 10; } }

        public static int DefaultUom { get { return 5; } }

        public static int DefaultBOMStep { get { return 1; } }

        public static int ActivityOpen { get { return 1; } }

        public static int ActivityClosed { get { return 2; } }

        /// <summary>
        /// 31 is binary 11111, all five flags set.
        /// </summary>
        public static short RoleFactorMaxForClass { get { return 31; } } //5 bits, each one is bitflag on or off

        /// <summary>
        /// 7 is binary 111, all three flags set.
        /// </summary>
        public static short RoleFactorMaxForProperty { get { return 7; } } //3 bits, each one is bitflag on or off

        /// <summary>
        /// 3 is binary 011, the lower two of the three flags.
        /// </summary>
        public static short RoleFactorPropertyCannotEdit { get { return 3; } } //Can view but not edit

        public static int AdminUserId { get { return 38; } }

        public static int AdminRoleId { get { return 1; } }

        public static string AdminRoleName { get { return "Admin"; } }

        public static int CompanyId { get { return 4; } } //This is the "NC CompanyId" for mycompany record. To be used for system created accounting transactions only.


        public static int DefaultAllowedLoginAttempts { get { return 5; } }

        internal static int ProductCode_AO
        {
            get
            {
                return 17;
            }
        }

        internal static int ProductCode_AOW
        {
            get
            {
                return 19;
            }
        }

        public static int StyleItemGroupId { get { return 1; } }

        public static int MaximuNumberOfRows { get { return 2000; } } //used as default max number of rows in a relation list

        #region SupportSettings

        public static string SupportEmail { get { return "support@helpdesk.example"; } }

        #endregion SupportSettings

        #region Select Statements

        /// <summary>
        /// Each template returns a single column. The {!...} tokens are not string.Format
        /// placeholders; they must be replaced with a value before the text can run as SQL. GROUP
        /// BY collapses repeated ids to one row each.
        /// </summary>
        public static string INSELECT_SHIPDOCS_SALESORDER { get { return " SELECT SDISDID FROM tblShipDocItem  WHERE SDISDTranTypeID=4 AND SDISOILSOTranTypeID = 7 AND SDISOILSOID = {!DocNo} GROUP BY SDISDID "; } }

        public static string INSELECT_QUOTE_RFQ { get { return "select poid  from tblSaleOrderItemRFQ   WHERE RFQSOTranID = 13 AND RFQSOID = {!DocNo} GROUP BY poid  "; } }

        public static string INSELECT_SO_RFQ { get { return "select poid  from tblSaleOrderItemRFQ   WHERE RFQSOTranID = 7 AND RFQSOID = {!DocNo} GROUP BY poid  "; } }

        public static string INSELECT_RECEIVERS_PURCHASEORDER { get { return "SELECT BItemBillID FROM tblBillItem WHERE BItemBillTranID=2 AND BItemPOTranID = 6 AND BItemPOID = {!DocNo} GROUP BY BItemBillID "; } }

        public static string INSELECT_MAKEUSE_ISUSED { get { return " SELECT [MakeUseTypeID] FROM [tblMakeUseType] WHERE IsUsed = 1 "; } }

        /// <summary>
        /// The token sits inside IN (...), so it takes a comma-separated list; for example, 3,8
        /// gives SalesRepRef IN (3,8).
        /// </summary>
        public static string INSELECT_REPS_IN_CUSTOMERS { get { return " SELECT NCCustomerID FROM Customer WHERE  SalesRepRef IN ({!filter}) "; } }

        /// <summary>
        /// Takes the item and lot or serial of the line whose roiid matches the token. It then
        /// returns the repair orders of other lines with the same item and lot or serial, leaving
        /// out that line's own order.
        /// </summary>
        public static string INSELECT_REPAIRORDER_HISTORY { get { return " select [tblRepairOrderItem].[ROIROID] from [tblRepairOrderItem] inner join (SELECT roiitemid, roilotser, [ROIROID] FROM [tblRepairOrderItem] where roiid = {!filter})  sub on sub.roiitemid = tblRepairOrderItem.[ROIItemID] and sub.roilotser =  tblRepairOrderItem.[ROILotSer] and  [tblRepairOrderItem].[ROIROID] <> sub.[ROIROID] "; } } //Get lot or serial history 

        /// <summary>
        /// Uses the same match as the history query, but returns the report view's Id rows and
        /// excludes no order.
        /// </summary>
        public static string INSELECT_REPAIRORDER_MOVEMENT { get { return " SELECT [Id]   FROM [elvodex_ReportFillAndLotOrSerial] P inner join (SELECT    roiitemid, roilotser, [ROIROID]    FROM [tblRepairOrderItem] where roiid = {!filter})  sub on sub.roiitemid = P.[ItemRef_Id] and sub.roilotser =  P.[LotOrSerialNo]  "; } } //Get lot or serial movement

        /// <summary>
        /// The token appears twice, so both occurrences need the same value.
        /// </summary>
        public static string INSELECT_WORKORDER_DEPENDENCY { get { return " SELECT        DepID FROM            tblDependency  WHERE        (SourceTranType = 3 OR TargetTranType = 3) AND (SourceID ={!filter} OR TargetID = {!filter})  "; } }

        public static string INSELECT_REPAIRORDER_LINKEDTRANSACTIONS { get { return " SELECT  elvodex_qryItemTransactionList.Id FROM  tblRepairOrderLinkedTransactions INNER JOIN  elvodex_qryItemTransactionList ON tblRepairOrderLinkedTransactions.ROLTTargetID = elvodex_qryItemTransactionList.DocNo AND    tblRepairOrderLinkedTransactions.ROLTTargetTranType = elvodex_qryItemTransactionList.TranType  WHERE        (tblRepairOrderLinkedTransactions.ROLTROIID = {!filter}) "; } }

        /// <summary>
        /// These four read tblDependency with an id in {!filter} and a type in {!filter2}. The
        /// first two look up by target and return source ids or source types; the last two look up
        /// by source and return target ids or target types.
        /// </summary>
        public static string INSELECT_DOC_DEPENDENCY_TARGET_DOC { get { return " SELECT sourceId FROM  tblDependency where targetid = {!filter} and targettrantype = {!filter2}  "; } }
        public static string INSELECT_DOC_DEPENDENCY_TARGET_TRANTYPE { get { return " SELECT SourceTranType FROM  tblDependency where targetid = {!filter} and targettrantype = {!filter2}  "; } }
        public static string INSELECT_DOC_DEPENDENCY_SOURCE_DOC { get { return " SELECT targetid FROM  tblDependency where Sourceid = {!filter} and SourceTranType = {!filter2}  "; } }
        public static string INSELECT_DOC_DEPENDENCY_SOURCE_TRANTYPE { get { return " SELECT targettrantype FROM  tblDependency where Sourceid = {!filter} and SourceTranType = {!filter2}  "; } }



        #endregion Select Statements



        #region Special Lookup tables

        public static int DefaultOrderSourceId { get { return 1; } } //1 = N/A

        #endregion Special Lookup tables
    }
}
