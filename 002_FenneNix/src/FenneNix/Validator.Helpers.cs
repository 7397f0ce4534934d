/*
 * Private helpers of a generic validator that check the current entity (Data) or values read from
 * CSV rows, recording each problem as a ValidationResult added to a list supplied by the caller.
 * ValidateUniqueness gets a data service from DataServiceHelper to confirm that a nested record's
 * parent exists and that its name is unique. GetParentId and GetEnumValue turn CSV cell text into
 * ids. HandleDataValue sends one value to the entity-reference, enum, range, length and data type
 * checks, or to the checks for custom fields. They share instance state: Data, _session,
 * _recordType and CustomFieldDefinitions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ComponentModel.DataAnnotations;

namespace FenneNix
{
    public partial class Validator<T> where T : new()
    {
        #region Private Functions
        void ValidateUniqueness(List<ValidationResult> results)
        {
            string idPropertyName = "Id";
            // Document records are identified by DocNo, all other records by Id.
            if (Data is IDoc) idPropertyName = "DocNo";

            NCDisplayHint hint = DataServiceHelper.GetNCDisplayHint(Data);
            String fullNamePropertyName = String.Empty;
            // The name to check comes from the display hint. With no hint, or when the hint
            // bypasses the check, fullNamePropertyName stays empty and no check is made.
            if (hint != null)
            {
                // Only the part of TextProperty before the first dot is used, so a TextProperty of
                // "FullName.Text" checks the "FullName" property.
                if (!hint.ByPassNameUniquenessCheck)
                    fullNamePropertyName = hint.TextProperty.Split(new char[] { '.' })[0];
            }

            dynamic svc = DataServiceHelper.GetService(_recordType, _session);
            if (!string.IsNullOrEmpty(fullNamePropertyName))
            {
                // A null value becomes an empty string so the ToString calls below cannot fail on
                // it.
                object colValue = Data.GetType().GetProperty(fullNamePropertyName).GetValue(Data, null) ?? string.Empty;
                bool isValidParent = true;

                // Only entities with a non-zero SubLevel have a parent to verify. The cast goes
                // through object because T is a generic type.
                if (Data is AOComplexSyncedEntity &&  ((AOComplexSyncedEntity)(object)Data).SubLevel != 0)
                {
                    string name = Data.GetType().GetProperty("Parent").GetValue(Data,null).ToString();
                    // Looks up the parent by its FullName in the service's table. A result of zero
                    // means no such parent exists.
                    var iCount = DBFunc.GetNCID(_session, svc.TableName, svc.IdCol, "FullName", name);
                    isValidParent = iCount != 0;
                }

                if (!isValidParent)
                {
                    results.Add(new ValidationResult() { Severity = ValidationMessageSeverityEnum.Critical, PropertyName = fullNamePropertyName, Value = colValue.ToString(),
                        Message = FenneNix.Resources.ValidationErrors.ParentCannotBeFound });
                    // Returns early, so the uniqueness check is skipped for a record whose parent
                    // is missing.
                    return;
                }

                int id = Convert.ToInt32(Data.GetType().GetProperty(idPropertyName).GetValue(Data, null));
                try
                {
                    // Any exception thrown by Unique is treated as a duplicate name and recorded
                    // with the FullNameUnique error code.
                    svc.Unique(Data, id, colValue.ToString());
                }
                catch
                {
                    results.Add(new ValidationResult() { Severity = ValidationMessageSeverityEnum.Critical, PropertyName = fullNamePropertyName, Value = colValue.ToString(), 
                        Message = string.Format(FenneNix.Resources.ValidationErrors.Unique,fullNamePropertyName) , ErrorCode = FenneNix.ErrorCodeEnum.FullNameUnique.ToString() });


                }
            }

        }

        /// <summary>
        /// Returns two values. Element 0 is the CSV cell mapped to childOfProperty, converted to
        /// int. Element 1 is the id found where colName equals value and fkey equals element 0.
        /// Both stay zero if the property has no mapped CSV column.
        /// </summary>
        int[] GetParentId(CsvRow row, List<CSVColumnMap> columns, List<CsvColumn> mapping, dynamic serviceType, string childOfProperty, object value, string colName)
        {
            int[] id = new int[2];
            PropertyInfo pinfo = Data.GetType().GetProperty(childOfProperty);
            string fkey = string.Empty; 
            // Picks the foreign key column in this order: NCJoinField.ForeignKey, then
            // NCColumn.Name, then the property name.
            object[] criteriaAttr = pinfo.GetCustomAttributes(typeof(NCJoinField), true);
            if (criteriaAttr.Count() != 0)
                fkey = ((NCJoinField)criteriaAttr.First()).ForeignKey;
            else
            {
                object[] attrs = pinfo.GetCustomAttributes(typeof(NCColumn), true);
                if (attrs.Count() != 0)
                    fkey = ((NCColumn)attrs.First()).Name;
                else
                    fkey = pinfo.Name;
            }
            CSVColumnMap csvColumn = CSVHelper.GetCSVColumnMap(columns, pinfo.Name);
            if (csvColumn != null)
            {
                CsvColumn column = CSVHelper.GetCSVColumn(mapping, csvColumn.ColumnName);

                if (column != null)
                {
                    try
                    {
                        id[0] = Convert.ToInt32(row[column.ColIndex]);

                        id[1] = (int)DBFunc.GetNCID(_session, serviceType.TableName, serviceType.IdCol, colName, value, fkey, id[0]);
                    }
                    catch
                    {
                        // If the conversion worked but the lookup failed, element 0 keeps the
                        // converted value and only element 1 is reset to zero.
                        id[1] = 0;
                    }
                }
            }
            return id;
        }
        /// <summary>
        /// Enum.Parse accepts a member name or a numeric string. For example, "Active" on an enum
        /// whose Active member equals 1 gives "1". On failure the method returns an empty string
        /// and records a Critical result that carries the CSV row index.
        /// </summary>
        string GetEnumValue(CsvRow row, PropertyInfo p, string value, CsvColumn csvColum, List<ValidationResult> results)
        {
            string id = string.Empty;
            try
            {
                id = Convert.ToString((int)Enum.Parse(p.PropertyType, value));

            }
            catch
            {
                ValidationResult result = new ValidationResult() { Severity = ValidationMessageSeverityEnum.Critical,PropertyName = p.Name,
                    RecordIndex = row.RowIndex,Value = value, Message = string.Format(FenneNix.Resources.ValidationErrors.InvalidValue,value),ErrorCode = FenneNix.ErrorCodeEnum.None.ToString()};
                results.Add(result);

            }
            return id;

        }

        void ValidateEnumValue(PropertyInfo pinfo,int value,List<ValidationResult> results)
        {

            // Values that match no defined member of the property's enum type are rejected.
            if (!Enum.IsDefined(pinfo.PropertyType, value))
            {
                ValidationResult result = new ValidationResult()
                {
                    Severity = ValidationMessageSeverityEnum.Critical,
                    PropertyName = pinfo.Name,
                    Value = value.ToString(),
                    Message = string.Format(FenneNix.Resources.ValidationErrors.InvalidValue, value),
                    ErrorCode = FenneNix.ErrorCodeEnum.None.ToString()
                };
                results.Add(result);
            }
        }

        /// <summary>
        /// For a nested key, makes a throwaway instance of the parent property's type to read the
        /// child property's PropertyInfo. That type needs a public parameterless constructor.
        /// </summary>
        PropertyInfo GetPropertyInfo(PropertyUnit propUnit)
        {
            
            if (DataServiceHelper.IsNestedProperty(propUnit.Key))
            {
                return
                Activator.CreateInstance(Data.GetType().GetProperty(propUnit.ParentProperty).PropertyType)
                       .GetType()
                       .GetProperty(propUnit.ChildProperty);
            }
            else return Data.GetType().GetProperty(propUnit.Key);
        }

        /// <summary>
        /// Returns the value after validation. For entity references this is whatever
        /// ValidateEntityRef returns, and only that check receives the warning severity.
        /// </summary>
        object HandleDataValue(object value, List<ValidationResult> results, PropertyInfo propInfo, PropertyUnit propertyUnit, Dictionary<string, string> validatedProps, ValidationMessageSeverityEnum warning = ValidationMessageSeverityEnum.Warning)
        {
            if (!propertyUnit.IsCustomField)
            {
                if (propertyUnit.IsEntityRef)
                    value = ValidateEntityRef((EntityRef)value, results, propInfo, propertyUnit, validatedProps, warning);
                else if (propertyUnit.IsEnum && value != null)
                    ValidateEnumValue(propInfo, (int)value, results);
                else if (value != null)
                {

                    object[] attr = propInfo.GetCustomAttributes(true);
                    // Record index 0 is passed because a single entity is validated here, not a
                    // CSV row.
                    ValidateRange(propertyUnit.Key, 0, value.ToString(), results, attr, propInfo.PropertyType);
                    ValidateStringLength(propertyUnit.Key, 0, value.ToString(), results, attr);
                    ValidateDataType(propertyUnit.Key, 0, value.ToString(), results, propInfo.PropertyType);
                }
            }
            else
            {
                // The custom field definition is matched by name against the unit's ChildProperty.
                CustomFieldDefinition attr = CustomFieldDefinitions.Where(c => c.Name == propertyUnit.ChildProperty).FirstOrDefault();
                if (attr.IsRequired && value == null)
                    results.Add(new ValidationResult() { Severity = ValidationMessageSeverityEnum.Critical, PropertyName = attr.Name, Message = string.Format(FenneNix.Resources.ValidationErrors.Required, attr.Name), ErrorCode = ErrorCodeEnum.RequiredField.ToString() });
                else if (value != null)
                {
                    Type t = ReflectionHelper.GetTypeFromEnum(attr.DataType);
                    ValidateDataType(attr.Name, 0, value.ToString(), results, t);
                    // Non-memo string custom fields are limited to the definition's FieldSize.
                    if (t == typeof(string) && attr.DataType != DataTypeEnum.ncMemo)
                    {
                        var attrs = new StringLengthAttribute(attr.FieldSize);
                        ValidateStringLength(attr.Name,0,value.ToString(),results,new StringLengthAttribute[] { attrs});

                    }
                }
            }
            return value;
        }
        #endregion
    }
}
