using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using NLog;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.ComponentModel.DataAnnotations;
using Google.Apis.Http;
using Google.Apis.Services;
using Google.Apis.Auth.OAuth2;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using System.Web.Mvc;

namespace FenneNix
{
    public partial class DataServiceHelper
    {
        /// <summary>
        /// Retrieve the value stored in a record's custom field table
        /// </summary>
        /// <param name="record">A database record (e.g. SellListItemData)</param>
        /// <param name="nestedProperty">The name of the custom field, specified as (for example) "sli.Seal"</param>
        /// <param name="ctfd">(Optional) The custom table field definitions.  If a matching definition has the date data type, a date value is returned as a short date string</param>
        /// <returns></returns>
        public static object GetCustomFieldValue(dynamic record, string nestedProperty, dynamic ctfd = null)
        {
            dynamic value = null;
            // Read by reflection, so the record must expose a CustomFields property holding this
            // list type.
            List<CustomFieldData> cf = record.GetType().GetProperty("CustomFields").GetValue(record, null);
            if (cf != null)
            {
                // Only the part after the first dot is used, so "sli.Seal" gives "Seal"; a name
                // without a dot throws.
                string fieldRecordName = nestedProperty.Split('.')[1]; //example: Seal  (for the listItemRecord of Manifest)
                // If names repeat, the first match wins.
                var items = cf.Where(f => f.Name == fieldRecordName);
                if (items.Count() != 0)
                {
                    value = items.FirstOrDefault().Value; //grid for text/choice, bool for yes/no, date time for date
                }
                // Without ctfd, a date is returned as a DateTime, not a string.
                if ((value is DateTime) && (ctfd != null))
                {
                    foreach (var tableField in ctfd)
                    {
                        if ((tableField.DataType == DataTypeEnum.ncDate) && (tableField.Name == fieldRecordName))
                        {
                            value = value.ToShortDateString();
                        }
                    }
                }
            }
            // Null when there are no custom fields or none by that name.
            return value;
        }
    }
}
