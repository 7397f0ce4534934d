/*
 * Checks one CSV import row for an existing record and for a clash on its unique name, and loads
 * that record into the shared Data field so later validation works on it. The display hint of the
 * current Data picks the path. With a unique text property, the record is found by its mapped
 * Id/DocNo column or by its name (and parent, when the hint names a child-of property). The two
 * lookups are then compared. Without one, the record is found by Id or by its required properties
 * and handed to the service's Unique method. Problems are added to the caller's results list as
 * critical ValidationResult entries rather than thrown. The service is dynamic, so Load, Unique,
 * TableName and IdCol are resolved at run time.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.SqlTypes;
using System.Linq;
using System.Reflection;

namespace FenneNix {
    public partial class Validator<T> where T : new() {
        #region Implementation
        /// <summary>
        /// Replaces Data with the loaded record as a side effect, so the type checks below (IDoc,
        /// VendorAddress, AOComplexSyncedEntity) may see a different object after each Load call.
        /// </summary>
        private void ValidateUniqueness(CsvRow row, List<ValidationResult> results, List<CSVColumnMap> columns, List<CsvColumn> mapping) {
            // Records implementing IDoc are keyed by document number, so the Id column lookup and
            // the not-found check below both switch on this key.
            string idColumnKey = "Id";
            if (Data is IDoc) {
                idColumnKey = "DocNo";
            }

            // A null hint leaves uniqueProperty empty and uniqueIdIsRequired false, which sends
            // the row down the unnamed-entity branch at the end.
            NCDisplayHint displayHint = DataServiceHelper.GetNCDisplayHint(Data);

            string uniqueProperty = String.Empty;
            bool uniqueIdIsRequired = false;

            //Get Unique Full Name property
            if (displayHint != null) {
                uniqueIdIsRequired = displayHint.RequiresIdForUpdate;
                if (!displayHint.ByPassNameUniquenessCheck) {
                    // Only the first segment of a dotted path is kept; for example "Vendor.Name"
                    // gives "Vendor", the property whose CSV column is read.
                    var parts = displayHint.TextProperty.Split('.');
                    uniqueProperty = parts[0];
                }
            }

            //Get service based on row type
            dynamic service = DataServiceHelper.GetService(_recordType, _session);

            // Named entities: find the target record by Id if mapped, otherwise by name, and
            // collect the ids needed for the clash check at the end.
            if(!string.IsNullOrEmpty(uniqueProperty)) {

                /* Entity Full Name Unique Validation */
                //default behavior
                string childOfColName = uniqueProperty;
                //handle aggregated entity: validate on the Name property
                if (Data is AOComplexSyncedEntity) {
                    // childOfColName has already captured the hint's property, so only the
                    // name-column lookup below switches to "Name".
                    uniqueProperty = "Name";
                }
                string fullNameProperty = displayHint.ValueProperty;
                string childOfProperty = string.Empty;
                if (displayHint.ChildOfProperty != null) {
                    childOfProperty = displayHint.ChildOfProperty;
                }

                var idIsMapped = CSVHelper.CheckIfIdIsMapped(row, columns, mapping, idColumnKey);
                // The parent-based lookup is used only when the child-of property's column is
                // actually present in the mapping.
                bool parentIsMapped = mapping.Where(i => i.ColName == childOfProperty).Any();
                int foundId = 0;
                int id = 0;
                int foundParentId = 0;
                string value = string.Empty;

                if (idIsMapped) {
                    //get Id column
                    var idColumn = CSVHelper.GetCSVColumnMap(columns, idColumnKey);

                    // The database column name defaults to the property name and is overridden by
                    // its NCColumn attribute; with several attributes the last one wins.
                    var propertyInfo = Data.GetType().GetProperty(idColumn.PropertyName);
                    var attrs = propertyInfo.GetCustomAttributes(typeof(NCColumn), true);
                    childOfColName = idColumn.PropertyName; //default behavior
                    foreach (var attr in attrs) {
                        childOfColName = ((NCColumn)attr).Name;
                    }

                    var mappingId = CSVHelper.GetCSVColumn(mapping, idColumn.ColumnName);
                    var fieldValue = row[mappingId.ColIndex];
                    var parsedAccountId = -1;
                    // int.TryParse sets parsedAccountId to 0 on failure, so the else branch resets
                    // it to -1 to mark the Id as unusable for the not-found check.
                    if (!string.IsNullOrEmpty(fieldValue) && int.TryParse(fieldValue, out parsedAccountId)) {
                        /* use entity find methods */
                        if (childOfProperty.Length == 0 || !parentIsMapped) {
                            Data = service.Load(parsedAccountId);
                        }
                        else {
                            // GetParentId returns a pair: index 0 is the parent record id, index 1
                            // the child record id used for loading and for the clash check.
                            var parentIds = GetParentId(row, columns, mapping, service, childOfProperty, fieldValue, childOfColName);
                            foundParentId = parentIds[0];
                            id = parentIds[1];
                            // Address records are loaded by parent and address id together, not by
                            // address id alone.
                            if (Data is VendorAddress || Data is CustomerAddress) {
                                Data = service.Load(foundParentId, id);
                            }
                            else {
                                Data = service.Load(id);
                            }
                        }
                    }
                    else {
                        parsedAccountId = -1;
                    }

                    // Addresses skip the not-found check. Other records report IdCannotBeFound
                    // when nothing loaded, the cell was empty or non-numeric, or a nonzero Id
                    // loaded a record whose key is still 0. Otherwise foundId becomes the parsed
                    // cell value, so "0" yields foundId 0 for a new record.
                    if (Data is VendorAddress || Data is CustomerAddress) {
                        try {
                            /* delete whatever name is in validating row for vendor addresses */
                            var nameColumn = CSVHelper.GetCSVColumnMap(columns, uniqueProperty);
                            if (nameColumn != null) {//user might only send customerId/vendorId
                                var columnName = CSVHelper.GetCSVColumn(mapping, nameColumn.ColumnName);
                                var valueName = row[columnName.ColIndex];
                                // The row's name is handed to Unique along with the address id. If
                                // Unique throws, foundId becomes -1, which later fails the foundId
                                // != id check whenever id is positive.
                                service.Unique(Data, id, valueName.ToString()); //delete whatever name is in importing row and keep the right one;
                            }

                            foundId = id;
                        }
                        catch {
                            foundId = -1;
                        }
                    }
                    else if ((Data == null) || (parsedAccountId == -1) || ((parsedAccountId != 0) && ((Data is IDoc ? ((IDoc)Data).DocNo : ((IAORecord)Data).Id) == 0))) {
                        /* account Id not found, not created (import did not enforce id-only missing columns) */
                        results.Add(new ValidationResult {
                            Severity = ValidationMessageSeverityEnum.Critical,
                            PropertyName = mappingId.ColName,
                            RecordIndex = row.RowIndex,
                            Value = fieldValue,
                            Message = string.Format(Resources.ValidationErrors.IdCannotBeFound, fieldValue),
                            ErrorCode = ErrorCodeEnum.IdCannotBeFound.ToString()
                        });
                    }
                    else if (!String.IsNullOrEmpty(fieldValue)) {
                        /* account Id found */
                        foundId = int.Parse(fieldValue);
                    }
                }
                else {
                    // When the hint requires an Id for updates and none is mapped, no name lookup
                    // happens and Data stays as it was.
                    if (!uniqueIdIsRequired) {
                        /* account Id !IsMapped -> find the account entity by name */
                        var pu = _propertyUnits.Where(p => p.Key == uniqueProperty).First();

                        var nameColumn = CSVHelper.GetCSVColumnMap(columns, uniqueProperty);
                        var nameColumnData = CSVHelper.GetCSVColumn(mapping, nameColumn.ColumnName);
                        var nameValue = row[nameColumnData.ColIndex];
                        var nameProperty = Data.GetType().GetProperty(uniqueProperty);

                        // For entity references the lookup column is the join's foreign key; for
                        // plain properties it is the NCColumn name, with the earlier default kept
                        // if neither attribute is present.
                        if (pu.IsEntityRef) {//entity has join
                            foreach (var attr in nameProperty.GetCustomAttributes(typeof(NCJoinField), true)) {
                                childOfColName = ((NCJoinField)attr).ForeignKey;
                            }
                        }
                        else {
                            foreach (var attr in nameProperty.GetCustomAttributes(typeof(NCColumn), true)) {
                                childOfColName = ((NCColumn)attr).Name;
                            }
                        }
                        value = nameValue;

                        /* Entity find methods */
                        if (childOfProperty.Length == 0) {
                            // Without a parent relation the id comes straight from the service's
                            // table via GetNCID, matched on a single column.
                            var aggr = nameValue;
                            if (Data is AOComplexSyncedEntity) {
                                var parentColumnMap = CSVHelper.GetCSVColumnMap(columns, "Parent");
                                var parentColumnData = parentColumnMap != null ? CSVHelper.GetCSVColumn(mapping, parentColumnMap.ColumnName) : null;
                                if (parentColumnMap != null && parentColumnData != null) {
                                    var parentValue = row[parentColumnData.ColIndex];
                                    if (!string.IsNullOrEmpty(parentValue)) {
                                        // Aggregated entities are matched on their full name, for
                                        // example parent "Assets" and name "Cash" give
                                        // "Assets:Cash"; an empty or unmapped parent leaves the
                                        // plain name.
                                        aggr = string.Format("{0}:{1}", parentValue, nameValue);
                                    }
                                }
                                id = DBFunc.GetNCID(_session, service.TableName, service.IdCol, "FullName", aggr);
                            }
                            else {
                                id = DBFunc.GetNCID(_session, service.TableName, service.IdCol, childOfColName, nameValue);
                            }
                        }
                        else {
                            var parentIds = GetParentId(row, columns, mapping, service, childOfProperty, nameValue, childOfColName);
                            foundParentId = parentIds[0];
                            id = parentIds[1];
                        }

                        // Address services need the parent id too, so they are loaded with both
                        // values from GetParentId; unmatched lookups leave id at 0.
                        if (Data is VendorAddress || Data is CustomerAddress) {
                            //dynamica service for vendor address does not aupport unique option. He is being treated as special case
                            Data = service.Load(foundParentId, id);
                        }
                        else {
                            Data = service.Load(id);
                        }
                    }
                }

                // id is only set on the Id-mapped path through GetParentId, so this fires when the
                // parent-based lookup points to a different record than the Id cell, for example
                // foundId 42 against id 57.
                if (idIsMapped && id > 0 && foundId != id) {
                    results.Add(new ValidationResult {
                        Severity = ValidationMessageSeverityEnum.Critical,
                        PropertyName = uniqueProperty,
                        RecordIndex = row.RowIndex,
                        Value = value,
                        Message = string.Format(Resources.ValidationErrors.Unique, ReflectionHelper.GetResourceString(uniqueProperty, typeof(Resources.PropertyNames))),
                        ErrorCode = ErrorCodeEnum.FullNameUnique.ToString()
                    });

                    return;//stop validation
                }
            }
            else {
                /* entity find methods on unamed entities */
                bool idIsMapped = CSVHelper.CheckIfIdIsMapped(row, columns, mapping, idColumnKey);
                // Unnamed entities: load by Id if mapped, otherwise by the required properties,
                // then let the service enforce uniqueness.
                int recordId = 0;

                if (idIsMapped) {
                    /* Id mapped -> set the Data & service properties */
                    CSVColumnMap idColumn = CSVHelper.GetCSVColumnMap(columns, idColumnKey);
                    CsvColumn mappingId = CSVHelper.GetCSVColumn(mapping, idColumn.ColumnName);
                    var propertyInfo = Data.GetType().GetProperty(idColumn.PropertyName);
                    // The cell is converted directly, with no TryParse guard as on the named path.
                    recordId = System.Convert.ToInt32(row[mappingId.ColIndex]);

                    Data = service.Load(recordId);
                }
                else {
                    /* Id not mapped but the entity as some 'Required' property not updatable -> find the entity depending on these properties */
                    if ((displayHint != null) && (displayHint.AlternateImportRequiredProperties != null) && (displayHint.AlternateImportRequiredProperties.Length > 0)) {
                        // Filters are built from properties marked Required that are not marked
                        // NCByPassRequiredOnImport; required properties with no mapped column are
                        // skipped.
                        List<FilterField> filterFields = new List<FilterField>();
                        // Entity-reference properties are filtered on their ".Id" sub-property, so
                        // the cell is expected to hold the referenced record's id.
                        foreach (PropertyInfo p in Data.GetType().GetProperties(ReflectionHelper.GetFlags(false)).Where(p => p.GetCustomAttributes(typeof(RequiredAttribute), true).Any() == true && p.GetCustomAttributes(typeof(NCByPassRequiredOnImport), true).Count() == 0)) {
                            PropertyUnit pu = (from x in _propertyUnits where x.Key == p.Name select x).FirstOrDefault();
                            var currCol = CSVHelper.GetCSVColumnMap(columns, p.Name);
                            if (currCol != null) {
                                var actColCell = CSVHelper.GetCSVColumn(mapping, currCol.ColumnName);
                                if (actColCell != null) {
                                    var cellVal = row[actColCell.ColIndex];
                                    if (!string.IsNullOrEmpty(cellVal)) {
                                        filterFields.Add(new FilterField {
                                            IsHidden = true,
                                            PropertyName = p.Name + (pu.IsEntityRef ? ".Id" : ""),
                                            FilterValueArray = cellVal
                                        });
                                    }
                                    else {
                                        // A single blank required cell discards every filter built
                                        // so far, so no partial match is attempted and Data is
                                        // left unchanged.
                                        filterFields.Clear();
                                        break;
                                    }
                                }
                            }
                        }
                        if (filterFields.Count > 0) {
                            Data = service.Load(filterFields);
                        }
                    }
                }

                /* Entity set a Unique codename */
                try {
                    // recordId stays 0 when the Id column is not mapped, so Unique receives the
                    // loaded or original Data with id 0.
                    service.Unique(Data, recordId);
                }
                catch (Exception ex) {
                    // Any exception from Unique is turned into a critical FullNameUnique result
                    // carrying the exception's own message; PropertyName is empty here because no
                    // unique property was found.
                    results.Add(new ValidationResult {
                        Severity = ValidationMessageSeverityEnum.Critical,
                        PropertyName = uniqueProperty,
                        RecordIndex = row.RowIndex,
                        Message = ex.Message,
                        ErrorCode = ErrorCodeEnum.FullNameUnique.ToString()
                    });
                }
            }
        }
        #endregion
    }
}
