/*
 * Maps a dotted path such as "Part.Member" on a data object to a SQL table and column, returned as
 * an SQLInfo. Most parsers split the path on '.' and find the first segment as a property on the
 * data object's runtime type by reflection. They read a column-mapping attribute from that
 * property and pick a column by the second segment, falling back to a default column when no name
 * matches. Custom fields either take the column name straight from the path or resolve a table
 * alias by walking join attributes declared on the data type. Two helpers report the type behind a
 * path, and one classifies record-type values by range.
 */
namespace FenneNix
{
    using System.Linq;
    using System.Reflection;
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using System.Data;
    using System.Data.SqlTypes;

    public partial class DataServiceHelper
    {
        /// <summary>
        /// Parses the dependency info property.
        /// </summary>
        /// <param name="nestedProperty">The nested property.</param>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        internal static SQLInfo ParseDependencyInfoProperty(string nestedProperty, dynamic data)
        {
            // Only FieldName is set, so TableName keeps whatever SQLInfo defaults to. A path
            // without a '.' makes propnames[1] throw. A property lacking NCDocLineItemRef leaves
            // the attribute null, so the column lookup below throws.
            SQLInfo info = new SQLInfo();

            //Split EntityInfo.Property to get EntityInfo
            string[] propnames = nestedProperty.Split('.');
            //Get returns property
            PropertyInfo refKeys = data.GetType().GetProperty(propnames[0]);

            //Get NCDocLineItemRef attribute from returns Type
            NCDocLineItemRef nDocLineItemRef = (NCDocLineItemRef)refKeys.GetCustomAttributes(typeof(NCDocLineItemRef), true).FirstOrDefault();
            DependencyInfo depInfo = refKeys.GetValue(data, null);
            // Any second segment other than DocNo, PromiseDate or LineNo falls to TranType,
            // including misspelled names: "Dep.Foo" yields nDocLineItemRef.TranType.
            if (propnames[1] == "DocNo")
                info.FieldName = nDocLineItemRef.DocNo;
            else if (propnames[1] == "PromiseDate")
                info.FieldName = nDocLineItemRef.PromiseDate;
            else if (propnames[1] == "LineNo")
                info.FieldName = nDocLineItemRef.LineNo;
            else
                info.FieldName = nDocLineItemRef.TranType;

            return info;
        }

        /// <summary>
        /// Parses the external reference property.
        /// </summary>
        /// <param name="nestedProperty">The nested property.</param>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        internal static SQLInfo ParseExternalRefProperty(string nestedProperty, dynamic data)
        {
            // Column names here are fixed strings rather than attribute values, and only FieldName
            // is set.
            SQLInfo info = new SQLInfo();

            //Split EntityInfo.Property to get EntityInfo
            string[] propnames = nestedProperty.Split('.');

            // "Ref.Id" gives "ListID", "Ref.EditSequence" gives "EditSequence", and every other
            // second segment gives "SyncQB".
            if (propnames[1] == "Id")
                info.FieldName = "ListID";
            else if (propnames[1] == "EditSequence")
                info.FieldName = "EditSequence";
            else
                info.FieldName = "SyncQB";

            return info;
        }

        /// <summary>
        /// Parses the record information property.
        /// </summary>
        /// <param name="nestedProperty">The nested property.</param>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        internal static SQLInfo ParseRecordInfoProperty(string nestedProperty, string tableName, dynamic data)
        {
            // A path with no '.' throws at propnames[1]. A property missing NCRecordInfoColumns
            // leaves recRef null, and the column lookup then throws.
            SQLInfo info = new SQLInfo();
            string[] propnames = nestedProperty.Split('.');
            //Get returns property
            PropertyInfo refKeys = data.GetType().GetProperty(propnames[0]);

        
            //Get NCRecordInfoColumns attribute from returns Type
            NCRecordInfoColumns recRef = (NCRecordInfoColumns)refKeys.GetCustomAttributes(typeof(NCRecordInfoColumns), true).FirstOrDefault();

            // The table name is wrapped in square brackets for SQL Server identifier quoting, so
            // "Order" becomes "[Order]".
            info.TableName = "[" + tableName + "]";

            // Unmatched member names, such as "Rec.Foo", default to the ModifiedDate column.
            switch (propnames[1])
            {
                case "CreatedBy":
                    {
                        info.FieldName = recRef.CreatedBy;
                        break;
                    }
                case "CreatedDate":
                    {
                        info.FieldName = recRef.CreatedDate;
                        break;
                    }
                case "ModifiedBy":
                    {
                        info.FieldName = recRef.ModifiedBy;
                        break;
                    }
                default:
                    {
                        info.FieldName = recRef.ModifiedDate;
                        break;
                    }
            }
            return info;
        }

        /// <summary>
        /// Parses the document external reference property.
        /// </summary>
        /// <param name="nestedProperty">The nested property.</param>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        internal static SQLInfo ParseDocExternalRefProperty(string nestedProperty, string tableName, dynamic data)
        {
            // Follows the same split, reflect and attribute lookup as ParseRecordInfoProperty,
            // using NCDocExternalRefColumns instead.
            SQLInfo info = new SQLInfo();
            string[] propnames = nestedProperty.Split('.');
            //Get returns property
            PropertyInfo refKeys = data.GetType().GetProperty(propnames[0]);


            //Get NCDocExternalRefColumns attribute from returns Type
            NCDocExternalRefColumns docExtRefCols = (NCDocExternalRefColumns)refKeys.GetCustomAttributes(typeof(NCDocExternalRefColumns), true).FirstOrDefault();

            info.TableName = "[" + tableName + "]";

            // The path member PreventSync maps to the SyncQB column. Anything unmatched, such as
            // "Ext.JETxnId" or a typo, lands on JETxnIdCol.
            switch (propnames[1])
            {
                case "Id":
                    {
                        info.FieldName = docExtRefCols.IdCol;
                        break;
                    }
                case "RefNo":
                    {
                        info.FieldName = docExtRefCols.RefNoCol;
                        break;
                    }
                case "PreventSync":
                    {
                        info.FieldName = docExtRefCols.SyncQBCol;
                        break;
                    }
                case "EditSequence":
                    {
                        info.FieldName = docExtRefCols.EditSeqCol;
                        break;
                    }
                case "SyncDateTime":
                    {
                        info.FieldName = docExtRefCols.SyncDateTimeCol;
                        break;
                    }
                default:
                    {
                        info.FieldName = docExtRefCols.JETxnIdCol;
                        break;
                    }
            }
            return info;

        }

        /// <summary>
        /// The column name is the second path segment taken verbatim. For example,
        /// ("CustomFields.Color", "Item") gives TableName "[Item]" and FieldName "Color".
        /// </summary>
        internal static SQLInfo ParseCustomFieldProperty(string nestedProperty, string tableName)
        {
            SQLInfo info = new SQLInfo();
            string[] propnames = nestedProperty.Split('.');
            info.TableName = "[" + tableName + "]";
            info.FieldName = propnames[1];           
            return info;
        }

        /// <summary>
        /// Parses the custom field property.
        /// </summary>
        /// <param name="fld">The field expression.</param>
        /// <param name="data">The data.</param>
        /// <param name="custFieldSchema">The custom field schema.</param>
        /// <param name="defaultTable">The default table.</param>
        /// <returns></returns>
         internal static SQLInfo ParseCustomFieldProperty(dynamic fld, object data, List<CustomFieldDefinition> custFieldSchema, string defaultTable)
        {
            // The dotted path comes from fld through GetPropertyNameOnly, and its second segment
            // names the custom field.
            string pName = DataServiceHelperExtenstions.GetPropertyNameOnly(fld);
            string[] propnames = pName.Split('.');
            // First throws when no schema entry has that Name, so every custom field used in a
            // path must be in custFieldSchema.
            string tblName = (from c in custFieldSchema where c.Name == propnames[1] select c).First().TableName;
            string alias = string.Empty;
            // The CustomFields property must carry NCJoinedCustomFields, or First throws.
            NCJoinedCustomFields joinFlds = (NCJoinedCustomFields)data.GetType().GetProperty("CustomFields").GetCustomAttributes(typeof(NCJoinedCustomFields), true).First();
            // Entries are checked in declared order and the first hit wins. A "this" entry ends
            // the scan at once with the default table, even if a later join property matches.
            foreach (string pList in joinFlds.Properties)
            {
                if (pList == "this")
                {
                    alias = defaultTable;
                    break;
                }
                else
                {
                    // Each listed property must carry NCJoinField, or First throws. Its TableName
                    // is compared with the table found in the custom field schema.
                    NCJoinField nJoinField = (NCJoinField)data.GetType().GetProperty(pList).GetCustomAttributes(typeof(NCJoinField), true).First();
                    if (nJoinField.TableName == tblName)
                    {
                        alias = nJoinField.TableAlias;
                        break;
                    }
                }
            }
            // If no entry matches, alias stays empty and TableName comes out as "[]".
            return new SQLInfo() { TableName = "[" + alias + "]", FieldName = propnames[1] };
        }

        public static bool IsSPEntity(RecordTypeEnum rType)
        {
            // Record types whose numeric value is above 9999 count as SP entities: 10000 gives
            // true and 9999 gives false.
            return ((int)rType > 9999);
        }

        internal static Type GetNestedPropertyParentType(string nestedProperty, dynamic data)
        {
            string[] propnames = nestedProperty.Split('.');
            // Only the first segment is used. "Rec.CreatedBy" returns the declared type of the Rec
            // property, and a missing property makes this line throw.
            return data.GetType().GetProperty(propnames[0]).PropertyType;
        }

        internal static Type GetNestedPropertyType(string nestedProperty, dynamic data)
        {
            var tt = new CompanyPrefService(new SessionInfo());

            var pInfo = DataServiceHelper.GetNestedPropertyInfo(nestedProperty, data);
            // When GetNestedPropertyInfo finds nothing, this returns null rather than throwing,
            // unlike GetNestedPropertyParentType.
            if (pInfo != null)
                return pInfo.PropertyType;

            return null;
        }

    }
}
