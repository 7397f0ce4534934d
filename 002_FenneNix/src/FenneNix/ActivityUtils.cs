/*
 * Chooses the calendar colour for an activity from the type of record it relates to, with user
 * preferences taking priority.
 */
using System.Collections.Generic;
using System.Web;

namespace FenneNix
{
    public static class ActivityUtils
    {
        /// <summary>
        /// Determine what color a event will have in the calendar view
        /// </summary>
        public static string GetColorForEntityType(Activity activity, Dictionary<RecordTypeEnum, string> userPrefs)
        {
            //if we have a preference, return it
            if (userPrefs.ContainsKey(activity.RelatedToEntityType))
            {
                // A saved preference wins over every built-in colour, including the default.
                // userPrefs must not be null.
                return userPrefs[activity.RelatedToEntityType];
            }

            //switch on default options
            switch (activity.RelatedToEntityType)
            {
                // With no preference, an activity related to a Quote gets "#d6dbff".
                case RecordTypeEnum.Quote:
                    return "#d6dbff";
                case RecordTypeEnum.SalesOrder:
                    return "#99ABEA";
                case RecordTypeEnum.Lead:
                    return "#eae699";
                case RecordTypeEnum.Customer:
                    return "#caea99";
                case RecordTypeEnum.VendorReturn:
                case RecordTypeEnum.CustomerReturn:
                    return "#ff8f8f";
                // Vendor shares "#eabe99" with WorkOrder and Disassembly below, so these types are
                // not distinguished by colour.
                case RecordTypeEnum.Vendor:
                    return "#eabe99";
                case RecordTypeEnum.PurchaseOrder:
                    return "#b899ea";
                case RecordTypeEnum.Adjustment:
                case RecordTypeEnum.Transfer:
                    return "#dbd9d8";
                case RecordTypeEnum.Receiver:
                case RecordTypeEnum.ShipDoc:
                    return "#99ead9";
                case RecordTypeEnum.WorkOrder:
                case RecordTypeEnum.Disassembly:
                    return "#eabe99";
                // Any record type not listed falls back to "#e199ea".
                default:
                    return "#e199ea";
            }
        }
    }
}
