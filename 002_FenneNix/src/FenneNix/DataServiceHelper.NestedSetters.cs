/*
 * Turns string input into typed values and writes them onto records through reflection. It can
 * follow a dotted property path, or update a named entry in the record's CustomFields list. For
 * custom fields, GetCustomFieldValueFromString converts the string using the data type from the
 * matching field definition. It also sorts record types into sales transactions and synced
 * entities.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace FenneNix
{
    public partial class DataServiceHelper
    {
        #region Nested Helpers

        /// <summary>
        /// Walks a dot-separated path one segment at a time. For "Customer.FirstName", step 0 looks
        /// up Customer on record, and step 1 reads that value and looks up FirstName on it. Only
        /// the last segment is assigned, and only when the object reached there is non-null and has
        /// a property of that name.
        /// </summary>
        public static void SetNestedPropertyValue(dynamic record, string nestedProperty, dynamic value)
        {
            dynamic temp = null;
            PropertyInfo i       = null;

            string[] arrNestedProperty = nestedProperty.Split('.');

            // Drill down on nested properties (for example, Customer.FirstName) 
            // and set the property on the respective sub-object as specified
            for(int x=0; x < arrNestedProperty.Length; x++)
            {
                // First member is on the object itself
                if(x==0)
                    temp = record;
                else
                    // Subsequent properties
                    temp = i.GetValue(temp, null);

                if(temp != null)
                {
                    i =  temp.GetType().GetProperty(arrNestedProperty[x]);
                
                    // Last member gets the set (don't drilldown any deeper)
                    if(x == arrNestedProperty.Length-1 && i != null)
                    {
                        // Enable changing Decimal? to a null value (making sure not to pass "" as the Value)
                        if(Nullable.GetUnderlyingType(i.PropertyType) != null && value.Length == 0)
                            i.SetValue(temp, null, null);
                        else
                            i.SetValue(temp, ReflectionHelper.GetPropertyValueFromString(typeof(ReflectionHelper), value, i.PropertyType), null);
                    }
                }
            }
        }
        /// <summary>
        /// Takes the second segment of the path as the field name, so "X.Color" gives "Color". The
        /// first CustomFields entry with that name is updated, using the data type of the first
        /// definition with the same name. Nothing changes when CustomFields is null or no entry
        /// matches.
        /// </summary>
        public static void SetCustomFieldValue(dynamic record, string nestedProperty, string value, List<CustomFieldDefinition> customFieldDefinitions) 
        {
            List<CustomFieldData> lstCustom = record.GetType().GetProperty("CustomFields").GetValue(record, null);

            if(lstCustom != null)
            {
                string name = nestedProperty.Split('.')[1];

                var lst = from f in lstCustom
                          where f.Name == name
                          select f;

                if(lst.Count() != 0)
                {
                    CustomFieldData fld = lst.FirstOrDefault();
                    DataTypeEnum dataType = customFieldDefinitions.Where(f => f.Name == fld.Name).FirstOrDefault().DataType;
                    fld.Value = GetCustomFieldValueFromString(value, dataType);                        
                }
            }
        }
        /// <summary>
        /// Picks the conversion from the definition's data type. Empty text becomes null for the
        /// date, int and fallback branches. String, select and memo values are returned unchanged.
        /// Every other type is parsed as a decimal.
        /// </summary>
        public static object GetCustomFieldValueFromString(string stringValue, DataTypeEnum oType)
        {
            if(oType == DataTypeEnum.ncDate || oType == DataTypeEnum.ncDatetime)
            {
                if(stringValue == "")
                    return null;
                else
                    return Convert.ToDateTime(stringValue);
            }
            else if(oType == DataTypeEnum.ncInt)
            {
                if(stringValue == "")
                    return null;
                else
                    return Convert.ToInt32(stringValue);
            }
            else if(oType == DataTypeEnum.ncYesNo)
            {
                // "on", "1" and "-1" are rewritten to "true", and "off", "", "empty" and "0" to
                // "false". Other text goes straight to Convert.ToBoolean, which accepts "True" or
                // "false" in any case and throws FormatException on anything else.
                if(stringValue == "on" || stringValue == "1" || stringValue == "-1")
                    stringValue = "true";
                else if(stringValue == "off" || stringValue == String.Empty || stringValue == "empty" || stringValue == "0")
                    stringValue = "false";
                
                return Convert.ToBoolean(stringValue); 
            }
            else if(oType == DataTypeEnum.ncString || oType == DataTypeEnum.ncSelect || oType == DataTypeEnum.ncMemo)
                return stringValue;
            else
            {
                if(stringValue == "")
                    return null;
                else
                    return Convert.ToDecimal(stringValue);
            }
        }

        #endregion        

        #region Sales Transactions

        /// <summary>
        /// Only these four record types count as sales transactions.
        /// </summary>
        public static bool IsSalesTxn(RecordTypeEnum tranType) 
        {            
            return (tranType == RecordTypeEnum.SalesOrder  
                    || tranType == RecordTypeEnum.ShipDoc
                    || tranType == RecordTypeEnum.CustomerReturn
                    || tranType == RecordTypeEnum.Quote);  
        }

        #endregion

        #region Connecting

        public static bool IsSyncedEntity(RecordTypeEnum rType)
        {
            // Role-based record types are first mapped through GetRecordTypeEnumForRole, so the
            // switch tests the mapped type rather than the one passed in.
            rType = GetRecordTypeEnumForRole(rType);

            // Only the listed definition types return true; every other type, including all
            // transaction types, returns false.
            switch(rType)
            {
                // Definitions
                case RecordTypeEnum.Item:               
                case RecordTypeEnum.Customer:           
                case RecordTypeEnum.Vendor:             
                case RecordTypeEnum.Term:               
                case RecordTypeEnum.PaymentMethod:      
                case RecordTypeEnum.ShipMethod:         
                case RecordTypeEnum.Discount:           
                case RecordTypeEnum.SalesTaxCode:       
                case RecordTypeEnum.Account:            
                case RecordTypeEnum.SalesRep:
                case RecordTypeEnum.ItemSalesTax:
                    return true;  
                default:
                    return false;
            }    
        }

        #endregion
       
   }
}
