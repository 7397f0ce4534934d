/*
 * Sets up a validator for one record type, keeping its property units and the custom field
 * definitions that its data service returns. The first constructor copies a supplied unit list
 * and, for sales orders and quotes, appends a required yes/no IsNew unit; it leaves Data unset.
 * The second builds the units from the editor layout, stores the given data, and fills that data's
 * CustomFields when definitions exist and the property is null.
 */
using FenneNix.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace FenneNix
{
    public partial class Validator<T> where T : new()
    {
        public T Data { get; set; }
        SessionInfo _session;
        private List<PropertyUnit> _propertyUnits { get; set; }
        List<object> updatebleRecords = new List<object>();
        Dictionary<int, int> prvDic = new Dictionary<int, int>();
        List<PropertyInfo> _altPropsCheck;
        RecordTypeEnum _recordType;
        public List<CustomFieldDefinition> CustomFieldDefinitions { get; set; }

        public Validator(SessionInfo session, RecordTypeEnum recordType, List<PropertyUnit> propertyunits)
        {
            _session = session;
            _recordType = recordType;
            // The units go into a new list, so appending IsNew never changes the caller's list.
            _propertyUnits = new List<PropertyUnit>();
            _propertyUnits.AddRange(propertyunits);

            if (recordType == RecordTypeEnum.SalesOrder || recordType == RecordTypeEnum.Quote) {
                // add IsNew to these two records
                _propertyUnits.Add(new PropertyUnit() { Key = "IsNew", ParentProperty = "IsNew", DisplayName = PropertyNames.IsNew, DateType = DataTypeEnum.ncYesNo, IsRequired = true, ParentDataType = "boolean" });
            }
            // The service is dynamic, so GetCustomFieldDefinitions is bound at run time for
            // whichever service matches the record type.
            dynamic dsvc = DataServiceHelper.GetService(recordType, _session);
            this.CustomFieldDefinitions = dsvc.GetCustomFieldDefinitions();


        }
        public Validator(SessionInfo session, RecordTypeEnum recordType, T data)
        {
            _session = session;
            _recordType = recordType;

            #region CustomFields
            // always get new custom fields since they start to appear as new sales order are created.
            dynamic dsvc = DataServiceHelper.GetService(recordType, _session);
            this.CustomFieldDefinitions = dsvc.GetCustomFieldDefinitions();
            #endregion

            LayoutHelper lh = new LayoutHelper(session);
            // The definitions must be fetched first because the layout builder takes them as
            // input.
            _propertyUnits = lh.BuildPropertyUnits(recordType, CustomFieldDefinitions, LayoutTypeEnum.Editor);


            this.Data = data;
            if (this.CustomFieldDefinitions != null && this.CustomFieldDefinitions.Count() > 0)
            {
                try
                {

                    // T must expose a public CustomFields property, and existing values are kept
                    // because it is only set when null.
                    if (this.Data.GetType().GetProperty("CustomFields").GetValue(this.Data, null) == null)
                    {

                        CustomFieldDataService cfsvc = new CustomFieldDataService(this._session);
                        dynamic dsvc2 = DataServiceHelper.GetService(_recordType, _session);

                        this.Data.GetType().GetProperty("CustomFields").SetValue(this.Data, cfsvc.SetupCustomFields(dsvc2.TableName, CustomFieldDefinitions), null);
                    }
                }
                catch (Exception)
                {
                    throw;
                }


            }

        }

        /// <summary>
        /// This returns the live list, so anything callers add is seen by the validator.
        /// </summary>
        public List<object> UpdatebleRecords { get { return updatebleRecords; } }

        public Dictionary<int, int> PrvDiv { get { return prvDic; } }
    }
}
