/*
 * Defines numeric ids for application menu entries and resource-name strings, together with static
 * helpers that decide whether a menu is shown and switch groups of menus on or off.
 * ToggleProductionMenu passes a fixed set of production-related ids to ToggleMenus. ToggleMenus
 * asks AppMenuService to change their state. Only when that call returns true does it drop the
 * session-held menu data and the UI menu cache, so the menus are built again from the new state.
 */
using FenneNix;
using FenneNix.Resources;
using System;
using System.Collections.Generic;
using System.Web;

namespace ELVODEX
{
	/// <summary>
	/// These ids are compared against Menu.Id and passed to AppMenuService. They are not sequential
	/// and do not follow the order in which they are declared.
	/// </summary>
	public class MenuConst 
	{
		
		public const int HOME = 1;
		public const int SALES = 3;
		public const int PURCHASING = 4;
		public const int PRODUCTION = 5;
		public const int WAREHOUSE = 6;
		public const int REPORTS = 7;
		public const int ADMIN = 9;
		public const int PROFILE = 10;
		public const int VENDOR_EDIT = 19;
		public const int VENDOR_DETAIL = 50;
		public const int PRODUCTION_CENTER = 41;
		public const int COMPANYINFO = 43;
		public const int PREF = 44;
		public const int CUSTFLDS = 45;

		public const int CUSTOMER = 51;
		public const int CUSTOMER_EDIT = 52;
		public const int CUSTOMER_DETAIL = 53;

		public const int LEAD = 54;
		public const int LEAD_EDIT = 55;
		public const int LEAD_DETAIL = 56;

		public const int ITEM = 57;
		public const int ITEM_EDIT = 58;
		public const int ITEM_DETAIL = 59;

		public const int LOCATION = 63;
		public const int LOCATION_EDIT = 64;
		public const int LOCATION_DETAIL = 65;

		public const int IMPORT = 66;

		public const int QUOTE = 67;
		public const int QUOTE_EDIT = 68;
		public const int QUOTE_DISPLAY = 69;

		public const int ROLE = 70;
		public const int ROLE_EDIT = 71;

		public const int SALESORDER = 72;
		public const int SALESORDER_EDIT = 73;
		public const int SALESORDER_DISPLAY = 74;

		public const int PURCHASEORDER = 75;
		public const int PURCHASEORDER_EDIT = 76;
		public const int PURCHASEORDER_DETAIL = 77;

		public const int CURRENCY = 80;

		public const int WORKORDER = 82;
		public const int WORKORDER_EDIT = 83;
		public const int WORKORDER_DETAIL = 84;

		public const int DISASSEMBLY = 85;
		public const int DISASSEMBLY_EDIT = 86;
		public const int DISASSEMBLY_DETAIL = 87;

		public const int USER = 88;
		public const int USER_EDIT = 89;

		public const int SHIPDOC = 90;
		public const int SHIPDOC_EDIT = 91;
		public const int SHIPDOC_DETAIL = 92;

		public const int CUSTOMERRETURN = 93;
		public const int CUSTOMER_RETURN_EDIT = 94;
		public const int CUSTOMER_RETURN_DETAIL = 95;

		public const int RECEIVER = 96;
		public const int RECEIVER_EDIT = 97;
		public const int RECEIVER_DETAIL = 98;

		public const int VENDORRETURN = 99;
		public const int VENDORRETURN_EDIT = 100;
		public const int VENDORRETURN_DETAIL = 101;

		public const int ADJUSTMENT = 102;
		public const int ADJUSTMENT_EDIT = 103;
		public const int ADJUSTMENT_DETAIL = 104;

		public const int COUNT = 105;
		public const int COUNT_EDIT = 106;
		public const int COUNT_DETAIL = 107;

		public const int ACTIVITY = 108;
		public const int CONTACT = 109;

		public const int CONTACT_EDIT = 123;
		public const int CONTACT_DETAILS = 124;

		public const int KIT_EDIT = 125;
		public const int BOM = 126;
		public const int BOM_EDIT = 127;
		public const int BOM_DETAIL = 140;
		public const int UOMSET = 142;
		public const int CREATE_IMPORT = 143;
		/// <summary>
		/// START_IMPORT has the same value as CREATE_IMPORT, so both names refer to one menu entry
		/// and cannot appear as separate case labels in one switch.
		/// </summary>
		public const int START_IMPORT = 143;

		public const int EMAILTEMPALTE = 150;
		public const int FROMTEMPLATE = 151;
		public const int EMAILTEMPALTE_EDIT = 152;
		public const int FROMTEMPLATE_EDIT = 153;

		public const int SALESORDERITEMLINE = 155;

		public const int SHIPDOCITEMLINE = 156;

		public const int SHIPPING_ESTIMATOR = 157;

		public const int PURCHASEORDERLINE = 158;

		public const int RECEIVERLINE = 159;

		public const int ADJUSTMENTITEMLINE = 160;

		public const int WORKORDERCOMPONENTLINE = 161;

		public const int DOCSTATUS = 163;

		public const int REPORT_VIEW = 165;

		public const int REPORT_CUSTOMIZE = 166;

		public const int REPORT_NEW = 167;

		public const int TRANSFER_EDIT = 171;
		public const int TRANSFER_DETAILS = 172;
		public const int TRANSFERITEMLINE = 173;

		public const int ECOMMERCEINTEGRATION = 175;
		public const int ECOMMERCEINTEGRATION_EDIT = 176;
		public const int ECOMMERCEINTEGRATION_CARTS = 177;

		public const int REPAIRORDER = 180;
		public const int REPAIRORDER_EDIT = 181;

		public const int REPAIRORDERCOMPONENTITEM = 183;

		public const int EMAILSETTINGS = 185;
		public const int PROFILE_ACTIVITYTYPE = 186;

		/// <summary>
		/// PROFILE_STEP is declared here but sits far below its neighbours in value; it is one of
		/// the ids switched by ToggleProductionMenu.
		/// </summary>
		public const int PROFILE_STEP = 17;

		public const int LAYOUTEDITOR = 187;
		public const int LAYOUTEDITOR_EDIT = 188;

		//LotSerial List
		public const int LOTSERIAL_LIST = 190;
		public const int LOTSERIAL_EDIT = 191;
		public const int LOTSERIAL_DETAILS = 192;

		//ValueAdjustment
		public const int VALUEADJUSTMENT_LIST = 197;
		public const int VALUEADJUSTMENT_EDIT = 198;
		public const int VALUEADJUSTMENT_DETAILS = 199;
		public const int VALUEADJUSTMENTITEMLINE = 200;

		public const int SHIPPINGINTEGRATION = 201;

		//Alerts
		public const int ALERT = 202;
		public const int ALERT_EDIT_ADD = 203;

		public const int ACCOUNTINGINTEGRATION = 206;

		public const int ENABLEOUTLOOK365 = 20000007;

		public const int SYNCJOB = 208;
		public const int SYNCQUEUE = 209;

		public const int ACCOUNTINGINTEGRATION_EDIT = 210;
		public const int ECOMMERCEINTEGRATION_JOBS = 212;

		public const int REORDERANALYSIS = 215;
		public const int REORDERANALYSIS_EDIT = 216;
		public const int REORDERANALYSIS_DETAILS = 219;

		public const int FULFILLMENTBATCH = 221;
		public const int FULFILLMENTBATCH_DETAILS = 222;
		public const int FULFILLMENTBATCH_EDIT = 223;

		public const int LABELTEMPLATE = 224;
		public const int LABELTEMPLATE_EDIT = 225;
		public const int PRINTNODEINTEGRATION = 228;

		public const int ENABLEGMAIL = 20000010;

		public const string EMAILINTGKEY = "021A77D5-4123-4937-BE1A-A6D8E880A1CF";

		/// <summary>
		/// The result is decided by checks in a set order: a debug run shows every entry, then
		/// PRODUCTION_CENTER is shown only outside SaaS, UOMSET is always hidden, and every other
		/// id is shown.
		/// </summary>
		public static Boolean ShowProfileListMenu(Menu m)
		{
			// This check comes first, so in debug runs the SaaS and UOMSET rules below never
			// apply.
			if (SystemVariables.IsDebug) return true;

			switch (m.Id)
			{
				case PRODUCTION_CENTER:
					return !SystemVariables.IsSaaS;
				case UOMSET:
					return false;
				default:
					return true;
			}
		}

		public static void ToggleProductionMenu(Boolean active, SessionInfo session)
		{
			// Turning production on or off affects the list, edit and detail entries of work
			// orders, disassemblies and BOMs, along with the production root and PROFILE_STEP.
			int[] MenuIds = { PRODUCTION, WORKORDER
				, WORKORDER_DETAIL, WORKORDER_EDIT
				, DISASSEMBLY, DISASSEMBLY_DETAIL, DISASSEMBLY_EDIT
				, BOM, BOM_DETAIL, BOM_EDIT
				, PROFILE_STEP
			};
			ToggleMenus(active, session, MenuIds);
		}

		/// <summary>
		/// Because the ids are passed as params, callers can list them one by one or pass an array,
		/// as ToggleProductionMenu does.
		/// </summary>
		public static void ToggleMenus(Boolean active, SessionInfo session, params int[] menuIds)
		{
			// When the service returns false, the session and cache entries are left untouched.
			if (new AppMenuService(session).ToggleMenu(menuIds, active))
			{
				String lang = ReflectionHelper.GetSupportedLanguage();
				// The side-menu cache key includes the language, so only the current language's
				// copy is removed; for a language value "en" the key is "OpenListSideMenu_en".
				String menuKey = String.Format("OpenListSideMenu_{0}", lang);
				// This uses HttpContext.Current, so it must run inside a web request that has
				// session state.
				HttpContext.Current.Session.Remove(menuKey);
				HttpContext.Current.Session.Remove("AppMenu");
				UIHelper.ClearMenuCache(null);
			}
		}
	}

	/// <summary>
	/// Names of resource sources. The two FenneNix entries use the .NET "type name, assembly name"
	/// form, while the first two are plain names with no assembly part.
	/// </summary>
	public class ResourcStringConst
	{
		public const string RESOURCES_MISCLABELS = "Resources.MiscLabels";
		public const string RESOURCES_APPMENULABELS = "Resources.AppMenuLabels";

		public const string FENNENIX_RESOURCES_ENUMNAMES = "FenneNix.Resources.EnumNames,FenneNix";
		public const string FENNENIX_RESOURCES_CLASSNAMES = "FenneNix.Resources.ClassNames,FenneNix";
	}
}
