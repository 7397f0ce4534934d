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
            customFields.ForEach(x =>
            {
                x.Caption = x.Caption + " (only for preview)";
                CustomFieldDefinition custFieldDef = custFieldDefs.Where(y => y.Name == x.Name).FirstOrDefault();
                if (custFieldDef != null)
                {
                    switch (custFieldDef.DataType)
                    {
                        case DataTypeEnum.ncAmount:
                        case DataTypeEnum.ncQuantity:
                        case DataTypeEnum.ncQuantity:
                            x.Value = "$10";
                            break;
                        case DataTypeEnum.ncDate:
                            x.Value = "1/1/2000";
                            break;
                        case DataTypeEnum.ncDatetime:
                            x.Value = "1/1/2000 12:00:00";
                            break;
                        case DataTypeEnum.ncEmail:
                            x.Value = "support@vendor.example";
                            break;
                        case DataTypeEnum.ncImage:
                            x.Value = "[IMAGE]";
                            break;
                        case DataTypeEnum.ncInt:
                        case DataTypeEnum.ncInt:
                            x.Value = "5";
                            break;
                        case DataTypeEnum.ncSelect:
                            x.Value = "[SELECTED DEFAULT]";
                            break;
                        case DataTypeEnum.ncString:
                        case DataTypeEnum.ncString:
                            x.Value = "Default";
                            break;
                        case DataTypeEnum.ncPassword:
                            x.Value = "********";
                            break;
                        case DataTypeEnum.ncPercent:
                            x.Value = "5%";
                            break;
                        case DataTypeEnum.ncUrl:
                            x.Value = "https://www.vendor.example";
                            break;
                        case DataTypeEnum.ncYesNo:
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
            string classNmae = String.Empty;
            switch (type)
            {
                case FormSubSectionEnum.Address1:
                    switch (modelType)
                    {
                        case RecordTypeEnum.Adjustment:
                            classNmae = MiscLabels.Adjustment_Info;
                            break;
                        case RecordTypeEnum.PurchaseOrder:
                        case RecordTypeEnum.Invoice:
                        case RecordTypeEnum.SalesOrder:
                        case RecordTypeEnum.ShipDoc:
                        case RecordTypeEnum.PickTicket:
                            classNmae = MiscLabels.Bill_Info;
                            break;
                        case RecordTypeEnum.Customer:
                        case RecordTypeEnum.Payment:
                        case RecordTypeEnum.CustomerCreditMemo:
                            classNmae = MiscLabels.Bill_Info;
                            break;

                        case RecordTypeEnum.Adjustment:
                            classNmae = MiscLabels.From_Info;
                            break;
                    }
                    break;
                case FormSubSectionEnum.Address2:
                    switch (modelType)
                    {
                        case RecordTypeEnum.SalesOrder:
                        case RecordTypeEnum.ShipDoc:
                        case RecordTypeEnum.PickTicket:
                        case RecordTypeEnum.Invoice:
                        case RecordTypeEnum.PurchaseOrder:
                            classNmae = MiscLabels.Ship_Info;
                            break;
                        case RecordTypeEnum.Adjustment:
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
            string addressName = String.Empty;
            switch (type)
            {
                case FormSubSectionEnum.Address1:
                    switch (modelType)
                    {
                        case RecordTypeEnum.Adjustment:
                            addressName = FenneNix.Resources.PropertyNames.Address;
                            break;
                        case RecordTypeEnum.PurchaseOrder:
                        case RecordTypeEnum.Invoice:
                        case RecordTypeEnum.SalesOrder:
                        case RecordTypeEnum.ShipDoc:
                        case RecordTypeEnum.PickTicket:
                            addressName = MiscLabels.BILLTO;
                            break;
                        case RecordTypeEnum.Customer:
                        case RecordTypeEnum.Payment:
                        case RecordTypeEnum.CustomerCreditMemo:
                            addressName = MiscLabels.BILLTO;
                            break;

                        case RecordTypeEnum.Adjustment:
                            addressName = MiscLabels.FROM_;
                            break;
                    }
                    break;
                case FormSubSectionEnum.Address2:
                    switch (modelType)
                    {
                        case RecordTypeEnum.SalesOrder:
                        case RecordTypeEnum.ShipDoc:
                        case RecordTypeEnum.PickTicket:
                        case RecordTypeEnum.Invoice:
                        case RecordTypeEnum.PurchaseOrder:
                        case RecordTypeEnum.ShippingOnline:
                            addressName = MiscLabels.SHIPTO;
                            break;
                        case RecordTypeEnum.Adjustment:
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
            DisplayUnit dUnit = (DisplayUnit)dUnits.Where(du => du.PropertyName == pName).FirstOrDefault();
            dUnit.IsUsed = val;
        }

    }
}
