/*
 * Translates small integer option values into the fixed code strings and display labels used in
 * the carrier's XML messages. Two helpers run the other way, from a string through a CodeList.
 * Each method is a self-contained switch or list with no shared state, so calls can come in any
 * order. Most unmapped inputs yield an empty string, which lets callers pass the result straight
 * through; GetPackagingCode returns "00" and GetPackagingDescription returns "UNKNOWN" instead.
 * FreightShipment uses GetServiceCode, GetReferenceTypeCode and GetPrintModeCode, and pairs
 * FindSurchargeIndex with GetSurchargeDescription when it reads rate lines.
 */
using System;

namespace MimeCore
{
	
	/// <summary>
	/// Every member is static and there are no fields, so the class is only used through its name
	/// and never holds state between calls.
	/// </summary>
	sealed internal class CodeTables : Object //This is used internally to translate values to and from UPS.
	{
        
		//--------------------------------------------------------------------------------
		//
		// The type of pickup
		//
		//--------------------------------------------------------------------------------
		
		public static string GetPackageTypeCode(int value)
		{
			// Inputs 0 to 5 map to two-digit codes, for example 3 gives "07"; any other value,
			// negative ones included, falls to the default and gives "".
			switch (value)
			{
				case 0:
					return "01";
				case 1:
					return "03";
				case 2:
					return "06";
				case 3:
					return "07";
				case 4:
					return "19";
				case 5:
					return "20";
				default:
					return "";
			}
		}
        
		//--------------------------------------------------------------------------------
		//
		// Pickup option
		//
		//--------------------------------------------------------------------------------
		
		public static string GetOptionCode(int value)
		{
			// The "00" for input 0 is a real code and differs from the "" returned for anything
			// outside 0 to 3, so a caller that tests for an empty result must not treat "00" as
			// missing.
			switch (value)
			{
				case 0:
					return "00";
					
				case 1:
					return "01";
					
				case 2:
					return "04";
					
				case 3:
					return "53";
					
				default:
					return "";
			}
		}
        
		//--------------------------------------------------------------------------------
		// Type of package
		//--------------------------------------------------------------------------------
		
		public static string GetPackagingCode(int value)
		{
			// Inputs are sparse numbers shared with GetPackagingDescription; for example 31 gives
			// "02" and is described there as "Customer Supplied Package". Unmapped input returns
			// "00" rather than "", so this method never returns an empty string.
			switch (value)
			{
				case 2:
					return "01";
				case 31:
					return "02";
				case 28:
					return "03";
				case 11:
					return "04";
				case 12:
					return "21";
				case 14:
					return "24";
				case 13:
					return "25";
				case 30:
					return "30";
				case 15:
					return "2a";
				case 16:
					return "2b";
				case 17:
					return "2c";
				case 33:
					return "56";
				case 34:
					return "57";
				case 35:
					return "58";
				case 36:
					return "59";
				case 37:
					return "60";
				case 38:
					return "61";
				case 39:
					return "62";
				case 40:
					return "63";
				case 41:
					return "64";
				case 42:
					return "65";
				case 43:
					return "66";
				case 44:
					return "67";
				default:
					return "00";
			}
		}
        
		//--------------------------------------------------------------------------------
		// Description of the type of package
		//--------------------------------------------------------------------------------
		public static string GetPackagingDescription(int value)
		{
			// Accepts exactly the same set of inputs as GetPackagingCode, so a new packaging value
			// needs a case in both methods; otherwise one side falls to "00" and the other to
			// "UNKNOWN".
			switch (value)
			{
				case 2:
					return "UPS Letter";
				case 28:
					return "Tube";
				case 11:
					return "Pak";
				case 12:
					return "Express Box";
				case 14:
					return "25KG Box";
				case 13:
					return "10KG Box";
				case 30:
					return "Pallet";
				case 15:
					return "Small Express Box";
				case 16:
					return "Medium Express Box";
				case 17:
					return "Large Express Box";
				case 31:
					return "Customer Supplied Package";
				case 33:
					return "Flats";
				case 34:
					return "Parcels";
				case 35:
					return "Bound and Printed Matter";
				case 36:
					return "First Class";
				case 37:
					return "Priority";
				case 38:
					return "Machinables";
				case 39:
					return "Irregulars";
				case 40:
					return "Parcel Post";
				case 41:
					return "Bound and Printed Matter Parcel";
				case 42:
					return "Media Mail";
				case 43:
					return "Bound and Printed Matter Flat";
				case 44:
					return "Standard Flat";
				default:
					return "UNKNOWN";
			}
		}
        
        //--------------------------------------------------------------------------------
        // Type of rate
        //--------------------------------------------------------------------------------
        public static string GetPaymentCode(int value)
        {
            // The inputs are 1, 2, 4 and 5, not a contiguous range: 4 gives "1", 1 gives "3", and
            // 0 or 3 fall to "".
            switch (value)
            {
				case 5:
					return "4";
				case 4:
					return "1";
				case 2:
					return "2";
				case 1:
                    return "3";
				default:
					return "";
            }
        }
        
		//--------------------------------------------------------------------------------
		// Destination type
		//--------------------------------------------------------------------------------
		
		public static string GetPaymentModeCode(int value)
		{
			// Only 0 and 1 are mapped, to "1" and "9"; everything else gives "".
			switch (value)
			{
				case 0:
					return "1";
				case 1:
					return "9";
				default:
					return "";
			}
		}
        
		//--------------------------------------------------------------------------------
		// Pickup address type
		//--------------------------------------------------------------------------------
		
		public static string GetTaxCode(int value)
		{
			// Input 1 has no case, so only 0 (giving "0") and 2 (giving "8") produce a code.
			switch (value)
			{
				case 0:
					return "0";
				case 2:
					return "8";
				default:
					return "";
			}
		}
        
		//--------------------------------------------------------------------------------
		// Pickup service flags
		//--------------------------------------------------------------------------------
		
		public static string GetAccessCode(int value)
		{
			// The flags are tested one at a time in the order 1, 2, 4, 16, and the first set bit
			// decides the result. A value of 6 (bits 2 and 4) therefore returns "7", and 0 returns
			// "".
			if ((value & 1) != 0)
			{
				return "6";
			}
			else if ((value & 2) != 0)
			{
				return "7";
			}
			else if ((value & 4) != 0)
			{
				return "8";
			}
			else if ((value & 16) != 0)
			{
				return "2";
			}
			else
			{
				return "";
			}
		}

		public static string GetExportReason(int value)
		{
			// Inputs 2, 3 and 6 have no case and return ""; for example 8 gives "INTERCOMPANYDATA"
			// and 7 gives "SAMPLE".
			switch (value)
			{
				case 0:
                    return "SALE";
				case 1:
                    return "GIFT";
				case 7:
                    return "SAMPLE";
				case 5:
                    return "RETURN ";
				case 4:
                    return "REPAIR";
				case 8:
                    return "INTERCOMPANYDATA";
				default:
					return "";
			}
		}
        
		//--------------------------------------------------------------------------------
		// Customs Information
		//--------------------------------------------------------------------------------
		
		public static string GetYesNoText(int value)
		{
			// Input 0 gives "Yes"; 1 to 3 give "No" followed by the input in brackets, so 2 gives
			// "No[2]".
			switch (value)
			{
				case 0:
					return "Yes";
				case 1:
					return "No[1]";
				case 2:
					return "No[2]";
				case 3:
					return "No[3]";
				default:
					return "";
			}
		}
        
		//--------------------------------------------------------------------------------
		// Freight Information - Incoterms
		//--------------------------------------------------------------------------------
		
		public static string GetIncotermCode(int value)
		{
			// Cases are listed out of numeric order. 0, 1 and 2 give FCA, FOB and FAS, and 3 to 12
			// run alphabetically from CFR, so 8 gives "DDP".
			switch (value)
			{
				case 3:
					return "CFR";
				case 4:
					return "CIF";
				case 5:
					return "CIP";
				case 6:
					return "CPT ";
				case 7:
					return "DAF";
				case 8:
					return "DDP";
				case 9:
					return "DDU";
				case 10:
					return "DEQ";
				case 11:
					return "DES";
				case 12:
					return "EXW ";
				case 2:
					return "FAS";
				case 0:
					return "FCA";
				case 1:
					return "FOB";
				default:
					return "";
			}
		}
		//--------------------------------------------------------------------------------
		//
		// The format to return the waybill in
		//
		//--------------------------------------------------------------------------------
		
		public static string GetTransportModeCode(int value)
		{
			
			// Single-letter results: 0 gives "D", 1 gives "F" and 2 gives "M".
			switch (value)
			{
				case 0:
					return "D";
				case 1:
                    return "F";
				case 2:
					return "M";
				default:
					return "";
			}
		}
        
		//--------------------------------------------------------------------------------
		// Image Type
		//--------------------------------------------------------------------------------
		
		public static string GetLabelFormatCode(int value)
		{
			// Five formats are numbered 0 to 4, with 0 giving "GIF"; anything else yields "".
			switch (value)
			{
				case 0:
					return "GIF";
				case 1:
					return "EPL";
				case 2:
					return "SPL";
				case 3:
					return "ZPL";
				case 4:
					return "STARPL";
				default:
					return "";
			}
		}
        
		//--------------------------------------------------------------------------------
		// Code list qualifier
		//--------------------------------------------------------------------------------
		
		public static string GetCustomsExemptionCode(int value)
		{
			// Numbering starts at 1, so 0 returns "" like any unknown value; 10 gives "GFT".
			switch (value)
			{
				case 1:
					return "NLR";
				case 2:
					return "AGR";
				case 3:
					return "APR";
				case 4:
					return "AVS";
				case 5:
					return "BAG";
				case 6:
					return "CIV";
				case 7:
					return "CTP";
				case 8:
					return "ENC";
				case 9:
					return "GBS";
				case 10:
					return "GFT";
				case 11:
					return "GOV";
				case 12:
					return "KMI";
				case 13:
					return "LVS";
				case 14:
					return "RPL";
				case 15:
					return "TMP";
				case 16:
					return "TSPA";
				case 17:
					return "TSR";
				case 18:
					return "TSU";
				default:
					return "";
			}
		}
        
		//--------------------------------------------------------------------------------
		// Dimension codes
		//--------------------------------------------------------------------------------
		
		public static string GetDocumentCode(int value)
		{
			// Seven codes cover inputs 0 to 6; for example 3 gives "62".
			switch (value)
			{
				case 0:
					return "70";
				case 1:
					return "36";
				case 2:
					return "37";
				case 3:
					return "62";
				case 4:
					return "63";
				case 5:
					return "67";
				case 6:
					return "68";
				default:
					return "";
			}
		}
        
		//--------------------------------------------------------------------------------
		// Unit of Measurement
		//--------------------------------------------------------------------------------
		
		public static string GetDeliveryTypeCode(int value)
		{
			// Input 2 returns "", the same as the default, while 3 maps to "03".
			switch (value)
			{
				case 0:
					return "01";
				case 1:
					return "02";
				case 2:
					return "";
				case 3:
					return "03";
				default:
					return "";
			}
		}
        
		//--------------------------------------------------------------------------------
		// Payment Options
		//--------------------------------------------------------------------------------
		
		public static string GetReturnTypeCode(int value)
		{
			// Each result is the input offset by one as two digits: 0 gives "01" and 2 gives "03".
			switch (value)
			{
				case 0:
					return "01";
				case 1:
					return "02";
				case 2:
					return "03";
				default:
					return "";
			}
		}
        
		//--------------------------------------------------------------------------------
		// Station type
		//--------------------------------------------------------------------------------
		
		public static string GetChargeTypeCode(int value)
		{
			// 0, 1 and 2 give "10", "30" and "40".
			switch (value)
			{
				case 0:
					return "10";
				case 1:
					return "30";
				case 2:
					return "40";
				default:
					return "";
			}
		}
		
		// freightship service
		public static string GetServiceCode(int value)
		{
			// FreightShipment passes its ServiceOption here when it writes the Service element.
			// Only 0 ("308") and 1 ("309") produce a code; any other setting yields "".
			switch (value)
			{
				case 0:
					return "308";
				case 1:
					return "309";
				default:
					return "";
			}
		}

        // helper functions
        public static int GetUnitCodeIndex(string value)
        {
            // A new CodeList is filled on every call, so nothing is cached between calls. The six
            // strings are passed to Lv in a fixed order, and the answer comes from Lb on the given
            // value.
            CodeList ans = new CodeList();
            ans.Lv("SKD");
            ans.Lv("CBY");
            ans.Lv("PLT");
            ans.Lv("TOT");
            ans.Lv("LOO");
            ans.Lv("OTH");
            return ans.Lb(value);
        }
        
		public static string GetPackageUnitCode(int value) //pallet type
		{
			// Codes 0 to 35 follow the alphabetical order of the three-letter results, for example
			// 21 gives "PAL" and 25 gives "PLT". Inserting a code in its alphabetical place would
			// renumber every code after it.
			switch (value)
			{
				case 0:
					return "BAG";
				case 1:
					return "BAL";
				case 2:
					return "BAR";
				case 3:
					return "BDL";
				case 4:
					return "BIN";
				case 5:
					return "BOX";
				case 6:
					return "BSK";
				case 7:
					return "BUN";
				case 8:
					return "CAB";
				case 9:
					return "CAN";
				case 10:
					return "CAR";
				case 11:
					return "CAS";
				case 12:
					return "CBY";
				case 13:
					return "CON";
				case 14:
					return "CRT";
				case 15:
					return "CSK";
				case 16:
					return "CTN";
				case 17:
					return "CYL";
				case 18:
					return "DRM";
				case 19:
					return "LOO";
				case 20:
					return "OTH";
				case 21:
					return "PAL";
				case 22:
					return "PCS";
				case 23:
					return "PKG";
				case 24:
					return "PLN";
				case 25:
					return "PLT";
				case 26:
					return "RCK";
				case 27:
					return "REL";
				case 28:
					return "ROL";
				case 29:
					return "SKD";
				case 30:
					return "SPL";
				case 31:
					return "TBE";
				case 32:
					return "TNK";
				case 33:
					return "UNT";
				case 34:
					return "VPK";
				case 35:
					return "WRP";
				default:
					return "";
			}
		}

		public static string GetUnitFlagCode(int value)
		{
			// Results are not in input order: 0 gives "R", 1 gives "C" and 2 gives "M".
			switch (value)
			{
				case 1:
					return "C";
				case 2:
					return "M";
				case 0:
					return "R";
				default:
					return "";
			}
		}
        public static string GetUnitFormatCode(int value)
		{
			// The mapping runs opposite to the input: 1 gives "01" and 0 gives "02".
			switch (value)
			{
				case 1:
					return "01";
				case 0:
					return "02";
				default:
					return "";
			}
		}
        
		//--------------------------------------------------------------------------------
		//
		// Looks for a string value -- If found returns the index of the enumeration
		// If not found, returns -1.
		//
		//--------------------------------------------------------------------------------

        public static int FindSurchargeIndex(string value)
        {
            // ParseResponse passes the result to GetSurchargeDescription as its case number, or
            // skips that call when it is -1. These 26 entries must therefore stay in the same
            // order as the 26 cases of that method; an entry added anywhere but the end shifts
            // every description after it.
            CodeList ans = new CodeList();
            ans.Lv("2");
            ans.Lv("ADV_NOTF");
            ans.Lv("AFTR_DSCNT");
            ans.Lv("CA_BORDER");
            ans.Lv("CA_CSTM_MNFST");
            ans.Lv("COD");
            ans.Lv("CON_ST_DEL");
            ans.Lv("DEFICITRATE");
            ans.Lv("");
            ans.Lv("DFCT_AMT");
            ans.Lv("DSCNT");
            ans.Lv("DSCNT_RATE");
            ans.Lv("HAZMAT");
            ans.Lv("HICST");
            ans.Lv("HOL_WE_PU_DEL");
            ans.Lv("INSD_PU_DEL");
            ans.Lv("L_UPGF_016");
            ans.Lv("LIFTGATE");
            ans.Lv("LND_GROSS");
            ans.Lv("MINCHARGE");
            ans.Lv("OFUELSURCHG");
            ans.Lv("RESI_PU_DEL");
            ans.Lv("RMTLOC");
            ans.Lv("SORTSEG");
            ans.Lv("TOTI");
            ans.Lv("TOTO");
            return ans.Lb(value);
        } 

		public static string GetSurchargeDescription(int value)
		{
			// Cases 0 to 25 line up with the entries in FindSurchargeIndex; for example LIFTGATE
			// is the eighteenth entry there and case 17 here is "Liftgate Fee". ParseResponse
			// stores the text returned here on each rate item.
			switch (value)
			{
				case 0:
					return "Fuel Surcharge";
				case 1:
					return "Arrival Notification";
				case 2:
					return "Amount after Discount";
				case 3:
					return "Border Processing Fee";
				case 4:
					return "Custom Manifest Fee";
				case 5:
					return "Collect on Delivery fee";
				case 6:
					return "Construction Site Delivery";
				case 7:
					return "Deficit Rate";
				case 8:
					return "Deficit Weight";
				case 9:
					return "Deficit Charge";
				case 10:
					return "Discounted Amount";
				case 11:
					return "Discount Rate (as a percentage)";
				case 12:
					return "Hazardous Materials Charge";
				case 13:
					return "High Cost Service Area Surcharge";
				case 14:
					return "Holiday/Weekend Pickup or Delivery";
				case 15:
					return "Inside Pickup/Delivery";
				case 16:
					return "Custom Charge";
				case 17:
					return "Liftgate Fee";
				case 18:
					return "Gross Charges";
				case 19:
					return "Minimum Charge Applies";
				case 20:
					return "Ocean Fuel Surcharge";
				case 21:
					return "Residential Pickup/Delivery";
				case 22:
					return "Remote Location Fee";
				case 23:
					return "Sorting and Segregation";
				case 24:
					return "Total Island Charges";
				case 25:
					return "Total Ocean Charges";
				default:
					return "";
			}
		}

		//--------------------------------------------------------------------------------
		//
		// The Reference type code.
		//
		//--------------------------------------------------------------------------------
		
		public static string GetReferenceTypeCode(int value)
		{
			// FreightShipment passes ReferenceCode.Length() here. 0 and 1 give the numeric codes
			// "57" and "28", and 2 to 8 give word codes, such as "QUOTE" for 5.
			switch (value)
			{
				case 0:
					return "57";
				case 1:
					return "28";
				case 2:
					return "OTHER";
				case 3:
					return "PM";
				case 4:
					return "PROJ";
				case 5:
					return "QUOTE";
				case 6:
					return "SID";
				case 7:
					return "TASK";
				case 8:
					return "VPRC";

				default:
					return "";
			}
		}
		
		public static string GetPrintModeCode(int value)
		{
			// FreightShipment passes a document's GetWidth() value here; 0 gives "01" and 1 gives
			// "02".
			switch (value)
			{
				case 0:
					return "01";
				case 1:
					return "02";
				default:
					return "";
			}
		}
        
		public static string GetImageTypeCode(int value)
		{
			// Same two-code pattern: 0 gives "01", 1 gives "02", and any other input gives "".
			switch (value)
			{
				case 0:
					return "01";
				case 1:
					return "02";
				default:
					return "";
			}
		}
        
		public static string GetDeliveryNoteText(int value)
		{
			// Returns fixed sentence text rather than a code, for inputs 0 and 1 only.
			switch (value)
			{
				case 0:
					return "Exchange like item only.";
				case 1:
					return "Driver instructions inside";
				default:
					return "";
			}
		}
        
		public static string GetCommodityTypeCode(int value)
		{
			switch (value)
			{
				case 0:
					return "01";
				case 1:
					return "02";
				default:
					return "";
			}
		}
        
		//--------------------------------------------------------------------------------
		//
		// Declared value type
		//
		//--------------------------------------------------------------------------------
		
		public static string GetDeclaredValueLabel(int value)
		{
			// Returns label text for 0 and 1 only; anything else gives "".
			switch (value)
			{
				case 0:
					return "Declared Value";
				case 1:
					return "Shipper Declared Value";
				default:
					return "";
			}
		}

		public static string GetPrintOrientationCode(int value, bool flag)
		{
			// Inputs 1 to 4 come back as the same digit. Input 0 depends on flag, giving "" when
			// flag is true and "5" when it is false, so flag only affects the 0 case.
			switch (value)
			{
				case 1:
					return "1";
				case 2:
					return "2";
				case 3:
					return "3";
				case 4:
					return "4";
				case 0:
					if (flag)
					{
						return "";
					}
					else
					{
						return "5";
					}
				default:
					return "";
			}
		}

		public static string GetPayerTypeCode(int value)
		{
			// Inputs 1 and 2 keep their digit, while 0 maps to "3".
			switch (value)
			{
				case 1:
					return "1";
				case 2:
					return "2";
				case 0:
					return "3";
				default:
					return "";
			}
		}

    }
}
