/*
 * Holds a form tab's grid position, subsection type and display units, and builds a subsection
 * caption for it. GetSubsectionName takes the enum's display text and uses it as a format string.
 * It fills that string with an address label chosen from the record type.
 */
using FenneNix;
using Resources;
using System;
using System.Collections.Generic;

namespace ELVODEX
{
    public class FormContainerDataTab
    {
        public int datarow { get; set; }
        public int datacolumn { get; set; }
        public FormSubSectionEnum Type { get; set; }
        public List<DisplayUnit> DisplayUnits { get; set; }

        public string GetSubsectionName(FormSubSectionEnum type, RecordTypeEnum modelType)
        {
            // The display value is the format string, so it needs a {0} placeholder for the label
            // to appear; with no placeholder String.Format returns it unchanged. Section types
            // other than BillAddress and ShipAddress return it unformatted.
            string addressName = EnumHelper<FormSubSectionEnum>.GetDisplayValue(type);
            switch (type)
            {
                case FormSubSectionEnum.BillAddress:
                    // Record types not listed, such as ShippingOnline, keep the raw display text.
                    // Example: Invoice gives "Bill Address", while ItemAdjustment gives "From
                    // Address".
                    switch (modelType)
                    {
                        case RecordTypeEnum.Adjustment:
                            addressName = String.Format(addressName, "Adjustment Address");
                            break;
                        case RecordTypeEnum.PurchasingOrder:
                        case RecordTypeEnum.Invoice:
                        case RecordTypeEnum.Order:
                        case RecordTypeEnum.Ordershipment:
                        case RecordTypeEnum.PickTicket:
                            addressName = String.Format(addressName, "Bill Address");
                            break;
                        case RecordTypeEnum.Customer:
                        case RecordTypeEnum.Payment:
                        case RecordTypeEnum.CustomerCreditMemo:
                            addressName = String.Format(addressName, "Bill Address");
                            break;

                        case RecordTypeEnum.ItemAdjustment:
                            addressName = String.Format(addressName, "From Address");
                            break;
                    }
                    break;
                case FormSubSectionEnum.ShipAddress:
                    // Only these six types get a ship label here; Adjustment, Customer and Payment
                    // fall through and keep the raw text.
                    switch (modelType)
                    {
                        case RecordTypeEnum.Order:
                        case RecordTypeEnum.Ordershipment:
                        case RecordTypeEnum.PickTicket:
                        case RecordTypeEnum.Invoice:
                        case RecordTypeEnum.PurchasingOrder:
                        case RecordTypeEnum.ShippingOnline:
                            addressName = String.Format(addressName, "Ship Address");
                            break;
                        case RecordTypeEnum.ItemAdjustment:
                            addressName = String.Format(addressName, "To Address");
                            break;
                    }
                    break;

            }
            return addressName;
        }
    }
}
