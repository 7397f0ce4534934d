/*
 * Runs rule-based validation for a Validator<T>, either over the reflected properties of Data or
 * over single CSV cells. Validate works in passes: required properties first, in a fixed order,
 * then properties marked conditional-required, then uniqueness, then any property units not yet
 * handled. Once a Critical result exists, no later pass runs. The validatedProps dictionary is
 * shared by the passes and records which property-unit keys were already handled, so each key is
 * processed once. The CSV overloads forward the column name and row index to string-based checks
 * for range, string length and data type, and HandleRowValue picks which of these checks apply to
 * one cell.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace FenneNix
{
    public partial class Validator<T> where T : new()
    {
        /// <summary>
        /// Never lets an exception escape. Any failure inside the passes stops the remaining work
        /// and is turned into one extra Critical result, which is added after whatever results were
        /// already collected.
        /// </summary>
        public List<ValidationResult> Validate()
        {
            var validationResults = new List<ValidationResult>();
            // Keyed by property-unit key, with the value equal to the key. Only the keys are read
            // later. Dictionary.Add throws on a duplicate key, so later passes check membership
            // before adding.
            var validatedProps = new Dictionary<string, string>();

            try
            {
                // Holds the required-property query first and is then reused for the
                // NCRequiredConditional query.
                IEnumerable<PropertyInfo> props;

                // Validate required values.
                props = Data.GetType().GetProperties(ReflectionHelper.GetFlags())
                    .Where(p => p.GetCustomAttributes(typeof(RequiredAttribute), true).Any() && p.GetCustomAttributes(typeof(NCByPassRequiredOnImport), true).Count() == 0);


                var ordered = new List<PropertyInfo>();

                // A sequence that is already a List is used as it stands. Anything else is sorted
                // by ReflectionHelper.GetOrderBy, so the required checks and their messages follow
                // that key.
                if (props is List<PropertyInfo> ) {
                    ordered = (List<PropertyInfo>)props;
                }
                else { 
                    ordered = props.OrderBy(z => ReflectionHelper.GetOrderBy(z)).ToList();
                }

                foreach (PropertyInfo p in ordered)
                {
                    object value = null;
                    // Matched by exact name. The result is null when the property has no unit, and
                    // that case takes the else branch below.
                    var pu = _propertyUnits.FirstOrDefault(x => x.Key == p.Name);
                    if (pu != null)
                    {
                        // Marks the key as handled, so the conditional pass and the final pass
                        // skip this property even if its required check fails.
                        validatedProps.Add(pu.Key, pu.Key);
                    }
                    var validateIfRelatedPropertyMissing = true;

                    // Only the first NCRequiredIfRelatedPropertyIsMissing attribute is used. If
                    // the named property does not exist on Data's runtime type, GetProperty
                    // returns null and reading its value throws, which the outer catch turns into
                    // a Critical result.
                    object[] nCRequiredIfRelatedPropertyMissingAttribute = p.GetCustomAttributes(typeof(NCRequiredIfRelatedPropertyIsMissing), true);
                    if (nCRequiredIfRelatedPropertyMissingAttribute.Length > 0)
                    {
                        // this Property cannot be checked unless the property named in the attribute is missing.
                        var propertyName = ((NCRequiredIfRelatedPropertyIsMissing)nCRequiredIfRelatedPropertyMissingAttribute[0]).PropertyName;
                        var propertyValue = Data.GetType().GetProperty(propertyName).GetValue(Data, null);

                        // A related value that is not null means this property is exempt. Example:
                        // if the related property holds 5, the required check below is skipped and
                        // the value goes straight to HandleDataValue.
                        if (propertyValue != null)
                        {
                            validateIfRelatedPropertyMissing = false;
                        }
                    }

                    if (pu != null)
                    {
                        // pu.Key equals p.Name because of the lookup above, so this reads the same
                        // property that p describes.
                        value = Data.GetType().GetProperty(pu.Key).GetValue(Data, null);
                        var shouldbreak = false;

                        if (!validateIfRelatedPropertyMissing)
                        {
                            shouldbreak = true;
                        }
                        else
                        {
                            // ValidateRequired returns true when a value is present. So
                            // HandleDataValue runs only for present values or exempt properties. A
                            // missing value gets a Critical result and no further handling.
                            shouldbreak= ValidateRequired(pu, value, validationResults);
                        }
                       

                        if (shouldbreak)
                        {
                            value = HandleDataValue(value, validationResults, p, pu, validatedProps, ValidationMessageSeverityEnum.Warning);
                        }

                    }
                    else
                    {
                        // No property unit exists here, so value is still null. ValidateRequired
                        // therefore records a Critical Required result, with a null PropertyName,
                        // for every such property that is not exempt.
                        if (validateIfRelatedPropertyMissing) // only run validation, we didn't already run above when the pu was null
                        {
                            ValidateRequired(pu, value, validationResults);
                        }
                    }
                }

                // If there are critical results, we are finished.
                if (!HasCriticalResults(validationResults))
                {
                    // These properties are not reordered; they are visited in the order
                    // GetProperties returns them.
                    props = Data.GetType().GetProperties(ReflectionHelper.GetFlags()).Where(x => x.GetCustomAttributes(typeof(NCRequiredConditional), true).Any());
                    foreach (PropertyInfo p in props)
                    {
                        object value = null;
                        var pu = _propertyUnits.FirstOrDefault(x => x.Key == p.Name);

                        // Skips properties without a unit and any key already handled in the
                        // required pass, so the Add below cannot hit a duplicate.
                        if (pu != null && validatedProps.All(k => k.Key != pu.Key))
                        {
                            validatedProps.Add(pu.Key, pu.Key);
                            value = Data.GetType().GetProperty(pu.Key).GetValue(Data, null);

                            value = HandleDataValue(value, validationResults, p, pu, validatedProps, ValidationMessageSeverityEnum.Warning);
                        }
                    }

                    // If there are critical results, we are finished.
                    if (!HasCriticalResults(validationResults))
                    {
                        // Validate uniqueness.
                        ValidateUniqueness(validationResults);
                    }

                    // If there are critical results, we are finished.
                    if (!HasCriticalResults(validationResults))
                    {
                        // The filter is evaluated item by item while the loop runs. Any key that
                        // HandleDataValue adds to validatedProps during the loop also causes a
                        // later unit with that key to be skipped.
                        foreach (var pu in _propertyUnits.Where(p => !validatedProps.Select(s => s.Key).Contains(p.Key)))
                        {
                            PropertyInfo propertyInfo = null;

                            propertyInfo = GetPropertyInfo(pu);

                            // Unlike the earlier passes, this read goes through
                            // DataServiceHelper.GetNestedPropertyValue with the custom field
                            // definitions. Keys that are not plain properties of Data can still
                            // yield a value this way.
                            object value = DataServiceHelper.GetNestedPropertyValue(Data, pu.Key, CustomFieldDefinitions, pu.IsEnum);

                            value = HandleDataValue(value, validationResults, propertyInfo, pu, validatedProps, ValidationMessageSeverityEnum.Warning);

                        }


                    }
                }
            }
            catch (Exception ex)
            {
                // Uses Data's type name as the property name and "Unknown" as the value, because
                // the failing property is not known at this point.
                var message = new ValidationResult
                {
                    Severity = ValidationMessageSeverityEnum.Critical,
                    PropertyName = Data.GetType().Name,
                    Value = "Unknown",
                    Message = ex.Message,
                    ErrorCode = ErrorCodeEnum.None.ToString()
                };
                validationResults.Add(message);
                Loggers.ApplicationLogger.Error(message);
            }
            return validationResults;
        }

        /// <summary>
        /// Treats only null or "" as missing. A value of " " passes. On failure it adds a Critical
        /// result that carries the row index and returns false.
        /// </summary>
        private bool ValidateRequired(CsvRow row, CsvColumn m, string value, List<ValidationResult> results)
        {
            var result = true;
            if (string.IsNullOrEmpty(value))
            {
                results.Add(new ValidationResult
                {
                    Severity = ValidationMessageSeverityEnum.Critical,
                    PropertyName = m.ColName,
                    RecordIndex = row.RowIndex,
                    Value = value,
                    Message = string.Format(Resources.ValidationErrors.Required, m.ColName),
                    ErrorCode = ErrorCodeEnum.RequiredField.ToString()
                });
                result = false;
            }
            return result;
        }

        /// <summary>
        /// An EntityRef value that EntityRefExtensions.IsNullOrZero reports as null or zero counts
        /// as missing, just like a null. The pu argument may be null, in which case the result's
        /// PropertyName is null.
        /// </summary>
        private bool ValidateRequired(PropertyUnit pu, object value, List<ValidationResult> results)
        {
            var result = true;
            object caughtvalue = value;
            if (pu != null && pu.IsEntityRef && EntityRefExtensions.IsNullOrZero((EntityRef)value))
            {
                caughtvalue = null;
            }
            if (caughtvalue == null)
            {
                results.Add(new ValidationResult
                {
                    Severity = ValidationMessageSeverityEnum.Critical,
                    PropertyName = pu != null ? pu.Key : null,
                    Message = string.Format(Resources.ValidationErrors.Required, pu != null ? pu.Key : null),
                    ErrorCode = ErrorCodeEnum.RequiredField.ToString()
                });
                result = false;
            }
            return result;
        }

        private void ValidateRange(CsvRow row, CsvColumn m, string value, List<ValidationResult> results, object[] attributes, Type propType)
        {
            ValidateRange(m.ColName, row.RowIndex, value, results, attributes, propType);
        }

        /// <summary>
        /// Only an attribute whose exact runtime type is RangeAttribute is used, so subclasses are
        /// ignored, and only the first match counts. The value is parsed as propType and then
        /// compared as a double, with both bounds inclusive. Example: with Range(1, 10), "10"
        /// passes and "11" fails.
        /// </summary>
        private void ValidateRange(string propertyName, int rowIndex, string value, List<ValidationResult> results, object[] attributes, Type propType)
        {
            IEnumerable<object> rangeAttributes = attributes.Where(t => t.GetType() == typeof(RangeAttribute));

            RangeAttribute range = null;
            if (rangeAttributes.Count() != 0)
            {
                range = (RangeAttribute)rangeAttributes.First();
                dynamic compareValue = Convert.ToDouble(ReflectionHelper.GetPropertyValueFromString(value, propType));
                dynamic rangeMax = Convert.ToDouble(range.Maximum);
                if ((compareValue > rangeMax) || (compareValue < Convert.ToDouble(range.Minimum)))
                {
                    results.Add(new ValidationResult
                    {
                        Severity = ValidationMessageSeverityEnum.Critical,
                        PropertyName = propertyName,
                        RecordIndex = rowIndex,
                        Value = value,
                        Message = string.Format(Resources.ValidationErrors.Range, propertyName, range.Minimum, range.Maximum),
                        ErrorCode = ErrorCodeEnum.RangeInvalid.ToString()
                    });
                }
            }
        }
        private void ValidateStringLength(CsvRow row, CsvColumn m, string value, List<ValidationResult> results, object[] attributes)
        {
            ValidateStringLength(m.ColName, row.RowIndex, value, results, attributes);
        }

        /// <summary>
        /// Uses only an attribute of exact type StringLengthAttribute, and only its MaximumLength;
        /// MinimumLength is never checked. Example: with a maximum of 5, "abcdef" (length 6) adds a
        /// Critical MaxStringLen result.
        /// </summary>
        private void ValidateStringLength(string propertyName, int rowIndex, string value, List<ValidationResult> results, object[] attributes)
        {
            IEnumerable<object> stringLengthAttributes = attributes.Where(t => t.GetType() == typeof(StringLengthAttribute));

            StringLengthAttribute stringLength = null;
            if (stringLengthAttributes.Count() != 0)
            {
                stringLength = (StringLengthAttribute)stringLengthAttributes.First();
                if (value.Length > stringLength.MaximumLength)
                {
                    results.Add(new ValidationResult
                    {
                        Severity = ValidationMessageSeverityEnum.Critical,
                        PropertyName = propertyName,
                        RecordIndex = rowIndex,
                        Value = value,
                        Message = string.Format(Resources.ValidationErrors.MaxStringLen, propertyName, stringLength.MaximumLength),
                        ErrorCode = ErrorCodeEnum.MaxStringLen.ToString()
                    });
                }
            }
        }

        /// <summary>
        /// Returns null when the value fits. An oversized value is Critical for a required property
        /// and only a Warning otherwise. The result carries no record index.
        /// </summary>
        private ValidationResult ValidateStringLength(string propname, int max, string value, bool isRequired)
        {
            ValidationResult result = null;

            if (value.Length > max)
            {
                result = new ValidationResult
                {
                    Severity = isRequired ? ValidationMessageSeverityEnum.Critical : ValidationMessageSeverityEnum.Warning,
                    PropertyName = propname,
                    Value = value,
                    Message = string.Format(Resources.ValidationErrors.MaxStringLen, propname, max),
                    ErrorCode = ErrorCodeEnum.MaxStringLen.ToString()
                };
            }

            return result;
        }

        /// <summary>
        /// Null property values are skipped. Other values are measured through ToString, so
        /// non-string values are checked by their text form. Each property handled here is expected
        /// to carry a StringLengthAttribute, because its MaximumLength is read without a null
        /// check.
        /// </summary>
        public void ValidateStringLengths(T data, List<ValidationResult> results)
        {
            var stringProps = DataServiceHelper.GetStringLengthProperties(data);

            foreach (PropertyInfo p in stringProps)
            {
                object value = data.GetType().GetProperty(p.Name).GetValue(data, null);

                if (value != null)
                {
                    var isRequired = p.GetCustomAttributes(typeof(RequiredAttribute), true).Count() != 0;
                    var attr = (StringLengthAttribute)p.GetCustomAttributes(typeof(StringLengthAttribute), true).FirstOrDefault();

                    var result = ValidateStringLength(p.Name, attr.MaximumLength, value.ToString(), isRequired);

                    if (result != null)
                    {
                        results.Add(result);
                    }
                }
            }
        }

        private void ValidateDataType(CsvRow row, CsvColumn m, string value, List<ValidationResult> results, Type propType)
        {
            ValidateDataType(m.ColName, row.RowIndex, value, results, propType);
        }
        /// <summary>
        /// An empty value is skipped here; a missing required value is reported by the required
        /// checks instead. Value types, such as numbers, must parse to exactly the underlying type.
        /// Reference types other than DateTime get no check at all.
        /// </summary>
        private void ValidateDataType(string propertyName, int rowIndex, string value, List<ValidationResult> results, Type propType)
        {
            if (value.Length == 0)
            {
                return;
            }

            Type newPropType = ReflectionHelper.GetUnderlyingType(propType);

            if (newPropType.IsValueType)
            {
                try
                {
                    dynamic firstcheck = ReflectionHelper.GetPropertyValueFromString(value, newPropType);
                    // The comparison is by exact type. If parsing yields another type, or yields
                    // null so that GetType throws and the catch runs, the result is the same
                    // InvalidValue error.
                    if (firstcheck.GetType() != newPropType)
                    {
                        results.Add(new ValidationResult
                        {
                            Severity = ValidationMessageSeverityEnum.Critical,
                            PropertyName = propertyName,
                            RecordIndex = rowIndex,
                            Value = value,
                            Message = string.Format(Resources.ValidationErrors.InvalidValue, value),
                            ErrorCode = ErrorCodeEnum.InvalidValue.ToString()
                        });
                    }


                }
                catch
                {
                    results.Add(new ValidationResult
                    {
                        Severity = ValidationMessageSeverityEnum.Critical,
                        PropertyName = propertyName,
                        RecordIndex = rowIndex,
                        Value = value,
                        Message = string.Format(Resources.ValidationErrors.InvalidValue, value),
                        ErrorCode = ErrorCodeEnum.InvalidValue.ToString()
                    });
                }
            }
            else if (newPropType == typeof(DateTime))
            {
                if (ReflectionHelper.IsDate(value) == false)
                {
                    results.Add(new ValidationResult
                    {
                        Severity = ValidationMessageSeverityEnum.Critical,
                        PropertyName = propertyName,
                        RecordIndex = rowIndex,
                        Value = value,
                        Message = Resources.ValidationErrors.InvalidDate,
                        ErrorCode = ErrorCodeEnum.InvalidValue.ToString()
                    });
                }
            }
        }
        /// <summary>
        /// Only Critical severity counts, so Warnings never stop Validate's later passes.
        /// </summary>
        public bool HasCriticalResults(List<ValidationResult> results)
        {
            return results.Where(r => r.Severity == ValidationMessageSeverityEnum.Critical).Count() != 0;
        }
        /// <summary>
        /// Handles one CSV cell and returns the cell's content after any rewrite. A property-backed
        /// cell is either resolved as an entity reference, mapped as an enum, or checked for range,
        /// length and type. A custom-field cell is checked against its definition instead.
        /// </summary>
        private string HandleRowValue(CsvRow row, CsvColumn m, string value, List<ValidationResult> results, object dataModel, PropertyInfo propInfo, PropertyUnit propertyUnit, List<CSVColumnMap> columns, List<CsvColumn> mapping, Dictionary<string, string> validatedProps, ValidationMessageSeverityEnum warning = ValidationMessageSeverityEnum.Warning)
        {
            // CustomFieldDefinition will be null if the propInfo is valid
            if (propInfo != null)
            {
                // An empty entity-reference cell falls through to the enum and plain checks
                // instead of being looked up.
                if (propertyUnit.ParentDataType == "EntityRef" && !string.IsNullOrEmpty(value))
                {
                    row[m.ColIndex] = GetNCID(row, m, value, results, Data, propInfo, propertyUnit, columns, mapping, validatedProps, ValidationMessageSeverityEnum.Warning);
                }
                else if (propertyUnit.IsEnum)
                {
                    // An empty result leaves the cell as it is. Only a non-empty mapped value
                    // replaces the raw text.
                    string val = GetEnumValue(row, propInfo, value, m, results);
                    if (val.Length != 0)
                    {
                        row[m.ColIndex] = val;
                    }
                }
                else
                {
                    object[] attributes = propInfo.GetCustomAttributes(true);
                    ValidateRange(row, m, value, results, attributes, propInfo.PropertyType);
                    ValidateStringLength(row, m, value, results, attributes);
                    ValidateDataType(row, m, value, results, propInfo.PropertyType);
                }
            }
            else
            {
                // A definition whose Name matches ChildProperty must exist. Otherwise
                // FirstOrDefault returns null and reading IsRequired throws.
                var customFieldDefinition = CustomFieldDefinitions.Where(c => c.Name == propertyUnit.ChildProperty).FirstOrDefault();
                if (customFieldDefinition.IsRequired && string.IsNullOrEmpty(value))
                {
                    results.Add(new ValidationResult
                    {
                        Severity = ValidationMessageSeverityEnum.Critical,
                        PropertyName = m.ColName,
                        RecordIndex = row.RowIndex,
                        Value = value,
                        Message = string.Format(FenneNix.Resources.ValidationErrors.Required, m.ColName),
                        ErrorCode = ErrorCodeEnum.RequiredField.ToString()
                    });
                }
                else
                {
                    // When a required custom field is empty, only the Required error is recorded.
                    // Otherwise the definition's DataType decides which type check applies.
                    var propType = ReflectionHelper.GetTypeFromEnum(customFieldDefinition.DataType);
                    ValidateDataType(row, m, value, results, propType);

                    if (propType == typeof(string) && customFieldDefinition.DataType != DataTypeEnum.ncMemo)
                    {
                        // Wrapping FieldSize in a StringLengthAttribute lets this reuse the
                        // attribute-based length check. Example: with FieldSize 50, a 51-character
                        // string is reported. Memo fields are exempt from this limit.
                        var stringlength = new StringLengthAttribute(customFieldDefinition.FieldSize);
                        object[] temp= new object[] { stringlength };
                        ValidateStringLength(row, m, value, results, temp);
                    }
                }
            }
            // Reads the cell again, so the caller gets an entity ID or enum value if one of the
            // branches above rewrote it.
            return row[m.ColIndex];
        }
    }
}
