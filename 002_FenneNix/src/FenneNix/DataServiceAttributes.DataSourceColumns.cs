/*
 * Builds the column descriptions a data source needs for the record type T by reading attributes
 * on T's public properties through reflection. Scalar properties yield one column each, while
 * known composite property types (entity and tax-code references, sales tax info, addresses,
 * persons and record info) are expanded into child columns with their own database field names and
 * captions. Columns built from the class itself are cached per language and record type, while
 * tenant custom-field columns are read fresh and appended on every call. The cachedData argument
 * chooses which of these two groups are returned.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace FenneNix
{
    /// <summary>
    /// Used to help parse class definition attributes for database data usage
    /// </summary>
    public partial class DataServiceAttributes<T> where T : new()
    {
        /// <summary>
        /// Build a list of DataSourceColumn objects for a specific class
        /// </summary>
        public List<DataSourceColumn> BuildDataSourceColumns(CacheDataEnum cachedData = CacheDataEnum.Both)
        {
            // Result list handed back to the caller. It is kept apart from the cached list so that
            // custom-field columns appended later never end up inside the cache.
            List<DataSourceColumn> columns = new List<DataSourceColumn>();

            // Custom captions are loaded up front because both the scalar and the child-column
            // paths look them up by property key.
            CustomCaptionService ccs = new CustomCaptionService(AppSession);
            List<CustomCaption> customCaptions = ccs.GetCustomCaptions(RecordType);

            // Tenant alone skips the class-derived columns. System and Both build or fetch them.
            if (cachedData != CacheDataEnum.Tenant)
            {
                // The key combines language and record type, so each language gets its own cached
                // caption set; for example, language "en" and record type Customer give
                // "en-Customer-List_DataSourceColumns".
                string lang = ReflectionHelper.GetSupportedLanguage();
                string cacheKey = $"{lang}-{RecordType}-List_DataSourceColumns";

                // A cache hit copies the cached column references into the result list and skips
                // all reflection below.
                List<DataSourceColumn> cols = (List<DataSourceColumn>)CacheManager.GetCache(cacheKey);
                if (cols != null)
                    columns.AddRange(cols);
                else
                {
                    // T has a new() constraint, so this instance always exists. It is used only
                    // for attribute reads and as the target for UI hint lookups.
                    T testObj = Activator.CreateInstance<T>();
                    string valueProperty = "";
                    string textProperty = "";
                    // A class-level NCDisplayHint names the value and text properties. Without it
                    // both names stay empty, so no column is flagged as value or text property.
                    object[] cntAttr = testObj.GetType().GetCustomAttributes(typeof(NCDisplayHint), true);
                    if (cntAttr.Any())
                    {
                        NCDisplayHint nc = (NCDisplayHint)cntAttr.FirstOrDefault();
                        valueProperty = nc.ValueProperty;
                        textProperty = nc.TextProperty;
                    }

                    // Every property not marked NCExcludeFromSave is a candidate column.
                    var properties = testObj.GetType().GetProperties(ReflectionHelper.GetFlags(false)).Where(p => p.GetCustomAttributes(typeof(NCExcludeFromSave), true).Count() == 0);
                    // Properties marked NCReportField are also collected, so that fields excluded
                    // from saving can still appear as report columns.
                    var reportProperties = testObj.GetType().GetProperties(ReflectionHelper.GetFlags(false)).Where(p => p.GetCustomAttributes(typeof(NCReportField), true).Count() != 0);
                    // Savable properties plus any report field whose name is not already among
                    // them. A property marked both NCExcludeFromSave and NCReportField enters only
                    // through the second set, and no name is visited twice.
                    foreach (var prop in properties.Select(a => a).Union(reportProperties.Where(b => !properties.Select(c => c.Name).ToList().Contains(b.Name))))
                    {
                        string formula = string.Empty;

                        // An NCReportField attribute can drop the property entirely (Include
                        // false) or supply a formula in place of a database field.
                        object att = prop.GetCustomAttributes(typeof(NCReportField), true).FirstOrDefault();
                        bool includeInReport = true;
                        bool canSave = true;
                        //non empty attribute on correct datatype?
                        if (att != null)
                        {
                            NCReportField ncKeyConstraint = (NCReportField)att;
                            includeInReport = ncKeyConstraint.Include;
                            if (ncKeyConstraint.Formula != null)
                            {
                                formula = ncKeyConstraint.Formula;
                            }
                            // Any property carrying NCReportField becomes read-only, even if it is
                            // also savable.
                            canSave = false;
                        }
                        // Properties whose NCReportField sets Include to false produce no column
                        // at all.
                        if (includeInReport)
                        {
                            string fieldCaption = prop.Name;
                            // Caption precedence: a custom caption whose key equals the property
                            // name wins. Failing that, a DisplayAttribute with a ResourceType
                            // supplies a resource string. Otherwise the plain property name is
                            // used.
                            CustomCaption caption = customCaptions.Where(c => c.PropertyKey == prop.Name).FirstOrDefault();
                            if (caption == null)
                            {
                                object[] captionAttrs = prop.GetCustomAttributes(typeof(DisplayAttribute), true);
                                if (captionAttrs.Count() != 0)
                                {
                                    DisplayAttribute da = (DisplayAttribute)captionAttrs.FirstOrDefault();
                                    if (da.ResourceType != null)
                                    {
                                        // The resource is looked up by the property name, not by
                                        // DisplayAttribute.Name. A null result falls back to the
                                        // property name.
                                        fieldCaption = ResourceHelper.GetResourceString(prop.Name, da.ResourceType);
                                        if (fieldCaption == null)
                                            fieldCaption = prop.Name;
                                    }
                                }
                            }
                            else
                            {
                                fieldCaption = caption.Caption;
                            }

                            // Properties that ReflectionHelper.IsObject does not treat as objects
                            // map to exactly one column.
                            if (!ReflectionHelper.IsObject(prop.PropertyType))
                            {
                                DataSourceColumn column = new DataSourceColumn();
                                column.CanSave = canSave;
                                // Plain name comparison against the class-level display hint
                                // picked up above.
                                column.IsTextProperty = prop.Name == textProperty;
                                column.IsValueProperty = prop.Name == valueProperty;
                                column.ParentProperty = prop.Name;
                                // The data type name comes from
                                // ReflectionHelper.GetUnderlyingType, not straight from the
                                // declared property type.
                                column.ParentDataType = ReflectionHelper.GetUnderlyingType(prop.PropertyType).Name;
                                column.DisplayName = fieldCaption;
                                column.UIHint = DataServiceHelper.GetUiHint(testObj, prop.Name);
                                object[] nccAttrs = prop.GetCustomAttributes(typeof(NCColumn), true);
                                column.IsEnum = prop.PropertyType.IsEnum;
                                // Database field choice: an NCColumn name applies only when there
                                // is no formula. A formula sets Formula and leaves DBValueField
                                // unset. Otherwise the property name itself is the field.
                                if (nccAttrs != null && nccAttrs.Count() > 0 && formula.Length == 0)
                                {
                                    NCColumn ncReportConstraint = (NCColumn)nccAttrs.First();
                                    column.DBValueField = ncReportConstraint.Name;
                                }
                                else if (formula.Length != 0)
                                    column.Formula = formula;
                                else
                                    column.DBValueField = prop.Name;
                                columns.Add(column);
                            }
                            else
                            {
                                // Composite properties are instantiated so that their runtime type
                                // can be tested against the known composite kinds below.
                                object objTest = null;
                                try
                                {
                                    objTest = Activator.CreateInstance(prop.PropertyType);
                                }
                                catch (Exception ex)
                                {
                                    // A type that cannot be constructed is logged, and the
                                    // property is skipped without adding any column.
                                    Loggers.ApplicationLogger.Error(ex, ex.Message);
                                    continue;
                                }
                                if (objTest != null)
                                {
                                    // Reference properties produce columns only when they carry
                                    // NCJoinField; without it nothing is added for them.
                                    if (objTest is EntityRef || objTest is LineItemSaleTaxCodeRef)
                                    {
                                        object[] attrs = prop.GetCustomAttributes(typeof(NCJoinField), true);
                                        if (attrs != null && attrs.Count() > 0)
                                        {
                                            NCJoinField ncJoin = (NCJoinField)attrs.First();
                                            if (objTest is LineItemSaleTaxCodeRef)
                                            {
                                                // A tax code reference always expands into these
                                                // three fixed child columns.
                                                string[] fields = new string[] { "IsTaxable", "FedTaxRate", "StateTaxRate" };
                                                LineItemSaleTaxCodeRef obj = new LineItemSaleTaxCodeRef();
                                                string lineItemTaxCodeRefPrefix = ncJoin.PrefixForLineItemSaleTaxCodeRef;
                                                foreach (string f in fields)
                                                {
                                                    DataSourceColumn col = new DataSourceColumn();
                                                    PropertyInfo childProp = obj.GetType().GetProperty(f);
                                                    col.CanSave = canSave;
                                                    col.ParentProperty = prop.Name;
                                                    col.ParentDataType = prop.PropertyType.Name;
                                                    col.ChildProperty = childProp.Name;
                                                    col.ChildDataType = ReflectionHelper.GetUnderlyingType(childProp.PropertyType).Name;
                                                    // The field is the join prefix followed by the child
                                                    // name; for example, the prefix "Line" with
                                                    // FedTaxRate gives "LineFedTaxRate".
                                                    col.DBValueField = lineItemTaxCodeRefPrefix + childProp.Name;
                                                    // Child custom captions are keyed "Parent.Child",
                                                    // for example "TaxCode.IsTaxable".
                                                    CustomCaption childCaption = customCaptions.Where(c => c.PropertyKey == $"{col.ParentProperty}.{col.ChildProperty}").FirstOrDefault();
                                                    col.UIHint = DataServiceHelper.GetUiHint(obj, childProp.Name);
                                                    // The default child caption is the parent caption, a
                                                    // space, then the child name; an empty parent
                                                    // caption leaves only the child name.
                                                    col.DisplayName = (!string.IsNullOrEmpty(fieldCaption) ? fieldCaption + " " : string.Empty) + childProp.Name;
                                                    if (col.ChildProperty == "Id")
                                                    {
                                                        col.ChildProperty = col.ChildProperty + " Id";
                                                    }
                                                    col.DropDownSourceName = ncJoin.RecordType.ToString();
                                                    object[] celDataTypeAttrs = childProp.GetCustomAttributes(typeof(DisplayAttribute), true);
                                                    if (celDataTypeAttrs.Count() != 0)
                                                    {
                                                        DisplayAttribute da = (DisplayAttribute)celDataTypeAttrs.FirstOrDefault();
                                                        if (da.ResourceType != null)
                                                        {
                                                            // A resource-based child caption keeps the parent
                                                            // caption prefix. It is overridden in turn by a
                                                            // child custom caption just below.
                                                            col.DisplayName = (!string.IsNullOrEmpty(fieldCaption) ? fieldCaption + " " : string.Empty) + ResourceHelper.GetResourceString(childProp.Name, da.ResourceType);
                                                        }
                                                    }
                                                    // The custom caption is applied last, so it replaces
                                                    // both the default and the resource-based caption.
                                                    if (childCaption != null)
                                                    {
                                                        col.DisplayName = childCaption.Caption;
                                                    }
                                                    columns.Add(col);
                                                }
                                            }
                                            else
                                            {
                                                // Any other reference becomes one foreign-key column
                                                // that keeps the join attribute, so later code can
                                                // resolve the referenced record.
                                                DataSourceColumn column = new DataSourceColumn();
                                                column.ParentProperty = prop.Name;
                                                column.ParentDataType = prop.PropertyType.Name;
                                                // The stored value is the foreign key named on the
                                                // join attribute, not the property name.
                                                column.DBValueField = ncJoin.ForeignKey;
                                                column.CanSave = canSave;
                                                column.NCJoin = ncJoin;
                                                // Caption gets " Id" appended to show that the
                                                // column holds the referenced key.
                                                column.DisplayName = fieldCaption + " Id";
                                                column.DropDownSourceName = ncJoin.RecordType.ToString();
                                                columns.Add(column);
                                            }
                                        }


                                    }
                                    else if (objTest is SalesTaxInfo)
                                    {
                                        // A SalesTaxInfo property must carry NCSalesTaxInfoFields;
                                        // the First call below throws when it is absent.
                                        object[] attrs = prop.GetCustomAttributes(typeof(NCSalesTaxInfoFields), true);
                                        SalesTaxInfo obj = new SalesTaxInfo();
                                        // The attribute supplies the actual database field names
                                        // for the two totals.
                                        NCSalesTaxInfoFields fields = (NCSalesTaxInfoFields)attrs.First();
                                        string[] totals = new string[] { nameof(SalesTaxInfo.TaxAmount), nameof(SalesTaxInfo.TaxableAmount) };
                                        foreach (string f in totals)
                                        {
                                            DataSourceColumn col = new DataSourceColumn();
                                            PropertyInfo childProp = obj.GetType().GetProperty(f);
                                            col.ParentProperty = prop.Name;

                                            col.CanSave = canSave;
                                            col.ParentDataType = prop.PropertyType.Name;
                                            col.ChildProperty = childProp.Name;
                                            CustomCaption childCaption = customCaptions.Where(c => c.PropertyKey == $"{col.ParentProperty}.{col.ChildProperty}").FirstOrDefault();
                                            col.ChildDataType = ReflectionHelper.GetUnderlyingType(childProp.PropertyType).Name;
                                            // TaxAmount maps to TaxAmountField, and the other
                                            // total, TaxableAmount, maps to TaxableAmountField.
                                            col.DBValueField = childProp.Name == "TaxAmount" ? fields.TaxAmountField : fields.TaxableAmountField;
                                            col.UIHint = DataServiceHelper.GetUiHint(obj, childProp.Name);
                                            col.DisplayName = (!string.IsNullOrEmpty(fieldCaption) ? fieldCaption + " " : string.Empty) + childProp.Name;
                                            object[] celDataTypeAttrs = childProp.GetCustomAttributes(typeof(DisplayAttribute), true);
                                            if (celDataTypeAttrs.Count() != 0)
                                            {
                                                DisplayAttribute da = (DisplayAttribute)celDataTypeAttrs.FirstOrDefault();
                                                if (da.ResourceType != null)
                                                {
                                                    col.DisplayName = (!string.IsNullOrEmpty(fieldCaption) ? fieldCaption + " " : string.Empty) + ResourceHelper.GetResourceString(childProp.Name, da.ResourceType);
                                                }
                                            }
                                            if (childCaption != null)
                                            {
                                                col.DisplayName = childCaption.Caption;
                                            }
                                            columns.Add(col);
                                        }
                                    }
                                    else if (objTest is Address || objTest is CustomerAddress)
                                    {
                                        // Address properties must carry NCAddressColumns, since
                                        // First throws otherwise. The attribute gives the physical
                                        // and contact prefixes and the contact switch.
                                        NCAddressColumns nca = (NCAddressColumns)prop.GetCustomAttributes(typeof(NCAddressColumns), true).First();
                                        // A fresh instance of the declared address type, whose
                                        // properties are looked up by name for each child column.
                                        object test2 = Activator.CreateInstance(prop.PropertyType);
                                        string prefix = nca.PrefixPhysical;
                                        PhysicalAddress obj = new PhysicalAddress();
                                        // The child list comes from PhysicalAddress's savable
                                        // properties. Each name must also exist on the property's
                                        // own type, because childProp is read from test2 and used
                                        // without a null check.
                                        foreach (var p in obj.GetType().GetProperties(ReflectionHelper.GetFlags(false)).Where(p => p.GetCustomAttributes(typeof(NCExcludeFromSave), true).Count() == 0))
                                        {
                                            // The data type and display attributes come from the
                                            // declared address type, while UI hints below are read
                                            // from the PhysicalAddress instance.
                                            PropertyInfo childProp = test2.GetType().GetProperty(p.Name);
                                            DataSourceColumn col = new DataSourceColumn();
                                            col.ParentProperty = prop.Name;

                                            col.CanSave = canSave;
                                            col.ParentDataType = prop.PropertyType.Name;
                                            col.ChildProperty = childProp.Name;
                                            CustomCaption childCaption = customCaptions.Where(c => c.PropertyKey == $"{col.ParentProperty}.{col.ChildProperty}").FirstOrDefault();
                                            col.ChildDataType = ReflectionHelper.GetUnderlyingType(childProp.PropertyType).Name;
                                            // The physical prefix is prepended; for example, a
                                            // prefix "Bill" with City gives "BillCity".
                                            col.DBValueField = prefix + childProp.Name;
                                            col.UIHint = DataServiceHelper.GetUiHint(obj, childProp.Name);
                                            col.DisplayName = (!string.IsNullOrEmpty(fieldCaption) ? fieldCaption + " " : string.Empty) + childProp.Name;
                                            object[] celDataTypeAttrs = childProp.GetCustomAttributes(typeof(DisplayAttribute), true);
                                            if (celDataTypeAttrs.Count() != 0)
                                            {
                                                DisplayAttribute da = (DisplayAttribute)celDataTypeAttrs.FirstOrDefault();
                                                if (da.ResourceType != null)
                                                {
                                                    col.DisplayName = (!string.IsNullOrEmpty(fieldCaption) ? fieldCaption + " " : string.Empty) + ResourceHelper.GetResourceString(childProp.Name, da.ResourceType);
                                                }
                                            }
                                            if (childCaption != null)
                                            {
                                                col.DisplayName = childCaption.Caption;
                                            }
                                            columns.Add(col);
                                        }
                                        // Contact columns are added unless the attribute sets
                                        // ExcludeContact.
                                        if (!nca.ExcludeContact)
                                        {
                                            AddressContact ca = new AddressContact();
                                            // Reassigning prefix here also affects the Website
                                            // column below, which reuses whatever prefix was set
                                            // last.
                                            prefix = nca.PrefixContact;
                                            foreach (var p in ca.GetType().GetProperties(ReflectionHelper.GetFlags(false)).Where(p => p.GetCustomAttributes(typeof(NCExcludeFromSave), true).Count() == 0))
                                            {
                                                PropertyInfo childProp = test2.GetType().GetProperty(p.Name);
                                                DataSourceColumn col = new DataSourceColumn();
                                                col.ParentProperty = prop.Name;
                                                col.ParentDataType = prop.PropertyType.Name;
                                                col.CanSave = canSave;
                                                col.ChildProperty = childProp.Name;
                                                CustomCaption childCaption = customCaptions.Where(c => c.PropertyKey == $"{col.ParentProperty}.{col.ChildProperty}").FirstOrDefault();
                                                col.ChildDataType = ReflectionHelper.GetUnderlyingType(childProp.PropertyType).Name;
                                                col.DBValueField = prefix + childProp.Name;
                                                col.UIHint = DataServiceHelper.GetUiHint(ca, childProp.Name);
                                                col.DisplayName = (!string.IsNullOrEmpty(fieldCaption) ? fieldCaption + " " : string.Empty) + childProp.Name;
                                                object[] celDataTypeAttrs = childProp.GetCustomAttributes(typeof(DisplayAttribute), true);
                                                if (celDataTypeAttrs.Count() != 0)
                                                {
                                                    DisplayAttribute da = (DisplayAttribute)celDataTypeAttrs.FirstOrDefault();
                                                    if (da.ResourceType != null)
                                                    {
                                                        col.DisplayName = (!string.IsNullOrEmpty(fieldCaption) ? fieldCaption + " " : string.Empty) + ResourceHelper.GetResourceString(childProp.Name, da.ResourceType);
                                                    }
                                                }
                                                if (childCaption != null)
                                                {
                                                    col.DisplayName = childCaption.Caption;
                                                }
                                                columns.Add(col);
                                            }
                                        }
                                        // CustomerAddress adds one extra Website column. Its field
                                        // uses PrefixContact when contact columns were added, and
                                        // PrefixPhysical when ExcludeContact is set.
                                        if (objTest is CustomerAddress)
                                        {
                                            CustomerAddress ca = (CustomerAddress)test2;
                                            PropertyInfo childProp = test2.GetType().GetProperty("Website");
                                            DataSourceColumn col = new DataSourceColumn();
                                            col.ParentProperty = prop.Name;
                                            col.ParentDataType = prop.PropertyType.Name;
                                            col.ChildProperty = childProp.Name;
                                            CustomCaption childCaption = customCaptions.Where(c => c.PropertyKey == $"{col.ParentProperty}.{col.ChildProperty}").FirstOrDefault();
                                            col.CanSave = canSave;
                                            col.ChildDataType = ReflectionHelper.GetUnderlyingType(childProp.PropertyType).Name;
                                            // With a contact prefix of "Ship", this yields
                                            // "ShipWebsite".
                                            col.DBValueField = prefix + childProp.Name;
                                            col.UIHint = DataServiceHelper.GetUiHint(ca, childProp.Name);
                                            col.DisplayName = (!string.IsNullOrEmpty(fieldCaption) ? fieldCaption + " " : string.Empty) + childProp.Name;
                                            object[] celDataTypeAttrs = childProp.GetCustomAttributes(typeof(DisplayAttribute), true);
                                            if (celDataTypeAttrs.Count() != 0)
                                            {
                                                DisplayAttribute da = (DisplayAttribute)celDataTypeAttrs.FirstOrDefault();
                                                if (da.ResourceType != null)
                                                {
                                                    col.DisplayName = (!string.IsNullOrEmpty(fieldCaption) ? fieldCaption + " " : string.Empty) + ResourceHelper.GetResourceString(childProp.Name, da.ResourceType);
                                                }
                                            }
                                            if (childCaption != null)
                                            {
                                                col.DisplayName = childCaption.Caption;
                                            }
                                            columns.Add(col);
                                        }

                                    }
                                    else if (objTest is Person)
                                    {
                                        // A Person expands into one column for each savable Person
                                        // property.
                                        Person person = new Person();
                                        foreach (var prop2 in person.GetType().GetProperties(ReflectionHelper.GetFlags(false)).Where(p => p.GetCustomAttributes(typeof(NCExcludeFromSave), true).Count() == 0))
                                        {
                                            PropertyInfo childProp = person.GetType().GetProperty(prop2.Name);
                                            DataSourceColumn col = new DataSourceColumn();
                                            col.ParentProperty = prop.Name;

                                            col.ParentDataType = prop.PropertyType.Name;
                                            col.ChildProperty = childProp.Name;
                                            col.CanSave = canSave;
                                            col.ChildDataType = ReflectionHelper.GetUnderlyingType(childProp.PropertyType).Name;
                                            // No prefix is applied, so each child's database field
                                            // is just its property name.
                                            col.DBValueField = childProp.Name;
                                            col.UIHint = DataServiceHelper.GetUiHint(person, childProp.Name);
                                            col.DisplayName = (!string.IsNullOrEmpty(fieldCaption) ? fieldCaption + " " : string.Empty) + childProp.Name;
                                            object[] celDataTypeAttrs = childProp.GetCustomAttributes(typeof(DisplayAttribute), true);
                                            if (celDataTypeAttrs.Count() != 0)
                                            {
                                                DisplayAttribute da = (DisplayAttribute)celDataTypeAttrs.FirstOrDefault();
                                                if (da.ResourceType != null)
                                                {
                                                    // Resource captions here keep the parent caption
                                                    // prefix. Child custom captions are not looked up in
                                                    // this branch.
                                                    col.DisplayName = (!string.IsNullOrEmpty(fieldCaption) ? fieldCaption + " " : string.Empty) + ResourceHelper.GetResourceString(childProp.Name, da.ResourceType);
                                                }
                                            }
                                            columns.Add(col);
                                        }
                                    }
                                    else if (objTest is RecordInfoDetail)
                                    {
                                        // Record info columns come only from an
                                        // NCRecordInfoColumns attribute; without it nothing is
                                        // added.
                                        object[] attrs = prop.GetCustomAttributes(typeof(NCRecordInfoColumns), true);
                                        if (attrs != null && attrs.Count() > 0)
                                        {
                                            NCRecordInfoColumns nc = (NCRecordInfoColumns)attrs.First();
                                            RecordInfoDetail obj = new RecordInfoDetail();
                                            // The four audit fields, read by name both from the
                                            // attribute and from RecordInfoDetail.
                                            string[] names = new string[] { nameof(RecordInfoDetail.ModifiedDate), nameof(RecordInfoDetail.CreatedDate), nameof(RecordInfoDetail.ModifiedBy), nameof(RecordInfoDetail.CreatedBy) };
                                            foreach (var n in names)
                                            {
                                                // The attribute exposes properties with the same
                                                // four names, and each holds the database field for
                                                // that audit value.
                                                object fieldName = nc.GetType().GetProperty(n).GetValue(nc, null);
                                                // An empty field name on the attribute skips that
                                                // audit column; for example, leaving ModifiedBy
                                                // empty yields only three columns.
                                                if (fieldName.ToString().Length != 0)
                                                {
                                                    DataSourceColumn col = new DataSourceColumn();
                                                    PropertyInfo childProp = obj.GetType().GetProperty(n);
                                                    col.ParentProperty = prop.Name;
                                                    col.ParentDataType = prop.PropertyType.Name;
                                                    col.ChildProperty = childProp.Name;
                                                    col.CanSave = canSave;
                                                    col.ChildDataType = ReflectionHelper.GetUnderlyingType(childProp.PropertyType).Name;
                                                    col.DBValueField = fieldName.ToString();
                                                    col.UIHint = DataServiceHelper.GetUiHint(obj, childProp.Name);
                                                    col.DisplayName = (!string.IsNullOrEmpty(fieldCaption) ? fieldCaption + " " : string.Empty) + childProp.Name;
                                                    object[] celDataTypeAttrs = childProp.GetCustomAttributes(typeof(DisplayAttribute), true);
                                                    if (celDataTypeAttrs.Count() != 0)
                                                    {
                                                        DisplayAttribute da = (DisplayAttribute)celDataTypeAttrs.FirstOrDefault();
                                                        if (da.ResourceType != null)
                                                        {
                                                            // Unlike the other branches, a resource caption here
                                                            // replaces the whole display name, with no parent
                                                            // caption prefix.
                                                            col.DisplayName = ResourceHelper.GetResourceString(childProp.Name, da.ResourceType);
                                                        }
                                                    }
                                                    columns.Add(col);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // The cache gets its own list, so appending custom fields to columns later
                    // leaves the cached list unchanged. The column objects themselves are shared
                    // between the two lists.
                    cols = new List<DataSourceColumn>();
                    cols.AddRange(columns);
                    // The cached columns include the custom captions resolved during this build.
                    CacheManager.SetCache(cacheKey, cols, 0);
                }
            }
            // Custom-field columns are added for Tenant and Both, and are never cached.
            if (cachedData != CacheDataEnum.System)
            {
                // Definitions are read on every call. A null result adds nothing.
                List<CustomFieldDefinition> CFDefs = GetCustomFieldDefinitions();
                if (CFDefs != null)
                {
                    // Only definitions with a non-empty caption become columns.
                    foreach (CustomFieldDefinition def in CFDefs.Where(c => c.Caption.Length != 0))
                    {
                        DataSourceColumn column = new DataSourceColumn();
                        column.ParentProperty = "CustomFields";
                        column.ParentDataType = "CustomFields";
                        column.ChildProperty = def.Name;
                        column.DBValueField = def.Name;
                        // The child type name is derived from the definition's DataTypeEnum value
                        // by ReflectionHelper.
                        column.ChildDataType = ReflectionHelper.GetTypeFromEnum(def.DataType).Name;
                        column.DisplayName = def.Caption;
                        // Select-type custom fields use their own name as the dropdown source.
                        if (def.DataType == DataTypeEnum.ncSelect)
                            column.DropDownSourceName = def.Name;
                        columns.Add(column);
                    }
                }
            }

            // For Both, the class-derived columns come first, followed by the custom-field
            // columns.
            return columns;
        }
    }
}
