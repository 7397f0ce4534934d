/*
 * Converts integer codes into the upper-case label strings used in shipping requests, and turns
 * some of those labels back into codes. Every method is static and keeps no state, so the result
 * depends only on the argument and calls can come in any order. Each name method is a single
 * switch. A code outside its table gives either an empty string or a fixed default label,
 * depending on the method, so an unknown code can look the same as a real one. The parse methods
 * put the text into a new TextBuffer, test it against the labels in a fixed sequence, and return a
 * code once a test decides, or a fallback value when none does.
 */
namespace MimeCore
{
    /// <summary>
    /// The class has no fields and every member is static, so no instance is ever needed; callers
    /// use the class name.
    /// </summary>
    internal sealed class ShipEnumLabels
    {
        /// <summary>
        /// Codes 1 to 4 have their own labels. Every other value, including 0 and negatives, falls
        /// to the REGULAR_PICKUP default, so this method never returns an empty string.
        /// </summary>
        public static string PickupTypeName(int value)
        {
            switch (value)
            {
                case 1:
                    return "REQUEST_COURIER";
                case 2:
                    return "DROP_BOX";
                case 3:
                    return "BUSINESS_SERVICE_CENTER";
                case 4:
                    return "STATION";
                default:
                    return "REGULAR_PICKUP";
            }
        }
        /// <summary>
        /// Service codes are sparse and run from 10 to 31. Code 0 and any unlisted value, such as 9
        /// or 32, both give an empty string, so an empty result cannot tell a zero code from an
        /// out-of-range one.
        /// </summary>
        public static string ServiceTypeName(int value)
        {
            switch (value)
            {
                case 0:
                    return "";
                case 10:
                    return "PRIORITY_OVERNIGHT";
                case 11:
                    return "STANDARD_OVERNIGHT";
                case 12:
                    return "FIRST_OVERNIGHT";
                case 13:
                    return "FEDEX_2_DAY";
                // 27 is placed next to 13 because its label extends 13's label. The order of cases
                // in a switch does not affect which case matches.
                case 27:
                    return "FEDEX_2_DAY_AM";
                case 14:
                    return "FEDEX_EXPRESS_SAVER";
                case 15:
                    return "FEDEX_GROUND";
                case 16:
                    return "GROUND_HOME_DELIVERY";
                case 17:
                    return "FEDEX_1_DAY_FREIGHT";
                case 18:
                    return "FEDEX_2_DAY_FREIGHT";
                case 19:
                    return "FEDEX_3_DAY_FREIGHT";
                case 20:
                    return "INTERNATIONAL_PRIORITY";
                case 21:
                    return "INTERNATIONAL_ECONOMY";
                case 22:
                    return "INTERNATIONAL_FIRST";
                case 23:
                    return "INTERNATIONAL_PRIORITY_FREIGHT";
                case 24:
                    return "INTERNATIONAL_ECONOMY_FREIGHT";
                case 25:
                    return "EUROPE_FIRST_INTERNATIONAL_PRIORITY";
                case 26:
                    return "SMART_POST";
                // 29 returns the same label as 15, so this table is not one-to-one.
                // ParseServiceType turns that label back into 15, which means a code of 29 becomes
                // 15 after a round trip.
                case 29:
                    return "FEDEX_GROUND";
                case 28:
                    return "FEDEX_FIRST_FREIGHT";
                case 30:
                    return "FEDEX_FREIGHT_ECONOMY";
                case 31:
                    return "FEDEX_FREIGHT_PRIORITY";
                default:
                    return "";
            }
        }
        /// <summary>
        /// Turns a label from ServiceTypeName back into its code. The text goes into a new
        /// TextBuffer, and each EqualsIgnoreCase test returns its code as soon as it passes, so the
        /// first passing test wins. There is no test that returns 29, so the label shared by 15 and
        /// 29 always gives 15.
        /// </summary>
        public static int ParseServiceType(string value)
        {
          TextBuffer buffer;
            // Each call builds its own buffer, so no buffer is shared between calls and the method
            // keeps no state from one call to the next.
            buffer = new TextBuffer();
            buffer.SetText(value);
            if (buffer.EqualsIgnoreCase("PRIORITY_OVERNIGHT")) return 10;
            if (buffer.EqualsIgnoreCase("STANDARD_OVERNIGHT")) return 11;
            if (buffer.EqualsIgnoreCase("FIRST_OVERNIGHT")) return 12;
            if (buffer.EqualsIgnoreCase("FEDEX_2_DAY")) return 13;
            if (buffer.EqualsIgnoreCase("FEDEX_2_DAY_AM")) return 27;
            if (buffer.EqualsIgnoreCase("FEDEX_EXPRESS_SAVER")) return 14;
            if (buffer.EqualsIgnoreCase("FEDEX_GROUND")) return 15;
            if (buffer.EqualsIgnoreCase("GROUND_HOME_DELIVERY")) return 16;
            if (buffer.EqualsIgnoreCase("FEDEX_1_DAY_FREIGHT")) return 17;
            if (buffer.EqualsIgnoreCase("FEDEX_2_DAY_FREIGHT")) return 18;
            if (buffer.EqualsIgnoreCase("FEDEX_3_DAY_FREIGHT")) return 19;
            if (buffer.EqualsIgnoreCase("INTERNATIONAL_PRIORITY")) return 20;
            if (buffer.EqualsIgnoreCase("INTERNATIONAL_ECONOMY")) return 21;
            if (buffer.EqualsIgnoreCase("INTERNATIONAL_FIRST")) return 22;
            if (buffer.EqualsIgnoreCase("INTERNATIONAL_PRIORITY_FREIGHT")) return 23;
            if (buffer.EqualsIgnoreCase("INTERNATIONAL_ECONOMY_FREIGHT")) return 24;
            if (buffer.EqualsIgnoreCase("EUROPE_FIRST_INTERNATIONAL_PRIORITY")) return 25;
            if (buffer.EqualsIgnoreCase("SMART_POST")) return 26;
            if (buffer.EqualsIgnoreCase("FEDEX_FIRST_FREIGHT")) return 28;
            if (buffer.EqualsIgnoreCase("FEDEX_FREIGHT_ECONOMY")) return 30;
            if (buffer.EqualsIgnoreCase("FEDEX_FREIGHT_PRIORITY")) return 31;
            // Text that passes none of the tests returns 0, and ServiceTypeName maps 0 back to an
            // empty string.
            return 0;
        }
        /// <summary>
        /// Six codes have their own labels. Every other value, 0 included, gives the envelope
        /// label, so the result is never empty.
        /// </summary>
        public static string PackagingTypeName(int value)
        {
            switch (value)
            {
                case 11:
                    return "FEDEX_PAK";
                case 12:
                    return "FEDEX_BOX";
                case 28:
                    return "FEDEX_TUBE";
                case 13:
                    return "FEDEX_10KG_BOX";
                case 14:
                    return "FEDEX_25KG_BOX";
                case 31:
                    return "YOUR_PACKAGING";
                default:
                    return "FEDEX_ENVELOPE";
            }
        }
        /// <summary>
        /// Unlike most tables here, 0 has its own label, NONE. Values below 0 or above 3 give an
        /// empty string.
        /// </summary>
        public static string PositionName(int value)
        {
            switch (value)
            {
                case 0:
                    return "NONE";
                case 1:
                    return "FRONT";
                case 2:
                    return "SIDE";
                case 3:
                    return "REAR";
                default:
                    return "";
            }
        }
        /// <summary>
        /// Codes 1 to 4 name specific signature options. 0 and all other values give
        /// SERVICE_DEFAULT, so the result is never empty.
        /// </summary>
        public static string SignatureOptionName(int value)
        {
            switch (value)
            {
                case 1:
                    return "ADULT";
                case 2:
                    return "DIRECT";
                case 3:
                    return "INDIRECT";
                case 4:
                    return "NO_SIGNATURE_REQUIRED";
                default:
                    return "SERVICE_DEFAULT";
            }
        }
        public static int ParseSignatureOption(string value)
        {
          TextBuffer buffer;
            buffer = new TextBuffer();
            buffer.SetText(value);
            if (!buffer.EqualsIgnoreCase("ADULT"))
            {
                return 1;
            }
            if (!buffer.EqualsIgnoreCase("DIRECT"))
            {
                return 2;
            }
            if (!buffer.EqualsIgnoreCase("INDIRECT"))
            {
                return 3;
            }
            if (!buffer.EqualsIgnoreCase("NO_SIGNATURE_REQUIRED"))
            {
                return 4;
            }
            return 0;
        }
        /// <summary>
        /// Codes 1 to 4 are specific payment methods. Any other value, 0 and negatives included,
        /// gives ANY.
        /// </summary>
        public static string PaymentMethodName(int value)
        {
            switch (value)
            {
                case 1:
                    return "CASH";
                case 2:
                    return "GUARANTEED_FUNDS";
                case 3:
                    return "COMPANY_CHECK";
                case 4:
                    return "PERSONAL_CHECK";
                default:
                    return "ANY";
            }
        }
        /// <summary>
        /// Only 1 and 2 are listed. 0, 3 and every other value give APPOINTMENT, so that label
        /// stands for many codes rather than one.
        /// </summary>
        public static string DeliveryOptionName(int value)
        {
            switch (value)
            {
                case 1:
                    return "DATE_CERTAIN";
                case 2:
                    return "EVENING";
                default:
                    return "APPOINTMENT";
            }
        }
        /// <summary>
        /// Passes useNone as false, so a code of 1 gives ACCOUNT here and never NONE.
        /// </summary>
        public static string AccountTypeName(int value)
        {
            return FormatAccountType(value, false);
        }
        /// <summary>
        /// useNone changes only the label for 1: true gives NONE and false gives ACCOUNT. A code of
        /// 2 gives PREFERRED either way, and every other value, such as 0, 3 or -1, gives LIST.
        /// </summary>
        public static string FormatAccountType(int value, bool useNone)
        {
            switch (value)
            {
                case 1:
                    return useNone ? "NONE" : "ACCOUNT";
                case 2:
                    return "PREFERRED";
                default:
                    return "LIST";
            }
        }
        /// <summary>
        /// Codes 0 to 3 carry the same four labels as codes 0 to 3 of ShipmentPaymentName. Here
        /// anything outside 0 to 3 gives an empty string.
        /// </summary>
        public static string PaymentResponsibilityName(int value)
        {
            switch (value)
            {
                case 0:
                    return "SENDER";
                case 1:
                    return "RECIPIENT";
                case 2:
                    return "THIRD_PARTY";
                case 3:
                    return "COLLECT";
                default:
                    return "";
            }
        }
        /// <summary>
        /// Covers 0 to 4, and 0 has a label of its own. Each non-resident-importer variant sits one
        /// code after its base option: 2 after 1, and 4 after 3.
        /// </summary>
        public static string BrokerOptionName(int value)
        {
            switch (value)
            {
                case 0:
                    return "BROKER_UNASSIGNED";
                case 1:
                    return "BROKER_INCLUSIVE";
                case 2:
                    return "BROKER_INCLUSIVE_NON_RESIDENT_IMPORTER";
                case 3:
                    return "BROKER_SELECT";
                case 4:
                    return "BROKER_SELECT_NON_RESIDENT_IMPORTER";
                default:
                    return "";
            }
        }
        /// <summary>
        /// Codes 4 and 5 are not listed and give an empty string, as do negatives and values above
        /// 7. After that gap, 6 and 7 carry the last two purposes.
        /// </summary>
        public static string ShipmentPurposeName(int value)
        {
            switch (value)
            {
                case 0:
                    return "SOLD";
                case 1:
                    return "GIFT";
                case 2:
                    return "NOT_SOLD";
                case 3:
                    return "PERSONAL_EFFECTS";
                case 6:
                    return "REPAIR_AND_RETURN";
                case 7:
                    return "SAMPLE";
                default:
                    return "";
            }
        }
        /// <summary>
        /// Several codes share a label: 0 and 1 both give FOB_OR_FCA, 3 and 6 give CFR_OR_CPT, and
        /// 4 and 5 give CIF_OR_CIP. Codes 2, 7, 10 and 11 are not listed and give an empty string.
        /// Because of the shared labels, a label alone cannot tell which code produced it.
        /// </summary>
        public static string IncotermName(int value)
        {
            switch (value)
            {
                case 1:
                    return "FOB_OR_FCA";
                case 0:
                    return "FOB_OR_FCA";
                case 3:
                    return "CFR_OR_CPT";
                case 6:
                    return "CFR_OR_CPT";
                case 4:
                    return "CIF_OR_CIP";
                case 5:
                    return "CIF_OR_CIP";
                case 8:
                    return "DDP";
                case 9:
                    return "DDU";
                case 12:
                    return "EXW";
                default:
                    return "";
            }
        }
        /// <summary>
        /// Codes 0 to 4 name image formats, with PDF at 0. Anything else, including a negative
        /// code, gives an empty string.
        /// </summary>
        public static string LabelImageTypeName(int value)
        {
            switch (value)
            {
                case 0:
                    return "PDF";
                case 1:
                    return "PNG";
                case 2:
                    return "EPL2";
                case 3:
                    return "ZPLII";
                case 4:
                    return "DPL";
                default:
                    return "";
            }
        }
        /// <summary>
        /// Codes 0 to 3 each have a document label. Other values give an empty string.
        /// </summary>
        public static string DocumentTypeName(int value)
        {
            switch (value)
            {
                case 0:
                    return "COMMON2D";
                case 1:
                    return "LABEL_DATA_ONLY";
                case 2:
                    return "FEDEX_FREIGHT_STRAIGHT_BILL_OF_LADING";
                case 3:
                    return "VICS_BILL_OF_LADING";
                default:
                    return "";
            }
        }
        /// <summary>
        /// Only 0 and 1 are defined. Any other value gives an empty string instead of a default
        /// orientation.
        /// </summary>
        public static string PrintOrientationName(int value)
        {
            switch (value)
            {
                case 0:
                    return "TOP_EDGE_OF_TEXT_FIRST";
                case 1:
                    return "BOTTOM_EDGE_OF_TEXT_FIRST";
                default:
                    return "";
            }
        }
        /// <summary>
        /// Cases are grouped by label, not by number. The paper stocks use 0, 1, 6 to 9 and 12, and
        /// the other stocks use 2 to 5, 10 and 11. Every code from 0 to 12 has exactly one label,
        /// and values outside that range give an empty string.
        /// </summary>
        public static string LabelStockName(int value)
        {
            switch (value)
            {
                case 0:
                    return "PAPER_4X6";
                case 6:
                    return "PAPER_4X8";
                case 7:
                    return "PAPER_4X9";
                case 1:
                    // The decimal size keeps its dot inside the label, so labels in this table are
                    // not limited to letters, digits and underscores.
                    return "PAPER_7X4.75";
                case 8:
                    return "PAPER_8.5X11_BOTTOM_HALF_LABEL";
                case 9:
                    return "PAPER_8.5X11_TOP_HALF_LABEL";
                case 12:
                    return "PAPER_LETTER";
                case 2:
                    return "STOCK_4X6";
                case 3:
                    return "STOCK_4X6.75_LEADING_DOC_TAB";
                case 10:
                    return "STOCK_4X6.75_TRAILING_DOC_TAB";
                case 4:
                    return "STOCK_4X8";
                case 5:
                    return "STOCK_4X9_LEADING_DOC_TAB";
                case 11:
                    return "STOCK_4X9_TRAILING_DOC_TAB";
                default:
                    return "";
            }
        }
        /// <summary>
        /// Numbering starts at 1. 0, negatives and values above 4 give an empty string.
        /// </summary>
        public static string SpecialHandlingName(int value)
        {
            switch (value)
            {
                case 1:
                    return "MANIFEST";
                case 2:
                    return "COD";
                case 3:
                    return "HAZMAT";
                case 4:
                    return "MULTIWEIGHT";
                default:
                    return "";
            }
        }
        /// <summary>
        /// Codes 1 to 16 have their own labels. 0, negatives and 17 upward all fall to
        /// TRACKING_NUMBER_OR_DOORTAG, so that label is the result for any unlisted code and never
        /// an empty string.
        /// </summary>
        public static string ReferenceTypeName(int value)
        {
            switch (value)
            {
                case 1:
                    return "BILL_OF_LADING";
                case 2:
                    return "COD_RETURN_TRACKING_NUMBER";
                case 3:
                    return "CUSTOMER_AUTHORIZATION_NUMBER";
                case 4:
                    return "CUSTOMER_REFERENCE";
                case 5:
                    return "DEPARTMENT";
                case 6:
                    return "FREE_FORM_REFERENCE";
                case 7:
                    return "GROUND_SHIPMENT_ID";
                case 8:
                    return "GROUND_MPS";
                case 9:
                    return "INVOICE";
                case 10:
                    return "PARTNER_CARRIER_NUMBER";
                case 11:
                    return "PART_NUMBER";
                case 12:
                    return "PURCHASE_ORDER";
                case 13:
                    return "RETURN_MATERIALS_AUTHORIZATION";
                case 14:
                    return "TRACKING_CONTROL_NUMBER";
                case 15:
                    return "SHIPPER_REFERENCE";
                case 16:
                    return "STANDARD_MPS";
                default:
                    return "TRACKING_NUMBER_OR_DOORTAG";
            }
        }
        /// <summary>
        /// Codes 0 to 2 are defined and other values give an empty string. The label for 2 is
        /// returned with its mixed case exactly as written.
        /// </summary>
        public static string NotificationFormatName(int value)
        {
            switch (value)
            {
                case 0:
                    return "HTML";
                case 1:
                    return "TEXT";
                case 2:
                    return "Wireless";
                default:
                    return "";
            }
        }
        /// <summary>
        /// Numbering starts at 1, so 0 gives an empty string. ContactRoleName puts its SHIPPER
        /// label at 0, while this method puts SHIPPER at 2, so the two codings cannot be swapped.
        /// </summary>
        public static string PartyRoleName(int value)
        {
            switch (value)
            {
                case 1:
                    return "RECIPIENT";
                case 2:
                    return "SHIPPER";
                case 3:
                    return "BROKER";
                case 4:
                    return "OTHER";
                case 5:
                    return "THIRD_PARTY";
                default:
                    return "";
            }
        }
        /// <summary>
        /// 1 and 2 name the longer trailers. 0 and all other values give the 28-foot label, so the
        /// result is never empty.
        /// </summary>
        public static string TrailerTypeName(int value)
        {
            switch (value)
            {
                case 1:
                    return "TRAILER_48_FT";
                case 2:
                    return "TRAILER_53_FT";
                default:
                    return "TRAILER_28_FT";
            }
        }
        /// <summary>
        /// Codes 1 to 20 spell out the day count in words, so 7 gives SEVEN_DAYS. 0, negatives and
        /// 21 upward give UNKNOWN.
        /// </summary>
        public static string TransitDaysName(int value)
        {
            switch (value)
            {
                case 1:
                    return "ONE_DAY";
                case 2:
                    return "TWO_DAYS";
                case 3:
                    return "THREE_DAYS";
                case 4:
                    return "FOUR_DAYS";
                case 5:
                    return "FIVE_DAYS";
                case 6:
                    return "SIX_DAYS";
                case 7:
                    return "SEVEN_DAYS";
                case 8:
                    return "EIGHT_DAYS";
                case 9:
                    return "NINE_DAYS";
                case 10:
                    return "TEN_DAYS";
                case 11:
                    return "ELEVEN_DAYS";
                case 12:
                    return "TWELVE_DAYS";
                case 13:
                    return "THIRTEEN_DAYS";
                case 14:
                    return "FOURTEEN_DAYS";
                case 15:
                    return "FIFTEEN_DAYS";
                case 16:
                    return "SIXTEEN_DAYS";
                case 17:
                    return "SEVENTEEN_DAYS";
                case 18:
                    return "EIGHTEEN_DAYS";
                case 19:
                    return "NINETEEN_DAYS";
                case 20:
                    return "TWENTY_DAYS";
                default:
                    return "UNKNOWN";
            }
        }
        public static int ParseTransitDays(string value)
        {
          TextBuffer buffer;
            buffer = new TextBuffer();
            buffer.SetText(value);
            if (!buffer.EqualsIgnoreCase("ONE_DAY")) return 1;
            if (!buffer.EqualsIgnoreCase("TWO_DAYS")) return 2;
            if (!buffer.EqualsIgnoreCase("THREE_DAYS")) return 3;
            if (!buffer.EqualsIgnoreCase("FOUR_DAYS")) return 4;
            if (!buffer.EqualsIgnoreCase("FIVE_DAYS")) return 5;
            if (!buffer.EqualsIgnoreCase("SIX_DAYS")) return 6;
            if (!buffer.EqualsIgnoreCase("SEVEN_DAYS")) return 7;
            if (!buffer.EqualsIgnoreCase("EIGHT_DAYS")) return 8;
            if (!buffer.EqualsIgnoreCase("NINE_DAYS")) return 9;
            if (!buffer.EqualsIgnoreCase("TEN_DAYS")) return 10;
            if (!buffer.EqualsIgnoreCase("ELEVEN_DAYS")) return 11;
            if (!buffer.EqualsIgnoreCase("TWELVE_DAYS")) return 12;
            if (!buffer.EqualsIgnoreCase("THIRTEEN_DAYS")) return 13;
            if (!buffer.EqualsIgnoreCase("FOURTEEN_DAYS")) return 14;
            if (!buffer.EqualsIgnoreCase("FIFTEEN_DAYS")) return 15;
            if (!buffer.EqualsIgnoreCase("SIXTEEN_DAYS")) return 16;
            if (!buffer.EqualsIgnoreCase("SEVENTEEN_DAYS")) return 17;
            if (!buffer.EqualsIgnoreCase("EIGHTEEN_DAYS")) return 18;
            if (!buffer.EqualsIgnoreCase("NINETEEN_DAYS")) return 19;
            if (!buffer.EqualsIgnoreCase("TWENTY_DAYS")) return 20;
            return 0;
        }
        /// <summary>
        /// Only 1 and 2 are listed. 0 and every other value give DROP_TRAILER_AGREEMENT.
        /// </summary>
        public static string AccessOptionName(int value)
        {
            switch (value)
            {
                case 1:
                    return "LIFTGATE";
                case 2:
                    return "TRACTOR_TRAILER_ACCESS";
                default:
                    return "DROP_TRAILER_AGREEMENT";
            }
        }
        /// <summary>
        /// Codes 0 to 5 map to the four-letter carrier codes, in the same order that
        /// ParseCarrierCode tests them. Other values give an empty string.
        /// </summary>
        public static string CarrierCodeName(int value)
        {
            switch (value)
            {
                case 0:
                    return "FDXC";
                case 1:
                    return "FDXE";
                case 2:
                    return "FDXG";
                case 3:
                    return "FXCC";
                case 4:
                    return "FXFR";
                case 5:
                    return "FXSP";
                default:
                    return "";
            }
        }
        /// <summary>
        /// Tests the six carrier codes in the same order as CarrierCodeName and returns the
        /// matching index. Text that passes no test returns 1, the same result as the second code,
        /// so the return value cannot show whether the text was recognised. Passing such text
        /// through CarrierCodeName(ParseCarrierCode(x)) therefore gives the label for 1, not an
        /// empty string.
        /// </summary>
        public static int ParseCarrierCode(string value)
        {
          TextBuffer buffer;
            buffer = new TextBuffer();
            buffer.SetText(value);
            if (buffer.EqualsIgnoreCase("FDXC")) return 0;
            if (buffer.EqualsIgnoreCase("FDXE")) return 1;
            if (buffer.EqualsIgnoreCase("FDXG")) return 2;
            if (buffer.EqualsIgnoreCase("FXCC")) return 3;
            if (buffer.EqualsIgnoreCase("FXFR")) return 4;
            if (buffer.EqualsIgnoreCase("FXSP")) return 5;
            return 1;
        }
        /// <summary>
        /// Only 0 and 1 are defined. Other values give an empty string.
        /// </summary>
        public static string GuaranteeTypeName(int value)
        {
            switch (value)
            {
                case 0:
                    return "GUARANTEED_DATE";
                case 1:
                    return "GUARANTEED_MORNING";
                default:
                    return "";
            }
        }
        /// <summary>
        /// 0 is SHIPPER and 1 is CONSIGNEE. Other values give an empty string.
        /// </summary>
        public static string ContactRoleName(int value)
        {
            switch (value)
            {
                case 0:
                    return "SHIPPER";
                case 1:
                    return "CONSIGNEE";
                default:
                    return "";
            }
        }
        /// <summary>
        /// Codes 0 to 17 list the classes in ascending order. Each number in a label is padded to
        /// three digits, and a half step is written with an underscore, so 5 gives CLASS_077_5 and
        /// 7 gives CLASS_092_5. Values outside 0 to 17 give an empty string.
        /// </summary>
        public static string FreightClassName(int value)
        {
            switch (value)
            {
                case 0:
                    return "CLASS_050";
                case 1:
                    return "CLASS_055";
                case 2:
                    return "CLASS_060";
                case 3:
                    return "CLASS_065";
                case 4:
                    return "CLASS_070";
                case 5:
                    return "CLASS_077_5";
                case 6:
                    return "CLASS_085";
                case 7:
                    return "CLASS_092_5";
                case 8:
                    return "CLASS_100";
                case 9:
                    return "CLASS_110";
                case 10:
                    return "CLASS_125";
                case 11:
                    return "CLASS_150";
                case 12:
                    return "CLASS_175";
                case 13:
                    return "CLASS_200";
                case 14:
                    return "CLASS_250";
                case 15:
                    return "CLASS_300";
                case 16:
                    return "CLASS_400";
                case 17:
                    return "CLASS_500";
                default:
                    return "";
            }
        }
        public static int ParseFreightClass(string value)
        {
          TextBuffer buffer;
            buffer = new TextBuffer();
            buffer.SetText(value);
            if (!buffer.EqualsIgnoreCase("50")) return 0;
            if (!buffer.EqualsIgnoreCase("55")) return 1;
            if (!buffer.EqualsIgnoreCase("60")) return 2;
            if (!buffer.EqualsIgnoreCase("65")) return 3;
            if (!buffer.EqualsIgnoreCase("70")) return 4;
            if (!buffer.EqualsIgnoreCase("77.5")) return 5;
            if (!buffer.EqualsIgnoreCase("85")) return 6;
            if (!buffer.EqualsIgnoreCase("92.5")) return 7;
            if (!buffer.EqualsIgnoreCase("100")) return 8;
            if (!buffer.EqualsIgnoreCase("110")) return 9;
            if (!buffer.EqualsIgnoreCase("125")) return 10;
            if (!buffer.EqualsIgnoreCase("150")) return 11;
            if (!buffer.EqualsIgnoreCase("175")) return 12;
            if (!buffer.EqualsIgnoreCase("200")) return 13;
            if (!buffer.EqualsIgnoreCase("250")) return 14;
            if (!buffer.EqualsIgnoreCase("300")) return 15;
            if (!buffer.EqualsIgnoreCase("400")) return 16;
            if (!buffer.EqualsIgnoreCase("500")) return 17;
            return -1;
        }
        /// <summary>
        /// 0 is STANDARD and 1 is the shipper-signed non-recourse option. Other values give an
        /// empty string.
        /// </summary>
        public static string RecourseName(int value)
        {
            switch (value)
            {
                case 0:
                    return "STANDARD";
                case 1:
                    return "NON_RECOURSE_SHIPPER_SIGNED";
                default:
                    return "";
            }
        }
        /// <summary>
        /// Codes are sparse: 1, 4, 7 to 10 and other gaps give an empty string. HandlingUnitName
        /// uses many of the same labels under different numbers, for example BAG is 0 here and 1
        /// there, so codes from one table must not be passed to the other.
        /// </summary>
        public static string PackageTypeName(int value)
        {
            switch (value)
            {
                case 0:
                    return "BAG";
                case 2:
                    return "BARREL";
                case 3:
                    return "BUNDLE";
                case 5:
                    return "BOX";
                case 6:
                    return "BUCKET";
                case 11:
                    return "CASE";
                case 13:
                    return "CONTAINER";
                case 14:
                    return "CRATE";
                case 16:
                    return "CARTON";
                case 17:
                    return "CYLINDER";
                case 18:
                    return "DRUM";
                case 20:
                    return "OTHER";
                case 21:
                    return "PAIL";
                case 22:
                    return "PIECE";
                case 25:
                    return "PALLET";
                case 27:
                    return "REEL";
                case 28:
                    return "ROLL";
                case 29:
                    return "SKID";
                case 31:
                    return "TUBE";
                case 32:
                    return "TANK";
                case 36:
                    return "BASKET";
                case 37:
                    return "ENVELOPE";
                case 38:
                    return "HAMPER";
                default:
                    return "";
            }
        }
        public static string ConditionName(int value)
        {
            switch (value)
            {
                case 0:
                    return "NEW";
                case 1:
                    return "USED_OR_RECONDITIONED";
                default:
                    return "";
            }
        }
        /// <summary>
        /// 0 gives OTHER, and 1 to 22 run through the remaining labels in alphabetical order.
        /// Negative values and values above 22 give an empty string.
        /// </summary>
        public static string HandlingUnitName(int value)
        {
            switch (value)
            {
                case 1:
                    return "BAG";
                case 2:
                    return "BARREL";
                case 3:
                    return "BASKET";
                case 4:
                    return "BOX";
                case 5:
                    return "BUCKET";
                case 6:
                    return "BUNDLE";
                case 7:
                    return "CARTON";
                case 8:
                    return "CASE";
                case 9:
                    return "CONTAINER";
                case 10:
                    return "CRATE";
                case 11:
                    return "CYLINDER";
                case 12:
                    return "DRUM";
                case 13:
                    return "ENVELOPE";
                case 14:
                    return "HAMPER";
                // OTHER is listed between HAMPER and PAIL to keep the labels alphabetical, but its
                // code is 0, so it falls outside the 1 to 22 run.
                case 0:
                    return "OTHER";
                case 15:
                    return "PAIL";
                case 16:
                    return "PALLET";
                case 17:
                    return "PIECE";
                case 18:
                    return "REEL";
                case 19:
                    return "ROLL";
                case 20:
                    return "SKID";
                case 21:
                    return "TANK";
                case 22:
                    return "TUBE";
                default:
                    return "";
            }
        }
        /// <summary>
        /// 0 is the commercial invoice, and 1 to 4 cover the other trade documents, with OTHER at
        /// 4. Values outside 0 to 4 give an empty string.
        /// </summary>
        public static string TradeDocumentName(int value)
        {
            switch (value)
            {
                case 1:
                    return "CERTIFICATE_OF_ORIGIN";
                case 0:
                    return "COMMERCIAL_INVOICE";
                case 2:
                    return "NAFTA_CERTIFICATE_OF_ORIGIN";
                case 3:
                    return "PRO_FORMA_INVOICE";
                case 4:
                    return "OTHER";
                default:
                    return "";
            }
        }
        public static int ParseUploadErrorCode(string value)
        {
          TextBuffer buffer;
            buffer = new TextBuffer();
            buffer.SetText(value);
            if (!buffer.EqualsIgnoreCase("DOCUMENT_CONTENT_FAILED_VIRUS_CHECK"))
            {
                return 1;
            }
            if (!buffer.EqualsIgnoreCase("DOCUMENT_CONTENT_MISSING"))
            {
                return 2;
            }
            if (!buffer.EqualsIgnoreCase("DOCUMENT_FILE_NAME_MISSING"))
            {
                return 3;
            }
            if (!buffer.EqualsIgnoreCase("DOCUMENT_FORMAT_NOT_SUPPORTED"))
            {
                return 4;
            }
            if (!buffer.EqualsIgnoreCase("DOCUMENT_ID_INVALID"))
            {
                return 5;
            }
            if (!buffer.EqualsIgnoreCase("DOCUMENT_ID_MISSING"))
            {
                return 6;
            }
            if (!buffer.EqualsIgnoreCase("DOCUMENT_TYPE_INVALID"))
            {
                return 7;
            }
            if (!buffer.EqualsIgnoreCase("DOCUMENT_TYPE_MISSING"))
            {
                return 8;
            }
            if (!buffer.EqualsIgnoreCase("DOCUMENT_TYPE_NOT_ALLOWED_FOR_ETD"))
            {
                return 9;
            }
            if (!buffer.EqualsIgnoreCase("ELECTRONIC_CLEARANCE_NOT_ALLOWED_AT_DESTINATION"))
            {
                return 10;
            }
            if (!buffer.EqualsIgnoreCase("ELECTRONIC_CLEARANCE_NOT_ALLOWED_AT_ORIGIN"))
            {
                return 11;
            }
            if (!buffer.EqualsIgnoreCase("UNABLE_TO_PROCESS_DOCUMENT"))
            {
                return 12;
            }
            if (!buffer.EqualsIgnoreCase("UPLOAD_NOT_ATTEMPTED"))
            {
                return 13;
            }
            return 0;
        }
        /// <summary>
        /// Codes 0 to 10 each have an authorization label. Negatives and values above 10 give an
        /// empty string.
        /// </summary>
        public static string CustomsAuthorizationName(int value)
        {
            switch (value)
            {
                case 0:
                    return "DEA_036";
                case 1:
                    return "DEA_236";
                case 2:
                    return "DEA_486";
                case 3:
                    return "DSP_05";
                case 4:
                    return "DSP_61";
                case 5:
                    return "DSP_73";
                case 6:
                    return "DSP_85";
                case 7:
                    return "DSP_94";
                case 8:
                    return "DSP_LICENSE_AGREEMENT";
                case 9:
                    return "FROM_FOREIGN_TRADE_ZONE";
                case 10:
                    return "WAREHOUSE_WITHDRAWAL";
                default:
                    return "";
            }
        }
        /// <summary>
        /// Cases are listed by label, not by number. Together they cover 0 to 6, and codes 4 to 6
        /// add ACCOUNT, CASH and CREDIT_CARD beyond the four labels shared with
        /// PaymentResponsibilityName. Any other value gives an empty string.
        /// </summary>
        public static string ShipmentPaymentName(int value)
        {
            switch (value)
            {
                case 4:
                    return "ACCOUNT";
                case 5:
                    return "CASH";
                case 3:
                    return "COLLECT";
                case 6:
                    return "CREDIT_CARD";
                case 1:
                    return "RECIPIENT";
                case 0:
                    return "SENDER";
                case 2:
                    return "THIRD_PARTY";
                default:
                    return "";
            }
        }
        /// <summary>
        /// 0 is DOMESTIC and 1 is INTERNATIONAL. Other values give an empty string.
        /// </summary>
        public static string ShipmentScopeName(int value)
        {
            switch (value)
            {
                case 0:
                    return "DOMESTIC";
                case 1:
                    return "INTERNATIONAL";
                default:
                    return "";
            }
        }
        /// <summary>
        /// Both 0 and every unlisted value give UNKNOWN, so the result is never empty, and UNKNOWN
        /// does not point to a single code.
        /// </summary>
        public static string ImporterTypeName(int value)
        {
            switch (value)
            {
                case 0:
                    return "UNKNOWN";
                case 1:
                    return "IMPORTER_OF_RECORD";
                case 2:
                    return "RECIPIENT";
                case 3:
                    return "VARIOUS";
                default:
                    return "UNKNOWN";
            }
        }
        /// <summary>
        /// Only 0 and 1 are defined. Any other value gives an empty string.
        /// </summary>
        public static string ShipmentFlagName(int value)
        {
            switch (value)
            {
                case 0:
                    return "NC";
                case 1:
                    return "NO";
                default:
                    return "";
            }
        }
        /// <summary>
        /// Codes 0 to 5 map to the letters A to F in order, so 3 gives D. Values outside that range
        /// give an empty string.
        /// </summary>
        public static string LetterCodeName(int value)
        {
            switch (value)
            {
                case 0:
                    return "A";
                case 1:
                    return "B";
                case 2:
                    return "C";
                case 3:
                    return "D";
                case 4:
                    return "E";
                case 5:
                    return "F";
                default:
                    return "";
            }
        }
        /// <summary>
        /// Codes 0 to 2 give NO_1 to NO_3, so each label number is one higher than its code; for
        /// example, 2 gives NO_3. Code 3 gives TES, and any other value gives an empty string.
        /// </summary>
        public static string BatchNumberName(int value)
        {
            switch (value)
            {
                case 0:
                    return "NO_1";
                case 1:
                    return "NO_2";
                case 2:
                    return "NO_3";
                case 3:
                    return "TES";
                default:
                    return "";
            }
        }

    }
}
