/*
 * Builds the text of a T-SQL UPDATE batch for one record of type T by reflecting over its
 * writable, non-collection properties and turning each into one or more "column = value"
 * assignments. Reference, external-sync, audit, linked-document, tax, address, person and plain
 * properties each have their own branch, steered by the NC* attributes that name their columns.
 * Values that go through variables are gathered in the shared SqlParameters list, which is reset
 * on each call and later emitted as declared nvarchar(max) variables ahead of the UPDATE. Custom
 * fields are appended by a separate service that adds to the same list, and the WHERE clause keys
 * on the id column, plus default filters for documents and address records.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Text;

namespace FenneNix
{
    public partial class DataServiceAttributes<T> where T : new()
    {

        /// <summary>
        /// Returns one string made of the declare/set lines, then "UPDATE [table]", then " SET "
        /// with the assignments, any custom-field SQL, and the WHERE clause. It also changes the
        /// passed object: audit fields are stamped, and SyncDateTime and CreatedDate are rewritten
        /// through AppSession.GetSaveDateTime.
        /// </summary>
        internal string BuildUpdateSQL(T data)
        {
            // Each assignment is appended on its own line with a leading comma; the first comma is
            // cut off later by Substring(1).
            StringBuilder sbColumns = new StringBuilder();
            // A fresh list per call; GetFixedValue and the custom-field builder add to it too, and
            // every entry becomes a declared variable at the end.
            SqlParameters = new List<SQLParameterInfo>();
            // Properties carrying NCExcludeFromSave, including inherited attributes, are dropped
            // here. The query is deferred, so Count() and ElementAt(i) in the loop run it again on
            // each pass.
            var props = from p in data.GetType().GetProperties(ReflectionHelper.GetFlags(false)).Where(p => p.GetCustomAttributes(typeof(NCExcludeFromSave), true).Count() == 0)
                        select p;
            var tColl = typeof(ICollection<>);
            PropertyInfo theProp;
            Type t;
            string name;
            object[] attr;
            for (int i = 0; i <= props.Count() - 1; i++)
            {
                theProp = props.ElementAt(i);
                t = theProp.PropertyType;
                name = theProp.Name;

                // Read-only properties are skipped because the record cannot be loaded back into
                // them.
                if (theProp.CanWrite == false)
                {
                    continue;
                }
                // Catches a property typed as ICollection<X> itself; types that implement it, such
                // as List<X> or arrays, are caught by the next check.
                if (t.IsGenericType && tColl.IsAssignableFrom(t.GetGenericTypeDefinition()))
                {
                    continue;
                }
                if (t.GetInterfaces().Any(x => x.IsGenericType && x.GetGenericTypeDefinition() == tColl))
                {
                    continue;
                }
                // Matches whole property names only; address sub-fields are excluded further down
                // with dotted names such as "Prop.City".
                if (ExcludeProperties != null && ExcludeProperties.Contains(theProp.Name))
                {
                    continue;
                }
                // Reference properties write their Id into the foreign-key column named by
                // NCJoinField; without that attribute the column name stays the property name.
                if (t == typeof(EntityRef) || t == typeof(LineItemSaleTaxCodeRef))
                {
                    attr = theProp.GetCustomAttributes(typeof(NCJoinField), true);
                    if (attr != null && attr.Count() > 0)
                    {
                        NCJoinField f = (NCJoinField)attr.First<object>();
                        name = f.ForeignKey;

                        if (t == typeof(LineItemSaleTaxCodeRef))
                        {
                            // A tax-code reference with a nonzero Id also writes three prefixed
                            // columns, e.g. a prefix "Ln" gives [LnIsTaxable], [LnFedTaxRate] and
                            // [LnStateTaxRate].
                            string pref = f.PrefixForLineItemSaleTaxCodeRef;
                            LineItemSaleTaxCodeRef l = (LineItemSaleTaxCodeRef)theProp.GetValue(data, null);
                            if (l != null && l.Id != 0)
                            {
                                sbColumns.AppendLine(",[" + pref + "IsTaxable] = " + DBFunc.FixBool(l.IsTaxable));
                                sbColumns.AppendLine(",[" + pref + "FedTaxRate] = " + DBFunc.FixNonString(l.FedTaxRate));
                                sbColumns.AppendLine(",[" + pref + "StateTaxRate] = " + DBFunc.FixNonString(l.StateTaxRate));
                            }
                        }
                    }

                    // A missing reference is written as NULL, and so is a tax-code reference whose
                    // Id is 0. Otherwise the Id goes in through FixNonString.
                    EntityRef er = (EntityRef)theProp.GetValue(data, null);
                    if (er != null)
                    {
                        if (t == typeof(LineItemSaleTaxCodeRef))
                        {
                            if (((LineItemSaleTaxCodeRef)theProp.GetValue(data, null)).Id != 0)
                            {
                                sbColumns.AppendLine(",[" + name + "] = " + DBFunc.FixNonString(er.Id));
                            }
                            else
                            {
                                sbColumns.AppendLine(",[" + name + "] = NULL");
                            }
                        }
                        else
                        {
                            sbColumns.AppendLine(",[" + name + "] = " + DBFunc.FixNonString(er.Id));
                        }
                    }
                    else
                    {
                        sbColumns.AppendLine(",[" + name + "] = NULL");
                    }

                }
                else if (t == typeof(ExternalRef))
                {
                    // Fixed column names are used whatever the property is called. A null value
                    // writes nothing, so those columns keep their stored values.
                    ExternalRef er = (ExternalRef)theProp.GetValue(data, null);
                    if (er != null)
                    {
                        sbColumns.AppendLine(",ListID=" + DBFunc.FixString(er.Id));
                        sbColumns.AppendLine(",EditSequence=" + DBFunc.FixString(er.EditSequence));
                        sbColumns.AppendLine(",SyncQB=" + DBFunc.FixBool(er.IsSynced));
                    }
                }
                else if (t == typeof(DocExternalRef))
                {
                    DocExternalRef r = (DocExternalRef)theProp.GetValue(data, null);

                    if (r != null)
                    {
                        // Column names come from NCDocExternalRefColumns. The id column is always
                        // written, and each other column only when the attribute names it. Without
                        // the attribute nothing is written.
                        attr = theProp.GetCustomAttributes(typeof(NCDocExternalRefColumns), true);
                        if (attr.Count() != 0)
                        {
                            NCDocExternalRefColumns c = (NCDocExternalRefColumns)attr.FirstOrDefault<object>();
                            sbColumns.AppendLine(string.Format(",{0}=", c.IdCol) + DBFunc.FixString(r.Id));
                            if (!string.IsNullOrEmpty(c.RefNoCol))
                            {
                                sbColumns.AppendLine(string.Format(",{0}=", c.RefNoCol) + DBFunc.FixString(r.RefNo));
                            }
                            if (!string.IsNullOrEmpty(c.SyncQBCol))
                            {
                                // The column named SyncQBCol receives PreventSync, not a synced
                                // flag.
                                sbColumns.AppendLine(string.Format(",{0}=", c.SyncQBCol) + DBFunc.FixBool(r.PreventSync));
                            }
                            if (!string.IsNullOrEmpty(c.EditSeqCol))
                            {
                                sbColumns.AppendLine(string.Format(",{0}=", c.EditSeqCol) + DBFunc.FixString(r.EditSequence));
                            }
                            if (!string.IsNullOrEmpty(c.JETxnIdCol))
                            {
                                sbColumns.AppendLine(string.Format(",{0}=", c.JETxnIdCol) + DBFunc.FixString(r.JEId));
                            }
                            if (!string.IsNullOrEmpty(c.SyncDateTimeCol))
                            {
                                if (r.SyncDateTime.HasValue)
                                {
                                    // The converted time is stored back on the object before it is
                                    // written, so the caller sees the save-time value afterwards.
                                    r.SyncDateTime = AppSession.GetSaveDateTime(r.SyncDateTime.Value);
                                }
                                sbColumns.AppendLine(string.Format(",{0}=", c.SyncDateTimeCol) + DBFunc.FixDateN(r.SyncDateTime));
                            }
                        }
                    }
                }
                else if (t == typeof(RecordInfoDetail))
                {
                    // Audit info stamps ModifiedBy with the session user and lets
                    // DateIntervalInfo.SetSaveDates fill the save dates. CreatedDate is converted
                    // on the object but is not written, so an update never touches the creation
                    // columns. An empty column name in the attribute skips that column.
                    attr = theProp.GetCustomAttributes(typeof(NCRecordInfoColumns), true);
                    if (attr != null && attr.Count() > 0)
                    {
                        RecordInfoDetail r = (RecordInfoDetail)theProp.GetValue(data, null);
                        NCRecordInfoColumns f = (NCRecordInfoColumns)attr.First<object>();
                        r.ModifiedBy = AppSession.UserName;
                        DateIntervalInfo d = new DateIntervalInfo(AppSession);
                        d.SetSaveDates(r);
                        if (r.CreatedDate.HasValue)
                        {
                            r.CreatedDate = AppSession.GetSaveDateTime(r.CreatedDate.Value);
                        }
                        // The cast needs ModifiedDate to hold a value after SetSaveDates.
                        if (f.ModifiedDate.Length > 0) { sbColumns.AppendLine("," + f.ModifiedDate + " = " + DBFunc.FixDate((DateTime)r.ModifiedDate)); }
                        if (f.ModifiedBy.Length > 0) { sbColumns.AppendLine("," + f.ModifiedBy + " = " + DBFunc.FixString(r.ModifiedBy)); }
                    }
                }
                else if (t == typeof(DependencyInfo))
                {
                    // TranType is written as its integer enum value. DocNo and LineNoOrStepId are
                    // appended as their ToString text, not through FixString.
                    attr = theProp.GetCustomAttributes(typeof(NCDocLineItemRef), true);
                    if (attr != null && attr.Count() > 0)
                    {
                        DependencyInfo r = (DependencyInfo)theProp.GetValue(data, null);
                        NCDocLineItemRef f = (NCDocLineItemRef)attr.First<object>();
                        if (f.TranType.Length > 0) { sbColumns.AppendLine("," + f.TranType + " = " + ((int)r.TranType).ToString()); }
                        if (!string.IsNullOrEmpty(f.PromiseDate)) { sbColumns.AppendLine("," + f.PromiseDate + " = " + DBFunc.FixDate(r.PromiseDate)); }
                        if (f.DocNo.Length > 0) { sbColumns.AppendLine("," + f.DocNo + " = " + r.DocNo); }
                        if (f.LineNo.Length > 0) { sbColumns.AppendLine("," + f.LineNo + " = " + r.LineNoOrStepId); }
                    }
                }
                else if (t == typeof(LinkedLineItemInfo))
                {
                    // Same layout as the DependencyInfo branch, but with LineNo and an optional
                    // ShipToId column.
                    attr = theProp.GetCustomAttributes(typeof(NCDocLineItemRef), true);
                    if (attr != null && attr.Count() > 0)
                    {
                        LinkedLineItemInfo r = (LinkedLineItemInfo)theProp.GetValue(data, null);
                        NCDocLineItemRef f = (NCDocLineItemRef)attr.First<object>();
                        if (f.TranType.Length > 0) { sbColumns.AppendLine("," + f.TranType + " = " + ((int)r.TranType).ToString()); }
                        if (!string.IsNullOrEmpty(f.PromiseDate)) { sbColumns.AppendLine("," + f.PromiseDate + " = " + DBFunc.FixDate(r.PromiseDate)); }
                        if (f.DocNo.Length > 0) { sbColumns.AppendLine("," + f.DocNo + " = " + r.DocNo); }
                        if (f.LineNo.Length > 0) { sbColumns.AppendLine("," + f.LineNo + " = " + r.LineNo); }
                        if (!string.IsNullOrEmpty(f.ShipToId)) { sbColumns.AppendLine("," + f.ShipToId + " = " + r.ShipToId); }
                    }
                }
                else if (t == typeof(LinkedDocInfo))
                {
                    attr = theProp.GetCustomAttributes(typeof(NCDocRef), true);
                    if (attr != null && attr.Count() > 0)
                    {
                        LinkedDocInfo r = (LinkedDocInfo)theProp.GetValue(data, null);
                        NCDocRef f = (NCDocRef)attr.FirstOrDefault<object>();

                        // Of the three linked-info branches, only this one skips a null value.
                        if (r != null && f != null)
                        {
                            if (f.TranType.Length > 0) { sbColumns.AppendLine("," + f.TranType + " = " + ((int)r.TranType).ToString()); }
                            if (f.DocNo.Length > 0) { sbColumns.AppendLine("," + f.DocNo + " = " + r.DocNo); }
                        }
                    }
                }
                else if (t == typeof(SalesTaxInfo))
                {
                    attr = theProp.GetCustomAttributes(typeof(NCSalesTaxInfoFields), true);
                    SalesTaxInfo r = (SalesTaxInfo)theProp.GetValue(data, null);
                    // Here the attribute is required: First() throws when the property lacks
                    // NCSalesTaxInfoFields.
                    NCSalesTaxInfoFields f = (NCSalesTaxInfoFields)attr.First<object>();
                    if (f.TaxableAmountField.Length > 0) { sbColumns.AppendLine("," + f.TaxableAmountField + " = " + DBFunc.FixNonString(r.TaxableAmount)); }
                    if (f.TaxAmountField.Length > 0) { sbColumns.AppendLine("," + f.TaxAmountField + " = " + DBFunc.FixNonString(r.TaxAmount)); }
                }
                else if (t == typeof(Address) || t == typeof(CustomerAddress))
                {
                    //handle physical address
                    NCAddressColumns a = (NCAddressColumns)theProp.GetCustomAttributes(typeof(NCAddressColumns), true).First<object>();
                    object o = theProp.GetValue(data, null);
                    // Each public property of PhysicalAddress becomes both a variable and a
                    // column, prefixed, with its value read from the actual object by the same
                    // name. For example, prefix "Bill" and property City give "BillCity =
                    // @BillCity". A null value becomes an empty string before FixString.
                    string pref = a.PrefixPhysical;
                    PhysicalAddress pa = new PhysicalAddress();
                    foreach (PropertyInfo pi in pa.GetType().GetProperties())
                    {
                        // Sub-fields are excluded by "PropertyName.SubField", e.g. "ShipTo.City".
                        if (ExcludeProperties != null && ExcludeProperties.Contains(theProp.Name + "." + pi.Name))
                        {
                            continue;
                        }
                        object value = o.GetType().GetProperty(pi.Name).GetValue(o, null);
                        string svalue = string.Empty;
                        if (value != null) { svalue = value.ToString(); }

                        SQLParameterInfo p = new SQLParameterInfo { ParameterName = "@" + pref + pi.Name, ParameterValue = DBFunc.FixString(svalue) };
                        SqlParameters.Add(p);

                        sbColumns.AppendLine("," + pref + pi.Name + " = " + p.ParameterName);
                    }

                    //handle contact 
                    if (!a.ExcludeContact)
                    {
                        AddressContact ac = new AddressContact();
                        // pref is reassigned here, and the Website block below uses whatever pref
                        // holds: the contact prefix normally, the physical prefix when
                        // ExcludeContact is set.
                        pref = a.PrefixContact;
                        foreach (PropertyInfo pi in ac.GetType().GetProperties())
                        {
                            if (ExcludeProperties != null && ExcludeProperties.Contains(theProp.Name + "." + pi.Name))
                            {
                                continue;
                            }
                            object value = o.GetType().GetProperty(pi.Name).GetValue(o, null);

                            SQLParameterInfo p = new SQLParameterInfo { ParameterName = "@" + pref + pi.Name, ParameterValue = DBFunc.FixString((value != null ? value.ToString() : string.Empty)) };
                            SqlParameters.Add(p);
                            sbColumns.AppendLine("," + pref + pi.Name + " = " + p.ParameterName);
                        }
                    }

                    //handle website
                    if (t == typeof(CustomerAddress) && (ExcludeProperties == null || ExcludeProperties != null && !ExcludeProperties.Contains(theProp.Name + ".Website")))
                    {
                        // Only CustomerAddress has a Website, and "Prop.Website" in
                        // ExcludeProperties suppresses it.
                        CustomerAddress ca = (CustomerAddress)o;
                        SQLParameterInfo p = new SQLParameterInfo { ParameterName = "@" + pref + "Website", ParameterValue = DBFunc.FixString(ca.Website) };
                        SqlParameters.Add(p);
                        sbColumns.AppendLine("," + pref + "Website = " + p.ParameterName);
                    }

                }
                else if (t == typeof(Person))
                {
                    // Properties are taken from the runtime object and have no prefix, so the
                    // column and variable names equal the property names.
                    object o = theProp.GetValue(data, null);
                    foreach (PropertyInfo pi in o.GetType().GetProperties())
                    {
                        object value = pi.GetValue(o, null);
                        SQLParameterInfo p = new SQLParameterInfo { ParameterName = "@" + pi.Name, ParameterValue = DBFunc.FixString((value != null ? value.ToString() : string.Empty)) };
                        SqlParameters.Add(p);
                        sbColumns.AppendLine("," + pi.Name + " = " + p.ParameterName);
                    }
                }
                else
                {
                    // Plain properties can be renamed by NCColumn, which also supplies the
                    // empty-string and enum-zero flags passed to GetFixedValue.
                    bool allowEmptyString = false;
                    attr = theProp.GetCustomAttributes(typeof(NCColumn), true);
                    bool setEnumToNullIfZero = false;
                    if (attr != null && attr.Count() > 0)
                    {
                        NCColumn c = (NCColumn)attr.First<object>();
                        name = c.Name;
                        allowEmptyString = c.AllowEmptyString;
                        setEnumToNullIfZero = c.SetEnumToNullIfZero;
                    }
                    // The id column is skipped (case-insensitive compare), so the key is never in
                    // the SET list and serves only in the WHERE clause.
                    if (IdCol.ToLower() != name.ToLower())
                    {
                        SQLParameterInfo p = new SQLParameterInfo { ParameterName = "@" + name };
                        sbColumns.AppendLine(",[" + name + "] = " + GetFixedValue(theProp, theProp.GetValue(data, null), allowEmptyString, setEnumToNullIfZero, p));
                        // GetFixedValue returns the SQL text for the value and may fill
                        // p.ParameterValue; p is kept only in that case.
                        if (!string.IsNullOrEmpty(p.ParameterValue)) { SqlParameters.Add(p); }
                    }
                }
            }

            // Substring(1) drops the first assignment's leading comma. If no assignment was
            // produced, sbColumns is empty and Substring(1) throws.
            string s = " SET " + sbColumns.ToString().Substring(1);

            //build custom fields
            if (props.Where(p => p.Name == "CustomFields").Count() > 0)
            {
                // Runs only when a property named CustomFields survived the exclusion filter. The
                // service shares this instance's DB and adds its variables to SqlParameters, and
                // its SQL is appended after the SET assignments.
                CustomFieldDataService cfd = new CustomFieldDataService(AppSession);
                cfd.DB = DB;

                // The cast requires the property to hold a List<CustomFieldData>.
                List<CustomFieldData> customFields = (List<CustomFieldData>)data.GetType().GetProperty("CustomFields").GetValue(data, null);
                s += cfd.BuildSQL(customFields, TableName, SQLStmtTypeEnum.ncUPDATE, false, ExcludeProperties, SqlParameters).ToString();
            }

            StringBuilder decl = new StringBuilder();
            // Declarations are built after the custom-field step, so its variables are included.
            // Each ParameterValue is already SQL literal text from FixString, so it is placed as
            // is after the equals sign.
            foreach (SQLParameterInfo p in SqlParameters)
            {
                decl.AppendLine(string.Format(" declare {0} nvarchar(max) ", p.ParameterName));
                decl.AppendLine(string.Format(" set {0}={1} ", p.ParameterName, p.ParameterValue));
            }
            // The declare block comes first so that the SET clause can refer to the variables.
            decl.AppendLine(" UPDATE [" + _tablename + "] ");
            s = decl.ToString() + s;

            string where = string.Empty;

            // IAORecord and IAORecordBig records are keyed by Id; any other type is treated as
            // IDoc and keyed by DocNo.
            if (data is IAORecord)
            {
                IAORecord rec = (IAORecord)(object)data;
                where = " WHERE " + _IdCol + "=" + rec.Id.ToString();
            }
            else if (data is IAORecordBig)
            {
                IAORecordBig rec = (IAORecordBig)(object)data;
                where = " WHERE " + _IdCol + "=" + rec.Id.ToString();
            }
            else
            {
                IDoc rec = (IDoc)(object)data;
                where = " WHERE " + _IdCol + "=" + rec.DocNo.ToString();
            }

            // Default filters are added as AND conditions only for documents and address records.
            // PopulateFilterFieldNames first fills them from the record.
            if (data is IDoc || data is CustomerAddress || data is VendorAddress)
            {
                if (DefaultFilters != null)
                {
                    PopulateFilterFieldNames(this.DefaultFilters, data);
                    foreach (FilterField f in DefaultFilters)
                    {
                        where += " AND ";
                        where += f.BuildFilter(false, this.AppSession);
                    }
                }
            }
            // The batch order is declarations, UPDATE, SET plus custom fields, then WHERE.
            return s + where;
        }
    }
}
