/*
 * Validates one CSV row against the rules for T and builds a fresh T in Data from its values,
 * returning the ValidationResult list it gathers. When no identifier column is mapped, it tries
 * the alternate import properties to find an existing record and copies that record's values into
 * the row before the normal checks run. The checks then run in order: required properties,
 * conditional properties, uniqueness, and finally every remaining mapped column, and each later
 * stage is skipped once a critical result exists. The row, the column maps and the column list are
 * changed in place, and Data, _altPropsCheck, prvDic and updatebleRecords hold state across calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Linq.Expressions;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public partial class Validator<T> where T : new()
    {
        /// <summary>
        /// Handle checking the values of the CSV row against the validation rules.
        /// </summary>
        public List<ValidationResult> ValidateCSV2(CsvRow row, List<CsvColumn> mapping, List<CSVColumnMap> columns)
        {
            // Every stage appends to this list, and it is returned even when an exception ends the
            // work early.
            var results = new List<ValidationResult>();

            // Holds the property names that have already been handled, so the final pass over all
            // columns does not process them a second time. Add throws on a duplicate name, and the
            // outer catch turns that into a critical result.
            var required = new Dictionary<string, string>();

            // Initialize the Data object.
            Data = new T();

            // Capture value for Custom Fields.
            // Items are marked with Custom Field Data
            // Get the Processed values and set it to the return Object (T Data).
            // Only run if custom field is present.
            string val = null;
            // Custom fields are set up only when definitions exist. Any failure here is swallowed,
            // so the row is still validated without them.
            if (CustomFieldDefinitions != null && CustomFieldDefinitions.Count > 0)
            {
                try
                {
                    CustomFieldDataService svc = new CustomFieldDataService(_session);
                    dynamic dataService = DataServiceHelper.GetService(_recordType, _session);

                    Data.GetType().GetProperty("CustomFields").SetValue(Data,
                        svc.SetupCustomFields(dataService.TableName, CustomFieldDefinitions), null);
                }
                catch { }
            }

            /**
             * Check if the Identifier is mapped. We use the Identifier fields of the object type
             * supplied with this instance of Validator. If the Identifier is mapped, we continue
             * the validation. If it is NOT mapped, we try using the Alternate Import Propeties
             * of the object. If that still is not present, validation fails and we cannot search
             * for a matching object in the database/
             */
            try
            {
                // Documents are identified by DocNo and all other records by Id, so the identifier
                // column is looked up under that property name.
                bool idIsMapped = CSVHelper.CheckIfIdIsMapped(row, columns, mapping, (Data is IDoc ? "DocNo" : "Id"));

                // Selects the [Required] properties of T, leaving out those marked with
                // NCByPassRequiredOnImport.
                var props = Data.GetType().GetProperties(ReflectionHelper.GetFlags(false))
                        .Where(p => p.GetCustomAttributes(typeof(RequiredAttribute), true).Any()
                            && p.GetCustomAttributes(typeof(NCByPassRequiredOnImport), true).Count() == 0);
                // A LINQ Where sequence is not an IList, so in practice this sorts the properties
                // with ReflectionHelper.GetOrderBy. The required checks below then run in that
                // order.
                var arr = props as IList<PropertyInfo> ?? props.OrderBy(z => ReflectionHelper.GetOrderBy(z)).ToList();

                // With the identifier mapped, only required properties that have a column mapping
                // stay in the check list. Without it, the alternate import properties must locate
                // the record instead.
                if (idIsMapped)
                {
                    arr = arr.Where(x => columns.FindIndex(item => item.PropertyName.Equals(x.Name, StringComparison.InvariantCultureIgnoreCase)) > 0).ToList();
                }
                else
                {
                    // Attempt to check the Alternate Import properties.
                    var hint = DataServiceHelper.GetNCDisplayHint(Data);
                    // Stays true only if every alternate import property has a column mapping and
                    // a non-empty value. A single gap skips the database lookup for this row.
                    bool allAlternateRequiredPropertiesSet = true;
                    List<FilterField> filterFields = new List<FilterField>();
                    if (hint.AlternateImportRequiredProperties != null && hint.AlternateImportRequiredProperties.Length > 0)
                    {
                        for (var li = 0; li < hint.AlternateImportRequiredProperties.Length; li++)
                        {
                            // Recording the property here keeps the final all-columns pass from
                            // handling it again.
                            required.Add(hint.AlternateImportRequiredProperties[li], hint.AlternateImportRequiredProperties[li]);
                            var cMap = CSVHelper.GetCSVColumnMap(columns, hint.AlternateImportRequiredProperties[li]);
                            if (cMap != null)
                            {
                                var col = CSVHelper.GetCSVColumn(mapping, cMap.ColumnName);
                                if (col != null)
                                {
                                    val = row[col.ColIndex];
                                    var prop = Data.GetType().GetProperty(hint.AlternateImportRequiredProperties[li]);
                                    var pu = _propertyUnits.FirstOrDefault(x => x.Key == hint.AlternateImportRequiredProperties[li]);
                                    // The value is converted and stored on Data with Warning
                                    // severity before it is used in the search filter.
                                    HandleRowValue(row, col, val, results, Data, prop, pu, columns, mapping, required, ValidationMessageSeverityEnum.Warning);
                                    // The cell is read again because HandleRowValue gets the row
                                    // and may have changed it.
                                    val = row[col.ColIndex];
                                    if (string.IsNullOrEmpty(val))
                                    {
                                        // An empty value counts the same as an unmapped property:
                                        // the lookup is skipped, but the remaining properties are
                                        // still read into Data.
                                        allAlternateRequiredPropertiesSet = false;
                                    } else
                                    {
                                        // Jump to here if the Identifier is not mapped but the Alternate Import Properties are mapped.
                                        // Build the filter fields and search for a matching record.
                                        // When the matching record in the database is found, we merge the current data in the database with
                                        // all the columns in the CSV row.
                                        filterFields.Add(new FilterField
                                        {
                                            IsHidden = true,
                                            PropertyName = hint.AlternateImportRequiredProperties[li] + (pu.IsEntityRef ? ".Id" : ""),
                                            FilterValueArray = val
                                        });
                                    }
                                }
                                else
                                {
                                    allAlternateRequiredPropertiesSet = false;
                                }
                            } else {
                                allAlternateRequiredPropertiesSet = false;
                            }
                        }
                        // Record types are queried in their listed order. The first one whose List
                        // returns any match supplies the record, and the loop breaks after it.
                        if (allAlternateRequiredPropertiesSet)
                        {
                            for (int i = 0; i < hint.AlternateRecordTypesToCheckForRequired.Length; i++)
                            {
                                var svc = DataServiceHelper.GetService(hint.AlternateRecordTypesToCheckForRequired[i], _session);
                                // The filter uses every alternate property value together. For an
                                // entity reference the property name gets ".Id", so a property
                                // Employee is filtered as Employee.Id.
                                var list = svc.List(filterFields);
                                if (list.Count > 0)
                                {
                                    // The record is found using the Alternate Import Properties.
                                    // Merge the values from CSV Row into the current record in memory. New values form CSV Row
                                    // will override existing values in the current record.
                                    var currentRecFromDb = list[0];
                                    PropertyInfo[] altProps = currentRecFromDb.GetType().GetProperties();
                                    // The property list is cached in a field on first use and
                                    // reused on later calls, even when a later match is a
                                    // different record type.
                                    if (_altPropsCheck == null)
                                    {
                                        _altPropsCheck = altProps.ToList();
                                    }
                                    // This walks the unsorted required property sequence, not the
                                    // filtered list, so required properties with no CSV column
                                    // also get values from the database record.
                                    foreach (var p in props)
                                    {
                                        if (_altPropsCheck.Where(j => j.Name == p.Name).Count() == 0) continue;
                                        var pu = _propertyUnits.FirstOrDefault(x => x.Key == p.Name);
                                        if (columns.Where(c => c.PropertyName == p.Name).Count() == 0)
                                        {
                                            // A required property with no column is given a
                                            // synthetic column named after itself. The maps and
                                            // the column list belong to the caller, so later rows
                                            // see these columns too.
                                            columns.Add(new CSVColumnMap
                                            {
                                                PropertyName = p.Name,
                                                ColumnName = p.Name
                                            });
                                            // The new column goes after the highest existing
                                            // index. With indexes 0 to 4 it gets 5. Max throws on
                                            // an empty column list, and the outer catch reports
                                            // that as a critical result.
                                            int orderby = mapping.Max(m => m.ColIndex) + 1;
                                            mapping.Add(new CsvColumn
                                            {
                                                ColIndex = orderby,
                                                ColName = p.Name
                                            });
                                        }
                                        // Each synthetic column adds one column entry and at most
                                        // one cell. A row of 5 cells facing 6 columns gets an
                                        // empty cell at index 5, so the write below has a slot.
                                        if (row.Count < mapping.Count)
                                        {
                                            row.Add(string.Empty);
                                        }
                                        // pu comes from _propertyUnits by property name. A
                                        // property without a unit leaves pu null, and reading
                                        // pu.Key then throws into the outer catch.
                                        var cc = CSVHelper.GetCSVColumnMap(columns, pu.Key);
                                        if (cc != null)
                                        {
                                            var cl = CSVHelper.GetCSVColumn(mapping, cc.ColumnName);
                                            if (cl != null)
                                            {
                                                var val2 = currentRecFromDb.GetType().GetProperty(p.Name).GetValue(currentRecFromDb, null);
                                                // The stored value is turned into text that the
                                                // later HandleRowValue calls parse again. Record
                                                // type values go through GetRecordType, entity
                                                // references become their Id, and everything else
                                                // uses Convert.ToString.
                                                if (p.PropertyType.Name == "RecordTypeEnum")
                                                {
                                                    row[cl.ColIndex] = DataServiceHelper.GetRecordType((int)val2).ToString();
                                                }
                                                else if (pu.IsEntityRef)
                                                {
                                                    EntityRef eRef = (EntityRef)val2;
                                                    row[cl.ColIndex] = Convert.ToString(eRef.Id);
                                                }
                                                else
                                                {
                                                    row[cl.ColIndex] = Convert.ToString(val2);
                                                }
                                            }
                                        }
                                    }
                                    // Only the first record type that returns a match is merged
                                    // into the row.
                                    break;
                                }
                            }
                        }
                    }
                }

                foreach (PropertyInfo p in arr)
                {
                    val = null;
                    PropertyUnit pu = _propertyUnits.FirstOrDefault(x => x.Key == p.Name);
                    // The indexer is used here instead of Add, so a property already recorded by
                    // the alternate pass does not throw.
                    if (pu != null) required[pu.Key] = pu.Key;

                    // For some Required fields where there is only a need for one field of this particular type,
                    // the other required field can just be provisioned inside the CSV with a place holder/blank value.
                    // This practice is ok so long one is provisioned.
                    // An Entity Refined field shall be considered as one field.
                    // Example:
                    //              1. Mobilization Order requires a Regular Employee field OR a Volunteer field.
                    //              2. Timesheet Journal Entry requires a Regular Employee field OR a Volunteer field.
                    bool req = true;
                    // Becomes false when the related property named by
                    // NCRequiredIfRelatedPropertyIsMissing has a non-empty cell. This property's
                    // own required check is then skipped.
                    bool reqChkFlg = true;
                    object[] chkIfValOnaltRep = p.GetCustomAttributes(typeof(NCRequiredIfRelatedPropertyIsMissing), true);
                    if (chkIfValOnaltRep.Length > 0)
                    {
                        var chk = (NCRequiredIfRelatedPropertyIsMissing)chkIfValOnaltRep[0];
                        var map = CSVHelper.GetCSVColumnMap(columns, chk.PropertyName);
                        if (map != null)
                        {
                            var cl = CSVHelper.GetCSVColumn(mapping, map.ColumnName);
                            if (cl != null)
                            {
                                // An empty related cell, a missing column or a missing mapping
                                // leaves the required check in force.
                                if (!string.IsNullOrEmpty(row[cl.ColIndex]))
                                {
                                    // The alternate field value is detected. No need to check further.
                                    reqChkFlg = false;
                                }
                            }
                        }
                    }

                    if (pu != null)
                    {
                        var cMap = CSVHelper.GetCSVColumnMap(columns, pu.Key);
                        if (cMap != null)
                        {
                            var col = CSVHelper.GetCSVColumn(mapping, cMap.ColumnName);
                            if (col != null)
                            {
                                val = row[col.ColIndex];
                                bool hasValue = false;
                                // Once the related property is filled, the value is still stored
                                // on Data without demanding it. Otherwise ValidateRequired
                                // decides, and an empty required value is neither converted nor
                                // stored.
                                if (!reqChkFlg)
                                {
                                    hasValue = true;
                                } else
                                {
                                    hasValue = ValidateRequired(row, col, val, results);
                                }
                                if (hasValue)
                                {
                                    HandleRowValue(row, col, val, results, Data, p, pu, columns, mapping, required, ValidationMessageSeverityEnum.Warning);
                                }
                            }
                            else
                            {
                                // Marks the property as having no CSV column, so it is reported
                                // below as missing.
                                req = false;
                            }
                        }
                        else
                        {
                            req = false;
                        }

                    }
                    if (!req)
                    {
                        if (reqChkFlg)
                        {
                            // No column exists, so a placeholder column with index 0 and the
                            // property's name is used. val is still null here, and the property is
                            // reported as required unless its related property was filled.
                            ValidateRequired(row, new CsvColumn { ColIndex = 0, ColName = p.Name }, val, results);
                        }
                    }
                }
                
                // Conditional, uniqueness and general column handling run only while no critical
                // result exists.
                if (!HasCriticalResults(results))
                {
                    // Collects the properties marked NCRequiredConditional, applying the same
                    // identifier-mapped filter as the required list.
                    props = Data.GetType().GetProperties(ReflectionHelper.GetFlags(false)).Where(p => p.GetCustomAttributes(typeof(NCRequiredConditional), true).Any());
                    arr = props as IList<PropertyInfo> ?? props.ToList();
                    if (idIsMapped)
                    {
                        arr = arr.Where(x => columns.FindIndex(item => item.PropertyName.Equals(x.Name, StringComparison.InvariantCultureIgnoreCase)) > 0).ToList();
                    }

                    // Handle RequiredCondition Attribute
                    foreach (var p in arr)
                    {
                        var pu = _propertyUnits.FirstOrDefault(x => x.Key == p.Name);
                        // ignore if already presented.
                        if (pu == null || !required.All(k => k.Key != pu.Key)) continue;

                        // Recording the property here keeps the final column pass from handling it
                        // again.
                        required.Add(pu.Key, pu.Key);

                        if (pu != null)
                        {
                            var cMap = CSVHelper.GetCSVColumnMap(columns, pu.Key);
                            if (cMap != null)
                            {
                                var col = CSVHelper.GetCSVColumn(mapping, cMap.ColumnName);
                                if (col != null)
                                {
                                    val = row[col.ColIndex];
                                    HandleRowValue(row, col, val, results, Data, p, pu, columns, mapping, required, ValidationMessageSeverityEnum.Warning);
                                }
                            }
                        }
                    }


                    // Validate duplicates of critital fields
                    if (!HasCriticalResults(results))
                    {
                        // Uniqueness is checked only after the required and conditional values are
                        // on Data and no critical result has appeared.
                        ValidateUniqueness(row, results, columns, mapping);
                    }

                    if (!HasCriticalResults(results))
                    {
                        // Handles every mapped column not already recorded in required, including
                        // the synthetic columns added by the alternate merge. A column with no
                        // matching map leaves csvColumnMap null, and the lookup throws into the
                        // outer catch.
                        foreach (var m in mapping)
                        {
                            var csvColumnMap = columns.Where(c => c.ColumnName == m.ColName).FirstOrDefault();
                            var pu = _propertyUnits.Where(x => x.Key == csvColumnMap.PropertyName).FirstOrDefault();
                            PropertyInfo prp = null;
                            prp = GetPropertyInfo(pu);
                            // try to process standard fields.
                            if (required.Where(k => k.Key == pu.Key).Count() == 0)
                            {
                                // GetPropertyInfo resolves the property from the unit because this
                                // loop starts from columns, not from properties.
                                val = row[m.ColIndex];
                                HandleRowValue(
                                    row,
                                    m,
                                    val,
                                    results,
                                    Data,
                                    prp,
                                    pu,
                                    columns,
                                    mapping,
                                    required,
                                    ValidationMessageSeverityEnum.Warning);
                            }
                        }
                    }
                }
                // A row is recorded for update only if it ends with no critical result.
                if (!HasCriticalResults(results))
                {
                    var _id = 0;
                    // DocNo is used for documents and Id for other records, matching the
                    // identifier chosen at the start.
                    if (Data is IDoc)
                    {
                        _id = ((IDoc)Data).DocNo;
                    } else
                    {
                        _id = ((IAORecord)Data).Id;
                    }
                    // A zero identifier means no identifier value was set on Data, so the row is
                    // not registered.
                    if (_id != 0)
                    {
                        // The identifier is keyed by row index, so validating the same row index
                        // twice makes Add throw, which is caught below.
                        prvDic.Add(row.RowIndex, _id);
                        updatebleRecords.Add(Data);
                    }
                }
            }
            catch (Exception err)
            {
                // Any exception, including the Add failures and null lookups above, becomes one
                // critical result named after T, with the value "Unknown" and the exception
                // message. Results added before the failure are kept.
                var de = new ValidationResult
                {
                    Severity = ValidationMessageSeverityEnum.Critical,
                    PropertyName = Data.GetType().Name,
                    RecordIndex = row.RowIndex,
                    Value = "Unknown",
                    Message = err.Message,
                    ErrorCode = ErrorCodeEnum.None.ToString()
                };
                results.Add(de);
                // The critical result is also written to the application log before being
                // returned.
                Loggers.ApplicationLogger.Error(de);
            }
            // Callers tell success from failure by the severities in this list, because exceptions
            // never leave the method.
            return results;
        }
    }
}
