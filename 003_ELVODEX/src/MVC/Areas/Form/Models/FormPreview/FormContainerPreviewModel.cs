/*
 * Preview helpers for a form container. They fill custom fields with placeholder values marked as
 * preview-only and map an address subsection plus record type to a label or header resource. They
 * also normalise date strings to the short date format and set IsUsed on a named display property.
 * GetClassName and GetAddressName follow the same case layout as GetSubsectionName in
 * FormContainerDataTab. The one difference is that GetAddressName also maps ShippingOnline under
 * ShipAddress, which GetClassName does not.
 */
using FenneNix;
using Resources;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELVODEX
{
    public partial class FormContainerPreviewModel : GenericEditorModel<FormEditModel>, IEditModelExtention
    {
        /// <summary>
        /// To set custom field caption and dummy value to fill custom fields in preview
        /// </summary>
        /// <param name="custFieldDefs"></param>
        /// <param name="customFields"></param>
        private void FillCustomFieldsWithDefaultValues(List<CustomFieldDefinition> custFieldDefs, List<CustomFieldData> customFields)
        {
            // Changes each CustomFieldData in place. The suffix is appended on every call, so
            // running this twice over the same list adds " (only for preview)" twice.
            customFields.ForEach(x =>
            {
                x.Caption = x.Caption + " (only for preview)";
                // Definitions are matched by exact, case-sensitive Name equality, and the first
                // match wins when names repeat. A field with no definition gets "DefaultValue" in
                // the else branch.
                CustomFieldDefinition custFieldDef = custFieldDefs.Where(y => y.Name == x.Name).FirstOrDefault();
                if (custFieldDef != null)
                {
                    // Each data type gets a fixed display string, not a typed value. Currency,
                    // float and decimal all show "$10", and the date strings are literal, not
                    // culture-formatted. Any DataTypeEnum member not listed here shows "DEFAULT".
                    switch (custFieldDef.DataType)
                    {
                        case DataTypeEnum.CurrencyValue:
                        case DataTypeEnum.FloatValue:
                        case DataTypeEnum.DecimalValue:
                            x.Value = "$10";
                            break;
                        case DataTypeEnum.DateValue:
                            x.Value = "1/1/2000";
                            break;
                        case DataTypeEnum.DateTimeValue:
                            x.Value = "1/1/2000 12:00:00";
                            break;
                        case DataTypeEnum.EmailValue:
                            x.Value = "support@vendor.example";
                            break;
                        case DataTypeEnum.ImageValue:
                            x.Value = "[IMAGE]";
                            break;
                        case DataTypeEnum.IntegerValue:
                        case DataTypeEnum.IntegerHugeValue:
                            x.Value = "5";
                            break;
                        case DataTypeEnum.MultiSelectListValue:
                            x.Value = "[SELECTED DEFAULT]";
                            break;
                        case DataTypeEnum.NameValue:
                        case DataTypeEnum.TextValue:
                            x.Value = "Default";
                            break;
                        case DataTypeEnum.PasswordValue:
                            x.Value = "********";
                            break;
                        case DataTypeEnum.PercentValue:
                            x.Value = "5%";
                            break;
                        case DataTypeEnum.UrlValue:
                            x.Value = "https://www.vendor.example";
                            break;
                        case DataTypeEnum.YesNoValue:
                            x.Value = "Yes";
                            break;
                        default:
                            x.Value = "DEFAULT";
                            break;
                    }
                }
                else
                {
                    x.Value = "DefaultValue";
                }
            });
        }

        /// <summary>
        /// To get class name for address on basis of type and module type (Order,Invoice,Item etc..)
        /// </summary>
        /// <param name="type"></param>
        /// <param name="modelType"></param>
        /// <returns></returns>
        public string GetClassName(FormSubSectionEnum type, RecordTypeEnum modelType)
        {
            // Stays String.Empty, never null, when the section is neither BillAddress nor
            // ShipAddress or the record type has no case below.
            string classNmae = String.Empty;
            switch (type)
            {
                case FormSubSectionEnum.BillAddress:
                    // The Customer, Payment and CustomerCreditMemo group yields the same Bill_Info
                    // resource as the group above it, so the two groups are interchangeable in
                    // result.
                    switch (modelType)
                    {
                        case RecordTypeEnum.Adjustment:
                            classNmae = MiscLabels.Adjustment_Info;
                            break;
                        case RecordTypeEnum.PurchasingOrder:
                        case RecordTypeEnum.Invoice:
                        case RecordTypeEnum.Order:
                        case RecordTypeEnum.Ordershipment:
                        case RecordTypeEnum.PickTicket:
                            classNmae = MiscLabels.Bill_Info;
                            break;
                        case RecordTypeEnum.Customer:
                        case RecordTypeEnum.Payment:
                        case RecordTypeEnum.CustomerCreditMemo:
                            classNmae = MiscLabels.Bill_Info;
                            break;

                        case RecordTypeEnum.ItemAdjustment:
                            classNmae = MiscLabels.From_Info;
                            break;
                    }
                    break;
                case FormSubSectionEnum.ShipAddress:
                    // ShippingOnline has no case here, so a ShippingOnline ship address gets an
                    // empty class name even though GetAddressName returns SHIPTO for it.
                    switch (modelType)
                    {
                        case RecordTypeEnum.Order:
                        case RecordTypeEnum.Ordershipment:
                        case RecordTypeEnum.PickTicket:
                        case RecordTypeEnum.Invoice:
                        case RecordTypeEnum.PurchasingOrder:
                            classNmae = MiscLabels.Ship_Info;
                            break;
                        case RecordTypeEnum.ItemAdjustment:
                            classNmae = MiscLabels.To_Info;
                            break;

                    }
                    break;

            }
            return classNmae;
        }
        /// <summary>
        /// To get address header Name for address on basis of type and module type (Order,Invoice,Item etc..)
        /// </summary>
        /// <param name="type"></param>
        /// <param name="modelType"></param>
        /// <returns></returns>
        public static string GetAddressName(FormSubSectionEnum type, RecordTypeEnum modelType)
        {
            // Static, so callers can get the header without a preview model instance. The result
            // is empty for any unlisted section or record type.
            string addressName = String.Empty;
            switch (type)
            {
                case FormSubSectionEnum.BillAddress:
                    switch (modelType)
                    {
                        case RecordTypeEnum.Adjustment:
                            // Adjustment takes its header from the FenneNix property-name
                            // resources rather than MiscLabels, unlike the other cases.
                            addressName = FenneNix.Resources.PropertyNames.Address;
                            break;
                        case RecordTypeEnum.PurchasingOrder:
                        case RecordTypeEnum.Invoice:
                        case RecordTypeEnum.Order:
                        case RecordTypeEnum.Ordershipment:
                        case RecordTypeEnum.PickTicket:
                            addressName = MiscLabels.BILLTO;
                            break;
                        case RecordTypeEnum.Customer:
                        case RecordTypeEnum.Payment:
                        case RecordTypeEnum.CustomerCreditMemo:
                            addressName = MiscLabels.BILLTO;
                            break;

                        case RecordTypeEnum.ItemAdjustment:
                            addressName = MiscLabels.FROM_;
                            break;
                    }
                    break;
                case FormSubSectionEnum.ShipAddress:
                    switch (modelType)
                    {
                        case RecordTypeEnum.Order:
                        case RecordTypeEnum.Ordershipment:
                        case RecordTypeEnum.PickTicket:
                        case RecordTypeEnum.Invoice:
                        case RecordTypeEnum.PurchasingOrder:
                        case RecordTypeEnum.ShippingOnline:
                            addressName = MiscLabels.SHIPTO;
                            break;
                        case RecordTypeEnum.ItemAdjustment:
                            addressName = MiscLabels.TO_;
                            break;

                    }
                    break;

            }
            return addressName;
        }

        /// <summary>
        /// To convert short date time format
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public string FormatDate(string date)
        {
            // Parsing always uses en-US rules, whatever the thread culture, so "3/4/2020" is read
            // as March 4. ToShortDateString then formats with the current culture: "3/4/2020"
            // under en-US, "04/03/2020" under en-GB. Any time part is dropped, so "1/1/2000
            // 12:00:00" becomes "1/1/2000".
            try
            {
                DateTime parsedDate;
                System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("en-US");
                if (DateTime.TryParse(date, provider, System.Globalization.DateTimeStyles.None, out parsedDate))
                {
                    return parsedDate.ToShortDateString();
                }
            }
            catch
            {
                return date;
            }
            // Text that does not parse, such as "TBD", and null input (TryParse returns false)
            // come back unchanged.
            return date;
        }
        /// <summary>
        /// Set details in-use for product 
        /// </summary>
        /// <param name="dUnits"></param>
        /// <param name="pName"></param>
        /// <param name="val"></param>
        public static void SetDisplayPropertyInUseToDetailsLineItemOptions(List<DisplayProperty> dUnits, string pName, bool val)
        {
            // pName must match an existing PropertyName; otherwise dUnit is null and the
            // assignment throws NullReferenceException. Only the first matching entry is updated,
            // even if names repeat.
            DisplayUnit dUnit = dUnits.Where(du => du.PropertyName == pName).FirstOrDefault();
            dUnit.IsUsed = val;
        }

    }
}
