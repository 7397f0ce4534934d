using System;
using System.Globalization;

namespace FenneNix
{
    /// <summary>
    /// The tenant's link to an accounting application (QuickBooks, Xero): its company preferences and which record
    /// types it synchronises (QBXMLInfo rows, TranTypeId and Active).
    /// </summary>
    public class AccountingIntegrationContainer
    {
        private readonly SessionInfo _session;

        public AccountingIntegrationContainer(SessionInfo session)
        {
            _session = session;
        }

        /// <summary>A company preference converted to the type; the default when it is not set.</summary>
        public dynamic GetPrefValue(string prefName, Type returnType, dynamic defaultValue)
        {
            DBConn db = _session.GetDBContext();
            try
            {
                object v = db.ExecScalar("SELECT PreferenceValue FROM CompanyPreference WHERE PreferenceName = " + DBFunc.FixString(prefName, false));
                string s = v == null || v is DBNull ? null : Convert.ToString(v, CultureInfo.InvariantCulture);
                return string.IsNullOrEmpty(s) ? defaultValue : ReflectionHelper.GetPropertyValueFromString(s, returnType);
            }
            finally
            {
                db.HandleCloseConnection();
            }
        }

        /// <summary>Whether records of the type are synchronised with the accounting application.</summary>
        public bool IsSynced(RecordTypeEnum recordType)
        {
            DBConn db = _session.GetDBContext();
            try
            {
                return Convert.ToInt32(db.ExecScalar("SELECT COUNT(*) FROM QBXMLInfo WHERE Active = 1 AND TranTypeId = " + (int)recordType)) > 0;
            }
            finally
            {
                db.HandleCloseConnection();
            }
        }

        /// <summary>A synced record may be deleted only when its type is no longer synchronised (the accounting copy would be orphaned).</summary>
        public bool CanDelete(RecordTypeEnum recordType)
        {
            return !IsSynced(recordType);
        }

        /// <summary>A list shared with the accounting application (its type synchronised) is kept there: edited here only when not synced.</summary>
        public bool CanEditSharedList(RecordTypeEnum recordType)
        {
            return !IsSynced(recordType);
        }

        /// <summary>How new customers get their invoices (SendMethodEnum), company preference InvoiceSendMethod; None when not set.</summary>
        public int InvoiceSendMethod
        {
            get { return (int)GetPrefValue("InvoiceSendMethod", typeof(int), (int)SendMethodEnum.None); }
        }

        /// <summary>
        /// The fields of the record type's active sync object (QBXMLTag of QBXMLInfo) that carry an exception condition
        /// (ExceptionSQL): an edit of such a record is not sent to the accounting application as a plain update.
        /// </summary>
        public System.Collections.Generic.List<string> GetPropertyRestrictions(RecordTypeEnum recordType)
        {
            var list = new System.Collections.Generic.List<string>();
            DBConn db = _session.GetDBContext();
            try
            {
                using (var dr = db.ExecReader("SELECT t.FieldName FROM QBXMLTag t INNER JOIN QBXMLInfo i ON i.RunOrder = t.RunOrder WHERE i.Active = 1 AND i.TranTypeId = " + (int)recordType + " AND ISNULL(t.ExceptionSQL, '') <> ''"))
                {
                    while (dr.Read()) { list.Add(Convert.ToString(dr[0], CultureInfo.InvariantCulture)); }
                }
            }
            finally
            {
                db.HandleCloseConnection();
            }
            return list;
        }
    }
}
