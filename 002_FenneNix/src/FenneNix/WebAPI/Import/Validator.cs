/*
 * Resolves one CSV cell's text to the integer id of a referenced record during import validation.
 * It returns the id as text, or null after adding a ValidationResult when no match is found. Only
 * properties with an NCJoinField or NCParedJoinField attribute are looked up, and that attribute's
 * TableName, PrimaryKey and PrimaryName feed DBFunc.GetNCID. The lookup can be narrowed by a
 * customer id for activity contacts, by record type for document statuses, by a paired property's
 * id, or by a conditional property's value. When that narrowing value sits in a column not yet in
 * validatedProps, HandleRowValue is run on it first with the same results and validatedProps.
 */
using CS = Microsoft.CSharp.RuntimeBinder.Binder;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Reflection;
using System.Resources;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using System.Reflection.Emit;
using FenneNix.Resources;

namespace FenneNix
{
    public partial class Validator<T> where T: new()
    {
        /// <summary>
        /// The value parameter is the raw cell text. Results collects the not-found message, and
        /// warning is its severity when the property is not marked Required.
        /// </summary>
        private string GetNCID(CsvRow row, CsvColumn m, string value, List<ValidationResult> results, object dataModel, PropertyInfo propInfo, PropertyUnit propertyUnit, 
                            List<CSVColumnMap> columns, List<CsvColumn> mapping, Dictionary<string, string> validatedProps, ValidationMessageSeverityEnum warning = ValidationMessageSeverityEnum.Warning)
        {
            // Only set inside the join-attribute branch, so a property without a join attribute
            // always reports at the passed-in warning severity.
            bool propIsRequired = false;

            // Zero means unresolved. Every failed, skipped or swallowed lookup leaves it at zero,
            // and the check at the end turns that into a validation message.
            int ncid = 0;
            // Get its primary key & use it to set the NCID
            if (propInfo.GetCustomAttributes(typeof(NCJoinField), true).Count() > 0 || propInfo.GetCustomAttributes(typeof(NCParedJoinField), true).Count() > 0)
            {
                // True when dataModel's type has a property with the same name as propInfo that
                // also carries RequiredAttribute.
                propIsRequired = dataModel.GetType().GetProperties(ReflectionHelper.GetFlags(false)).Where(p => p.GetCustomAttributes(typeof(RequiredAttribute), true).Any()).Where(z => z.Name == propInfo.Name).Count() > 0;

                // Read as dynamic so TableName, PrimaryKey and PrimaryName can be taken from
                // either attribute type without a cast. NCJoinField wins when both are present.
                dynamic join = propInfo.GetCustomAttributes(typeof(NCJoinField), true).FirstOrDefault();
                if (join == null)
                    join = propInfo.GetCustomAttributes(typeof(NCParedJoinField), true).FirstOrDefault();
                dynamic ncJoin = join;

                // Do Activity validation to get the customer ID
                if (DataServiceHelper.GetRecordTypeEnumForRole(_recordType) == RecordTypeEnum.Activity && propertyUnit.Key == "ContactRef")
                {
                    // For an activity's ContactRef, the contact is matched by name within one
                    // customer. Example: RelatedToEntityType "Customer" and RelatedToEntityRef
                    // "42" give GetNCID(..., value, "CustomerID", 42). Any other entity type
                    // leaves ncid at zero, with no name-only fallback.
                    string primaryKey = "CustomerID";
                    int customerId = 0;

                    CSVColumnMap csvMap = CSVHelper.GetCSVColumnMap(columns, "RelatedToEntityType");
                    if (csvMap != null)
                    {
                        CsvColumn csvCol = CSVHelper.GetCSVColumn(mapping, csvMap.ColumnName);
                        RecordTypeEnum recordType;
                        // TryParse accepts enum names or numeric text. A failed parse skips the
                        // lookup instead of throwing.
                        bool recordTypeParsed = Enum.TryParse(row[csvCol.ColIndex], out recordType);

                        if (recordTypeParsed && (recordType == RecordTypeEnum.Customer || recordType == RecordTypeEnum.Lead))
                        {
                            csvMap = CSVHelper.GetCSVColumnMap(columns, "RelatedToEntityRef");
                            if (csvMap != null)
                            {
                                csvCol = CSVHelper.GetCSVColumn(mapping, csvMap.ColumnName);
                                // Convert.ToInt32 throws on non-numeric text, and no catch
                                // surrounds this branch.
                                customerId = Convert.ToInt32(row[csvCol.ColIndex]);

                                ncid = DBFunc.GetNCID(_session, ncJoin.TableName, ncJoin.PrimaryKey, ncJoin.PrimaryName, value, primaryKey, customerId);
                            }
                        }
                    }
                }
                else if (propertyUnit.ParentProperty == "StatusRef")
                {
                    // Record type is used only when Data implements IDoc. Otherwise the status is
                    // found by name alone in the else branch.
                    var recordType = RecordTypeEnum.None;
                    if (Data is IDoc)
                        recordType = _recordType;
                    if (recordType != RecordTypeEnum.None)
                    {
                        var docStatusService = new DocStatusService(_session);
                        var filters = new List<FilterField>();
                        // The record type is passed as its integer text, so statuses are matched
                        // per record type and by name.
                        filters.Add(new FilterField() { IsHidden = true, PropertyName = "RecordType", FilterValueArray = $"{(int)recordType}" });
                        filters.Add(new FilterField() { IsHidden = true, PropertyName = "Name", FilterValueArray = value });
                        var item = docStatusService.Load(filters);
                        // A loaded status with Id zero counts as not found.
                        if (item != null && item.Id != 0)
                            ncid = item.Id;
                    }
                    else
                        ncid = DBFunc.GetNCID(_session, ncJoin.TableName, ncJoin.PrimaryKey, ncJoin.PrimaryName, value);
                }
                else
                {
                    // Collects the model's properties whose NCRequiredConditional attribute names
                    // this property. The first such property supplies the value that scopes the
                    // lookup in the else branch.
                    var nc = dataModel.GetType().GetProperties(ReflectionHelper.GetFlags(false)).Where(p => p.GetCustomAttributes(typeof(NCRequiredConditional), true).Where(x => ((NCRequiredConditional)x).PropertyName.Equals(propInfo.Name)).Count() > 0);
                    if (nc.Count() == 0)
                    {
                        // If not, this may be a paired property.
                        if (join is NCParedJoinField)
                        {
                            // A paired join is matched within the id held by the PairedToProperty
                            // column.
                            NCParedJoinField exJoin = (NCParedJoinField)join;

                            int relatedId = 0;
                            // The paired property is looked up on Data's type, not on dataModel's.
                            PropertyInfo relatedPI = Data.GetType().GetProperties(ReflectionHelper.GetFlags(false)).Where(x => x.Name == exJoin.PairedToProperty).FirstOrDefault();
                            CSVColumnMap xmap = CSVHelper.GetCSVColumnMap(columns, relatedPI.Name);
                            if (xmap != null)
                            {
                                CsvColumn xcol = CSVHelper.GetCSVColumn(mapping, xmap.ColumnName);

                                if (xcol != null)
                                {
                                    // Any exception is swallowed. Ncid then stays zero, and the
                                    // backup lookup below searches by name alone.
                                    try
                                    {
                                        // Ensure the related property has already been set, if not do it now
                                        if (!validatedProps.ContainsKey(relatedPI.Name))
                                        {
                                            // Validates the related column now through
                                            // HandleRowValue, whose returned text is converted to
                                            // the scoping id.
                                            PropertyUnit propertyUnit2 = _propertyUnits.Where(x => x.Key == xmap.PropertyName).FirstOrDefault();
                                            relatedId = Convert.ToInt32(HandleRowValue(row, xcol, row[xcol.ColIndex], results, dataModel, relatedPI, propertyUnit2, columns, mapping, validatedProps, ValidationMessageSeverityEnum.Warning));
                                        }
                                        else
                                        {
                                            // Already validated, so the raw cell is converted
                                            // directly.
                                            relatedId = Convert.ToInt32(row[xcol.ColIndex]);
                                        }

                                        ncid = DBFunc.GetNCID(_session, ncJoin.TableName, ncJoin.PrimaryKey, ncJoin.PrimaryName, value, exJoin.SourcePrimaryKey, relatedId);
                                    }
                                    catch { }
                                }
                            }

                            // Backup check
                            if (ncid == 0)
                                ncid = DBFunc.GetNCID(_session, ncJoin.TableName, ncJoin.PrimaryKey, ncJoin.PrimaryName, value);

                        }
                        else
                            ncid = DBFunc.GetNCID(_session, ncJoin.TableName, ncJoin.PrimaryKey, ncJoin.PrimaryName, value);
                    }
                    else
                    {
                        // Figure out if it has NCColumn or NCJoinField attributes
                        PropertyInfo prop = nc.First();

                        // PropertyIsEntityId on this attribute decides below whether a database
                        // query is needed at all.
                        NCRequiredConditional ncJoinConditional = (NCRequiredConditional)prop.GetCustomAttributes(typeof(NCRequiredConditional), true).First();
                        string primaryKey = string.Empty;
                        int primaryValue = 0;
                        object[] joinFields = prop.GetCustomAttributes(typeof(NCJoinField), true);

                        // The key column name is the conditional property's NCJoinField
                        // PrimaryKey, else its NCColumn ConditionalName, else the property's own
                        // name.
                        if (joinFields.Count() > 0)
                        {
                            primaryKey = ((NCJoinField)joinFields.First()).PrimaryKey;
                        }
                        else
                        {
                            object[] colFields = prop.GetCustomAttributes(typeof(NCColumn), true);

                            if (colFields.Count() > 0)
                            {
                                primaryKey = ((NCColumn)colFields.First()).ConditionalName;
                            }
                            else
                            {
                                primaryKey = prop.Name;
                            }
                        }

                        // Without a mapped column for the conditional property, no lookup runs and
                        // ncid stays zero.
                        CSVColumnMap xmap = CSVHelper.GetCSVColumnMap(columns, prop.Name);
                        if (xmap != null)
                        {
                            CsvColumn xcol = CSVHelper.GetCSVColumn(mapping, xmap.ColumnName);

                            if (xcol != null)
                            {
                                try
                                {
                                    // Ensure the related property has already been set, if not do it now
                                    if (!validatedProps.ContainsKey(prop.Name))
                                    {
                                        PropertyUnit propertyUnit2 = _propertyUnits.Where(x => x.Key == xmap.PropertyName).FirstOrDefault();
                                        // Same on-demand validation as the paired case, here for
                                        // the conditional property's column.
                                        primaryValue = Convert.ToInt32(HandleRowValue(row, xcol, row[xcol.ColIndex], results, dataModel, prop, propertyUnit2, columns, mapping, validatedProps, ValidationMessageSeverityEnum.Warning));
                                    }
                                    else
                                    {
                                        primaryValue = Convert.ToInt32(row[xcol.ColIndex]);
                                    }

                                    // When the conditional value is itself the entity id, it is
                                    // used as is. For example, a cell holding "17" gives ncid 17
                                    // with no query.
                                    if (!ncJoinConditional.PropertyIsEntityId)
                                        ncid = DBFunc.GetNCID(_session, ncJoin.TableName, ncJoin.PrimaryKey, ncJoin.PrimaryName, value, primaryKey, primaryValue);
                                    else
                                        ncid = primaryValue;
                                }
                                catch { }
                            }
                        }
                    }
                }
            }

            // Reached for both unresolved lookups and properties without a join attribute, so
            // those also produce a message here.
            if (ncid == 0)
            {
                // The message label comes from ParentProperty, not from the cell's own column
                // name.
                string refLabel = DataServiceHelper.GetPropertyLabel(dataModel, propertyUnit.ParentProperty);

                // Severity is Critical when the property is Required, otherwise the caller's
                // warning level. PropertyName is the CSV column name.
                results.Add(new ValidationResult()
                {
                    Severity = (propIsRequired == true) ? ValidationMessageSeverityEnum.Critical : warning,
                    PropertyName = m.ColName,
                    RecordIndex = row.RowIndex,
                    Value = value,
                    Message = String.Format(ValidationErrors.EntityRefCannotBeFound, value, refLabel),
                    ErrorCode = ErrorCodeEnum.ReferenceCannotBeFound.ToString()
                });
                // Null tells the caller the reference could not be resolved.
                value = null;
            }
            else
                value = ncid.ToString();

            // On success this is the id as text, for example ncid 305 returns "305".
            return value;
        }
    }
}
