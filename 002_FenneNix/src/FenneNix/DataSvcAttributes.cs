/*
 * Builds the text of a SQL Server INSERT batch for an entity by reflecting over its public
 * properties. Each supported property type becomes one or more column/value pairs in two parallel
 * StringBuilders. Address, person and plain columns can be passed as declared nvarchar(max)
 * variables, which are gathered in SqlParameters. Custom fields are appended when the entity has a
 * CustomFields property. The result is one string: variable declarations first, then the INSERT,
 * then an optional SELECT SCOPE_IDENTITY() for auto-number tables.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace FenneNix
{
    public partial class DataServiceAttributes<T>
        where T : new()
    {
        /// <summary>
        /// Returns the complete batch text and leaves SqlParameters holding every variable the
        /// batch declares. Each column or value is written as a leading comma plus the text, so the
        /// two builders stay in step. It may also change data: a generated id, the audit fields of
        /// a RecordInfoDetail and a DocExternalRef sync time are written back to the object.
        /// </summary>
        internal string BuildInsertSQL(T data)
        {

            var sbColumn = new StringBuilder();
            var sbValues = new StringBuilder();
            // SqlParameters is rebuilt on every call, so variables from an earlier statement never
            // leak into this one.
            SqlParameters = new List<SQLParameterInfo>();

            // Where is deferred, so this query runs again for the CustomFields check further down.
            // A property marked NCExcludeFromSave is skipped in both places, so marking
            // CustomFields that way also drops custom fields from the insert.
            var columns = data.GetType().GetProperties(ReflectionHelper.GetFlags(false))
                .Where(p => p.GetCustomAttributes(typeof(NCExcludeFromSave), true).Count() == 0);

            // The open generic ICollection<> type is used to skip collection properties, such as a
            // CustomFields list, so none of them becomes a column.
            Type tColl = typeof(ICollection<>);

            foreach (PropertyInfo info in columns)
            {
                Type t = info.PropertyType;
                var colName = info.Name;

                // Read-only properties are never inserted, even when they carry column attributes.
                if (info.CanWrite == false)
                    continue;

                // Catches a property declared as ICollection<T> itself. GetInterfaces on an
                // interface type does not list that type, so the check below would miss it.
                if (t.IsGenericType && tColl.IsAssignableFrom(t.GetGenericTypeDefinition()))
                    continue;

                // Catches concrete types such as List<T> that implement ICollection<T>.
                if (t.GetInterfaces().Any(x => x.IsGenericType
                    && x.GetGenericTypeDefinition() == tColl))
                    continue;

                // skip fields that we are excluding
                if (ExcludeProperties != null
                    && (ExcludeProperties != null && (ExcludeProperties.Contains(info.Name))))
                    continue;

                // Reference properties store only their Id under a foreign-key column. The
                // LineItemSaleTaxCodeRef case may also add three prefixed tax columns.
                if (t == typeof(EntityRef) || t == typeof(LineItemSaleTaxCodeRef))
                {
                    object[] joinColumns = info.GetCustomAttributes(typeof(NCJoinField), true);

                    // Without an NCJoinField attribute, colName stays the property name and no tax
                    // columns are written.
                    if (joinColumns != null && joinColumns.Count() > 0)
                    {
                        var joinAtt = (NCJoinField)joinColumns.First();
                        colName = joinAtt.ForeignKey;

                        // for items
                        // only populate this class object is id has values;
                        // otherwise dont include it when inserting the line item information
                        if (t == typeof(LineItemSaleTaxCodeRef))
                        {
                            LineItemSaleTaxCodeRef lsr = (LineItemSaleTaxCodeRef)info.GetValue(data, null);
                            string subPrefix = joinAtt.PrefixForLineItemSaleTaxCodeRef;

                            // The tax columns are written only when the reference has a non-zero
                            // Id. With subPrefix "Ln", for example, the columns are [LnIsTaxable],
                            // [LnFedTaxRate] and [LnStateTaxRate].
                            if (lsr != null && lsr.Id != 0)
                            {
                                // is taxable
                                sbColumn.AppendLine("," + "[" + subPrefix + "IsTaxable" + "]");
                                sbValues.AppendLine("," + DBFunc.FixBool(lsr.IsTaxable));

                                // fed taxate
                                sbColumn.AppendLine("," + "[" + subPrefix + "FedTaxRate" + "]");
                                sbValues.AppendLine("," + DBFunc.FixNonString(lsr.FedTaxRate));

                                // state tax rate
                                sbColumn.AppendLine("," + "[" + subPrefix + "StateTaxRate" + "]");
                                sbValues.AppendLine("," + DBFunc.FixNonString(lsr.StateTaxRate));
                            }
                        }
                    }

                    // A null reference adds no column, so the database default or NULL applies.
                    EntityRef er = (EntityRef)info.GetValue(data, null);

                    if (er == null)
                        continue;

                    // For tax code references the foreign key follows the same non-zero Id rule as
                    // the tax columns, so a reference with Id 0 adds nothing at all.
                    if (t == typeof(LineItemSaleTaxCodeRef))
                    {
                        var val = (LineItemSaleTaxCodeRef)info.GetValue(data, null);

                        if (val.Id != 0)
                        {
                            sbColumn.AppendLine("," + "[" + colName + "]");
                            sbValues.AppendLine("," + DBFunc.FixNonString(er.Id));
                        }
                    }
                    else
                    {
                        sbColumn.AppendLine("," + "[" + colName + "]");
                        sbValues.AppendLine("," + DBFunc.FixNonString(er.Id));
                    }
                }
                else if (t == typeof(ExternalRef))
                {
                    // ExternalRef always uses the fixed column names ListID, EditSequence and
                    // SyncQB, whatever the property is called.
                    ExternalRef er = (ExternalRef)info.GetValue(data, null);

                    if (er == null)
                        continue;

                    // id
                    sbColumn.AppendLine("," + "ListID");
                    sbValues.AppendLine("," + DBFunc.FixString(er.Id));

                    // edit sequence
                    sbColumn.AppendLine("," + "EditSequence");
                    sbValues.AppendLine("," + DBFunc.FixString(er.EditSequence));

                    // is synced
                    sbColumn.AppendLine("," + "SyncQB");
                    sbValues.AppendLine("," + DBFunc.FixBool(er.IsSynced));
                }
                else if (t == typeof(DocExternalRef))
                {
                    DocExternalRef er = (DocExternalRef)info.GetValue(data, null);

                    if (er == null)
                        continue;

                    // Without an NCDocExternalRefColumns attribute the property is skipped,
                    // because no column names are known. IdCol is always written; the other
                    // columns are written only when their names are non-empty.
                    object[] atts = info.GetCustomAttributes(typeof(NCDocExternalRefColumns), true);

                    if (atts.Count() == 0)
                        continue;

                    NCDocExternalRefColumns att = (NCDocExternalRefColumns)atts.FirstOrDefault();

                    // id
                    sbColumn.AppendLine("," + att.IdCol);
                    sbValues.AppendLine("," + DBFunc.FixString(er.Id));

                    if (string.IsNullOrEmpty(att.RefNoCol) == false)
                    {
                        sbColumn.AppendLine("," + att.RefNoCol);
                        sbValues.AppendLine("," + DBFunc.FixString(er.RefNo));
                    }

                    if (string.IsNullOrEmpty(att.SyncQBCol) == false)
                    {
                        sbColumn.AppendLine("," + att.SyncQBCol);
                        // The SyncQBCol column receives the PreventSync flag.
                        sbValues.AppendLine("," + DBFunc.FixBool(er.PreventSync));
                    }

                    if (string.IsNullOrEmpty(att.EditSeqCol) == false)
                    {
                        sbColumn.AppendLine("," + att.EditSeqCol);
                        sbValues.AppendLine("," + DBFunc.FixString(er.EditSequence));
                    }

                    if (string.IsNullOrEmpty(att.JETxnIdCol) == false)
                    {
                        sbColumn.AppendLine("," + att.JETxnIdCol);
                        sbValues.AppendLine("," + DBFunc.FixString(er.JEId));
                    }

                    if (string.IsNullOrEmpty(att.SyncDateTimeCol) == false)
                    {
                        sbColumn.AppendLine("," + att.SyncDateTimeCol);
                        // The time is converted through AppSession.GetSaveDateTime and stored back
                        // on er before it is formatted. The caller's object therefore holds the
                        // saved value afterwards.
                        if (er.SyncDateTime.HasValue)
                            er.SyncDateTime = AppSession.GetSaveDateTime(er.SyncDateTime.Value);
                        sbValues.AppendLine("," + DBFunc.FixDateN(er.SyncDateTime));
                    }

                }
                else if (t == typeof(SalesTaxInfo))
                {
                    object[] atts = info.GetCustomAttributes(typeof(NCSalesTaxInfoFields), true);
                    var val = (SalesTaxInfo)info.GetValue(data, null);
                    // First() throws when the property lacks NCSalesTaxInfoFields, and val is read
                    // without a null check. The property must carry the attribute and hold a
                    // value.
                    var dbCols = (NCSalesTaxInfoFields)atts.First();

                    if (dbCols.TaxableAmountField.Length > 0)
                    {
                        sbColumn.AppendLine("," + dbCols.TaxableAmountField);
                        sbValues.AppendLine("," + DBFunc.FixNonString(val.TaxableAmount));
                    }

                    if (dbCols.TaxAmountField.Length > 0)
                    {
                        sbColumn.AppendLine("," + dbCols.TaxAmountField);
                        sbValues.AppendLine("," + DBFunc.FixNonString(val.TaxAmount));
                    }
                }
                else if (t == typeof(Address) || t == typeof(CustomerAddress))
                {
                    // Address values go through parameters, not inline text. Column names are a
                    // prefix from NCAddressColumns plus a property name. The attribute and a
                    // non-null value are both required.
                    var dbCols = (NCAddressColumns)(info.GetCustomAttributes(typeof(NCAddressColumns), true)).First();
                    var addy = info.GetValue(data, null);

                    //build address fields
                    string prefix = dbCols.PrefixPhysical;
                    // PhysicalAddress serves only as a list of field names. The values are read
                    // from the actual address object by name, so that type must expose a property
                    // of each name.
                    var ca = new PhysicalAddress();

                    //build db values
                    var addProps = ca.GetType().GetProperties();
                    foreach (var prop in addProps)
                    {
                        var addObj = addy.GetType().GetProperty(prop.Name);
                        var propName = prop.Name;

                        sbColumn.AppendLine("," + prefix + propName);

                        object propValue = addObj.GetValue(addy, null);

                        // With PrefixPhysical "Bill" and property City, for example, the column is
                        // BillCity and the value is the variable @BillCity. A null property value
                        // is stored as the fixed form of an empty string.
                        var param = new SQLParameterInfo()
                        {
                            ParameterName = "@" + prefix + propName,
                            ParameterValue = DBFunc.FixString(propValue != null ? propValue.ToString() : string.Empty)
                        };
                        SqlParameters.Add(param);
                        sbValues.AppendLine("," + param.ParameterName);
                    }

                    //build contact fields
                    if (!dbCols.ExcludeContact)
                    {
                        var cc = new AddressContact();
                        prefix = dbCols.PrefixContact;

                        //build db values
                        var contactProps = cc.GetType().GetProperties();
                        foreach (var prop in contactProps)
                        {
                            var contactObj = addy.GetType().GetProperty(prop.Name);
                            var propName = prop.Name;

                            sbColumn.AppendLine("," + prefix + propName);

                            object propValue = contactObj.GetValue(addy, null);

                            var param = new SQLParameterInfo()
                            {
                                ParameterName = "@" + prefix + propName,
                                ParameterValue = DBFunc.FixString(propValue != null ? propValue.ToString() : string.Empty)
                            };
                            SqlParameters.Add(param);
                            sbValues.AppendLine("," + param.ParameterName);
                        }
                    }

                    //build customer address extended fields
                    if (t == typeof(CustomerAddress))
                    {
                        // Website uses whatever prefix was set last: the contact prefix when
                        // contacts were included, otherwise the physical prefix.
                        var cca = (CustomerAddress)addy;

                        sbColumn.AppendLine("," + prefix + "Website");

                        var param = new SQLParameterInfo()
                        {
                            ParameterName = "@" + prefix + "Website",
                            ParameterValue = DBFunc.FixString(cca.Website)
                        };
                        SqlParameters.Add(param);
                        sbValues.AppendLine("," + param.ParameterName);
                    }

                }
                else if (t == typeof(Person))
                {
                    //person
                    var person = info.GetValue(data, null);

                    // Every public property of the actual Person object becomes a column of the
                    // same name, with a variable named @ plus that name. Two such properties with
                    // equal names in one entity would clash.
                    var personProps = person.GetType().GetProperties();
                    foreach (var prop in personProps)
                    {
                        sbColumn.AppendLine("," + prop.Name);

                        var valObj = person.GetType().GetProperty(prop.Name);
                        object propValue = valObj.GetValue(person, null);

                        var param = new SQLParameterInfo()
                        {
                            ParameterName = "@" + prop.Name,
                            ParameterValue = DBFunc.FixString(((propValue != null) ? propValue.ToString() : string.Empty))
                        };
                        SqlParameters.Add(param);
                        sbValues.AppendLine("," + param.ParameterName);
                    }
                }
                else if (t == typeof(LinkedLineItemInfo))
                {
                    // The line-item link is written only when NCDocLineItemRef is present.
                    // TranType is written as its integer value, and DocNo, LineNo and ShipToId are
                    // appended as raw text, without DBFunc formatting.
                    object[] atts = info.GetCustomAttributes(typeof(NCDocLineItemRef), true);

                    if (atts != null && atts.Count() > 0)
                    {
                        var items = (LinkedLineItemInfo)info.GetValue(data, null);
                        var dbCols = (NCDocLineItemRef)atts.First();

                        if (dbCols.TranType.Length > 0)
                        {
                            sbColumn.AppendLine("," + dbCols.TranType);
                            sbValues.AppendLine("," + (int)items.TranType);
                        }

                        if (string.IsNullOrEmpty(dbCols.PromiseDate) == false)
                        {
                            sbColumn.AppendLine("," + dbCols.PromiseDate);
                            sbValues.AppendLine("," + DBFunc.FixDate(items.PromiseDate));
                        }

                        if (dbCols.DocNo.Length > 0)
                        {
                            sbColumn.AppendLine("," + dbCols.DocNo);
                            sbValues.AppendLine("," + items.DocNo);
                        }

                        if (dbCols.LineNo.Length > 0)
                        {
                            sbColumn.AppendLine("," + dbCols.LineNo);
                            sbValues.AppendLine("," + items.LineNo);
                        }

                        if (string.IsNullOrEmpty(dbCols.ShipToId) == false)
                        {
                            sbColumn.AppendLine("," + dbCols.ShipToId);
                            sbValues.AppendLine("," + items.ShipToId);
                        }

                    }
                }
                else if (t == typeof(DependencyInfo))
                {
                    // Same mapping as for linked line items, but the LineNo column receives
                    // LineNoOrStepId and there is no ShipToId column.
                    object[] atts = info.GetCustomAttributes(typeof(NCDocLineItemRef), true);

                    if (atts != null && atts.Count() > 0)
                    {
                        var items = (DependencyInfo)info.GetValue(data, null);
                        var dbCols = (NCDocLineItemRef)atts.First();

                        if (dbCols.TranType.Length > 0)
                        {
                            sbColumn.AppendLine("," + dbCols.TranType);
                            sbValues.AppendLine("," + (int)items.TranType);
                        }

                        if (string.IsNullOrEmpty(dbCols.PromiseDate) == false)
                        {
                            sbColumn.AppendLine("," + dbCols.PromiseDate);
                            sbValues.AppendLine("," + DBFunc.FixDate(items.PromiseDate));
                        }

                        if (dbCols.DocNo.Length > 0)
                        {
                            sbColumn.AppendLine("," + dbCols.DocNo);
                            sbValues.AppendLine("," + items.DocNo);
                        }

                        if (dbCols.LineNo.Length > 0)
                        {
                            sbColumn.AppendLine("," + dbCols.LineNo);
                            sbValues.AppendLine("," + items.LineNoOrStepId);
                        }
                    }
                }
                else if (t == typeof(LinkedDocInfo))
                {
                    object[] atts = info.GetCustomAttributes(typeof(NCDocRef), true);

                    if (atts != null && atts.Count() > 0)
                    {
                        var doc = (LinkedDocInfo)info.GetValue(data, null);
                        var dbCols = (NCDocRef)atts.First();

                        // A null linked document adds no columns even when the attribute is
                        // present.
                        if (doc != null)
                        {
                            if (dbCols.TranType.Length > 0)
                            {
                                sbColumn.AppendLine("," + dbCols.TranType);
                                sbValues.AppendLine("," + (int)doc.TranType);
                            }

                            if (dbCols.DocNo.Length > 0)
                            {
                                sbColumn.AppendLine("," + dbCols.DocNo);
                                sbValues.AppendLine("," + doc.DocNo);
                            }
                        }
                    }
                }
                else if (t == typeof(RecordInfoDetail))
                {
                    // for system fields
                    object[] atts = info.GetCustomAttributes(typeof(NCRecordInfoColumns), true);

                    if (atts != null && atts.Count() > 0)
                    {
                        var rd = (RecordInfoDetail)info.GetValue(data, null);
                        var dbCols = (NCRecordInfoColumns)atts.First();

                        // SetSaveDates fills the dates before they are read below, so the casts to
                        // DateTime rely on that call having set them.
                        var format = new DateIntervalInfo(AppSession);
                        format.SetSaveDates(rd);

                        // modified by
                        rd.ModifiedBy = AppSession.UserName;
                        // On insert the creator and the last editor are the same user, and the
                        // next line makes the created date equal the modified date.
                        rd.CreatedBy = rd.ModifiedBy;

                        //created date is now modified date
                        rd.CreatedDate = rd.ModifiedDate;

                        // modified date
                        if (dbCols.ModifiedDate.Length > 0)
                        {
                            sbColumn.AppendLine("," + dbCols.ModifiedDate);
                            sbValues.AppendLine("," + DBFunc.FixDate((DateTime)rd.ModifiedDate));
                        }

                        if (dbCols.CreatedDate.Length > 0)
                        {
                            sbColumn.AppendLine("," + dbCols.CreatedDate);
                            sbValues.AppendLine("," + DBFunc.FixDate((DateTime)rd.CreatedDate));
                        }

                        if (dbCols.ModifiedBy.Length > 0)
                        {
                            sbColumn.AppendLine("," + dbCols.ModifiedBy);
                            sbValues.AppendLine("," + DBFunc.FixString(rd.ModifiedBy));
                        }

                        if (dbCols.CreatedBy.Length > 0)
                        {
                            sbColumn.AppendLine("," + dbCols.CreatedBy);
                            sbValues.AppendLine("," + DBFunc.FixString(rd.CreatedBy));
                        }
                    }
                }
                else
                {
                    // the absence of a column attribute
                    // doesnt mean we skip the field.
                    object[] atts = info.GetCustomAttributes(typeof(NCColumn), true);

                    // Plain properties map to a column of the same name unless an NCColumn
                    // attribute renames it. The attribute also supplies the empty-string and
                    // zero-enum options passed to GetFixedValue.
                    var allowEmptyString = false;
                    var setEnumToNullIfZero = false;

                    if (atts != null && atts.Count() > 0)
                    {
                        var att = (NCColumn)atts.First();

                        colName = att.Name;
                        allowEmptyString = att.AllowEmptyString;
                        setEnumToNullIfZero = att.SetEnumToNullIfZero;

                    }

                    // The id column is matched case-insensitively. For auto-number tables it is
                    // left out entirely and the database assigns the value.
                    if (IdCol.ToLower() == colName.ToLower())
                    {
                        // no autonumber
                        if (!_isAutoNumber)
                        {
                            var idVal = Convert.ToInt32(data.GetType().GetProperty(info.Name).GetValue(data, null));

                            //auto generate id
                            if (idVal == 0)
                            {
                                sbColumn.AppendLine("," + "[" + colName + "]");

                                int id = GetNextID();
                                info.SetValue(data, id, null);//write back to original object
                                sbValues.AppendLine("," + id.ToString());
                            }
                            else //use specified ID
                            {
                                sbColumn.AppendLine("," + "[" + colName + "]");
                                sbValues.AppendLine("," + idVal.ToString());
                            }
                        }
                    }
                    else
                    {
                        sbColumn.AppendLine("," + "[" + colName + "]");
                        // GetFixedValue returns the text placed in VALUES and may fill param. The
                        // column name after "@" gives the variable name, so Qty becomes @Qty.
                        var param = new SQLParameterInfo() { ParameterName = "@" + colName };

                        sbValues.AppendLine("," + GetFixedValue(info, info.GetValue(data, null),
                            allowEmptyString, setEnumToNullIfZero, param));

                        // Only parameters that received a value are declared, so a value written
                        // inline does not create an unused variable.
                        if (string.IsNullOrEmpty(param.ParameterValue) == false)
                            SqlParameters.Add(param);
                    }
                }
            }

            var hasCustomFields = false;
            CustomFieldDataService cfDataSvc = null;

            // Custom fields are handled only when a CustomFields property survived the
            // NCExcludeFromSave filter. The data service shares this service's DB.
            if ((from p in columns where p.Name == "CustomFields" select p).Count() > 0)
            {
                hasCustomFields = true;
                cfDataSvc = new CustomFieldDataService(AppSession);
                cfDataSvc.DB = DB;
            }

            // INSERT INTO BEGIN
            var insertSQL = " ( " + sbColumn.ToString().Substring(1); // remove first stray ","

            if (hasCustomFields)
            {
                // Custom field column names go after the entity columns and before the closing
                // parenthesis, in the same order as their values below.
                insertSQL += cfDataSvc.BuildSQLFieldNamesNonUpdate(TableName, null, false, "").ToString();
            }

            // END - INSERT ITEMS
            insertSQL = insertSQL + ")" + "\r\n" +
                " VALUES" + " (" + sbValues.ToString().Substring(1);  // remove first stray ","

            // INSERT CUSTOM FIELDS
            if (hasCustomFields)
            {
                // The custom field values join the VALUES list. SqlParameters is passed in, and
                // the declaration loop runs only after this call.
                var cf = (List<CustomFieldData>)data.GetType().GetProperty("CustomFields").GetValue(data, null);
                insertSQL += cfDataSvc.BuildSQL(cf, TableName, SQLStmtTypeEnum.ncINSERT, false, null,
                    SqlParameters).ToString();
            }

            insertSQL += ")"; // add closing brace


            // DELCARE PARAMETERS
            var pSb = new StringBuilder();
            // Each variable is declared as nvarchar(max) and set to its fixed value text ahead of
            // the INSERT, so the SQL Server column type handles any conversion on insert.
            foreach (var param in SqlParameters)
            {
                pSb.AppendLine(string.Format(" declare {0} nvarchar(max) ", param.ParameterName));
                pSb.AppendLine(string.Format(" set {0}={1} ", param.ParameterName, param.ParameterValue));
            }

            // MAIN INSERT
            pSb.AppendLine("INSERT INTO [" + _tablename + "] ");
            insertSQL = pSb.ToString() + insertSQL;

            // RETURN SCOPE_IDENTITY IF AUTONUMBER
            if (_isAutoNumber)
                insertSQL += "\r\n" + "SELECT SCOPE_IDENTITY()";
            // For auto-number tables the batch ends with SELECT SCOPE_IDENTITY(), which returns
            // the new key to whoever runs it.
            return insertSQL;
        }

    }
}
