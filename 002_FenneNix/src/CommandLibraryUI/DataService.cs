/*
 * Builds the FROM clause of a query for a mapped type and fills an instance of that type from one
 * SqlDataReader row, using reflection over property attributes. BuildFromSQL starts from TableName
 * and adds one join fragment for each NCJoinField property, in RunOrder order.
 * PopulateObjectFromDataReader gives custom fields, address and person properties their own
 * readers, reads all other properties one by one, then runs extension, record-info and conversion
 * steps. Both methods share the lazily built _custFieldSchema cache.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Text;
using System;
using Newtonsoft.Json;

namespace FenneNix {
    public partial class DataServiceAttributes<T> where T : new() {
        internal string BuildFromSQL(T data) {
            // The schema is cached, so whichever method runs first fills it; here it is built with
            // no property and no table list.
            if (_custFieldSchema == null)
                _custFieldSchema = GetCustomFieldDefinitions(data, null, null);
            
            StringBuilder sb = new StringBuilder();
            // Properties marked NCExcludeFromLoad are skipped here just as they are when loading.
            IEnumerable<PropertyInfo> pAll = data.GetType().GetProperties(ReflectionHelper.GetFlags())
                                        .Where(p => p.GetCustomAttributes(typeof(NCExcludeFromLoad), true).Count() == 0);
            sb.AppendLine(" FROM [" + TableName + "] ");
            // Join lines come out sorted by RunOrder, so RunOrder 1 is written before RunOrder 2.
            // A joined join that names another join's alias needs that join to sort earlier.
            foreach (PropertyInfo p in pAll.Where(j => j.GetCustomAttributes(typeof(NCJoinField), true).Length > 0)
                                            .OrderBy(j => ((NCJoinField)j.GetCustomAttributes(typeof(NCJoinField), true).First()).RunOrder)) {
                // Only the first NCJoinField on the property is used.
                NCJoinField attr = (NCJoinField)p.GetCustomAttributes(typeof(NCJoinField), true).First();
                //For this object, the table header will likely never be non-pared... but cleaner. 
                string _HTable = TableName;
                if (attr is NCJoinedJoinField || attr is NCParedJoinedJoinField) {
                    // Both attribute kinds expose SourceProperty, so the dynamic variable lets one
                    // line read it whichever kind was found.
                    dynamic pf;
                    if(attr is NCJoinedJoinField) {
                        pf = (NCJoinedJoinField)attr;
                    } else {
                        pf = (NCParedJoinedJoinField)attr;
                    }
                    //Part B of A paired joining. Get header's Join Field (attribute of a property)
                    //Get from the dependent object
                    _HTable = ((NCJoinField)data.GetType().GetProperty(pf.SourceProperty).GetCustomAttributes(typeof(NCJoinField), true)[0]).TableAlias;
                }
                //the Get* routines will return an empty string as NCPlainJoin is blank
                //(and is a non public abstract class)
                sb.AppendLine(attr.GetFromSQL(_HTable));
            }
            // The text opens with the FROM line and has one line per join, each ending in a line
            // break.
            return sb.ToString();
        }


        /// <summary>
        /// Sets the properties on the given instance and returns that same instance.
        /// </summary>
        internal T PopulateObjectFromDataReader(T data, SqlDataReader dr) {
            foreach (PropertyInfo p in data.GetType().GetProperties(ReflectionHelper.GetFlags())
                                    .Where(p => p.GetCustomAttributes(typeof(NCExcludeFromLoad), true).Count() == 0)) {

                // Custom fields are gathered from every custom field table for this row into one
                // list.
                if (p.Name == "CustomFields") {
                    //The columns may hold the actual numbers for types or rollovers *GetReportPledgeDefinitionId_43_Id
                    List<string> tablelist = GetCustomFieldTables(data, p);
                    if (_custFieldSchema == null)
                        _custFieldSchema = GetCustomFieldDefinitions(data, p, tablelist);
                    List<CustomFieldData> l = new List<CustomFieldData>();
                    CustomFieldDataService cfds = new CustomFieldDataService(AppSession);
                    // With no tables, CustomFields is still set, to an empty list.
                    if (tablelist != null) {
                        foreach (string t in tablelist) {
                            List<CustomFieldData> c = cfds.PopulateCustomField(dr, t, _custFieldSchema);
                            l.AddRange(c);
                        }
                    }
                    data.GetType().GetProperty("CustomFields").SetValue(data, l);
                } else if (p.PropertyType == typeof(PhysicalAddress) || p.PropertyType == typeof(Address) || p.PropertyType == typeof(CustomerAddress)) {
                    //Check for alternate joins -like for AddressType (is a culture- a non-table lookup object)
                    if (p.GetCustomAttributes(typeof(NCJoinAddressExt), true).Count() > 0) {
                        // Column names are the property name, an underscore and the field name.
                        // For a property ShipTo and an NCColumn named City, the column read is
                        // ShipTo_City.
                        NCJoinAddressExt je = (NCJoinAddressExt)p.GetCustomAttributes(typeof(NCJoinAddressExt), true).First();
                        NCJoinField jf = (NCJoinField)data.GetType().GetProperty(je.PropertyName).GetCustomAttributes(typeof(NCJoinField), true).First();
                        object o = Activator.CreateInstance(je.ObjectType);
                        object val = Activator.CreateInstance(p.PropertyType);
                        foreach (PropertyInfo pi in o.GetType().GetProperties(ReflectionHelper.GetFlags())
                            .Where(x=>x.GetCustomAttributes(typeof(NCExcludeFromLoad), true).Count()==0
                        )) {
                            // A field is copied only when a property with the same name exists on
                            // the address type. It is read as a string, with an empty string as
                            // the default.
                            if (val.GetType().GetProperties().Where(v => v.Name == pi.Name).Count() > 0) {
                                string f = pi.Name;
                                if (pi.GetCustomAttributes(typeof(NCColumn), true).Count() > 0) f = ((NCColumn)pi.GetCustomAttributes(typeof(NCColumn), true).First()).Name;
                                string c = p.Name + "_" + f;
                                var v = DBFunc.DBStringValue(dr, c, "");
                                val.GetType().GetProperty(pi.Name).SetValue(val, v, null);
                            }
                        }
                        p.SetValue(data, val);
                    } else if (p.PropertyType == typeof(Address) || p.PropertyType == typeof(CustomerAddress)) {
                        // First() requires an NCAddressColumns attribute on the property and
                        // throws when it is missing.
                        NCAddressColumns cols = (NCAddressColumns)p.GetCustomAttributes(typeof(NCAddressColumns), true).First();
                        Address val = DBFunc.DBAddressValue(dr, cols);
                        if (p.PropertyType == typeof(CustomerAddress)) {
                            CustomerAddress val2 = new CustomerAddress();
                            // A CustomerAddress is built by copying the shared properties from the
                            // Address just read. Website is then read from the PrefixContact +
                            // "Website" column.
                            ReflectionHelper.CopyCommonProperties(val, val2);
                            p.SetValue(data, val2, null);
                            val2.Website = DBFunc.DBStringValue(dr, cols.PrefixContact + "Website", "");
                        } else {
                            p.SetValue(data, val, null);
                        }
                    } else {
                        NCAddressColumns cols = (NCAddressColumns)p.GetCustomAttributes(typeof(NCAddressColumns), true).First();
                        // This branch is reached only for PhysicalAddress properties without
                        // NCJoinAddressExt.
                        PhysicalAddress val = DBFunc.DBDBPhysicalAddressValue(dr, cols);
                        p.SetValue(data, val, null);
                    }
                } else if (p.PropertyType == typeof(Person)) {
                    // The person is read from the reader with no column prefix taken from the
                    // property.
                    Person val = DBFunc.DBPersonValue(dr);
                    p.SetValue(data, val, null);
                } else {
                    // Every other property is read from the reader through its PropertyInfo.
                    var val = DBFunc.GetPropertyValueFromDataReader(data, p, dr);
                    p.SetValue(data, val, null);
                }
            }

            //Grab other extension props...
            foreach (PropertyInfo addExtProp in data.GetType().GetProperties(ReflectionHelper.GetFlags())
                .Where(p => p.GetCustomAttributes(typeof(NCPropetiesExt), true).Count() > 0)
            ) {
                // The extension pass runs after all plain columns are set and does not filter out
                // NCExcludeFromLoad.
                PopulatePropetiesExtension(data, addExtProp);
            }
            // Record info display is set before data conversion runs on the filled object.
            SetRecordInfoDisplay(data);
            ApplyDataConversion(data);
            return data;
        }

        /// <summary>
        /// The default does nothing; derived services can override it to work on a whole loaded
        /// list.
        /// </summary>
        internal virtual void RunPostListProcedures(List<T> list) { }
    }
}
