/*
 * Loads the company-wide preference records from the session and saves the ones that belong to one
 * settings section, chosen by the section name given to the constructor. Each section name maps to
 * a fixed list of preference names. On save, each name in that list is read from the posted form,
 * compared with the value loaded from the session and written back through the preference service.
 * Some preferences have side effects when they change: turning foreign currency off, enabling UOM
 * sets, toggling menus, or combining a rounding amount with its sign. Menu changes are collected
 * during the loop and saved together at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using FenneNix;
using ELVODEX.Resources;

namespace ELVODEX
{
    /// <summary>
    /// The section name is the only state that decides which preference names a save touches; Prefs
    /// holds every company preference, not just that section's.
    /// </summary>
    public class CompanyPrefModel : AppPageModel
    {
        /// <summary>
        /// Preference names saved by the "general" section; this is the only public list.
        /// </summary>
        public static readonly List<string> General = new List<string>()
        {
            "QtyDecimal",
            "CostDecimal",
            "PriceDecimal",
            "EnableFX", 
            "StandardCostInHomeCurrency",
            "IncludeCurrentMonthIn12MonthTrailing",
            "ServerUtcOffset",
            "IgnoreSecurityEscapeString",
            "PrintSuiteOnSeperateLine"
        };

        /// <summary>
        /// Compared against Section.ToLower(), so it must stay lowercase.
        /// </summary>
        private const string GeneralKey = "general";
        private const string DisplayKey = "display";
        private const string WorkOrderKey = "workorder";
        private const string AdvancedKey = "advanced";
        private static readonly List<string> Inventory = new List<string>()
        {
           "AllowNegInv",
           "InTran_In_Avail",
           "RMA_In_Avail"
        };

        private static readonly List<string> Item = new List<string>()
        {
            "UpdateKitPrice",
            "AllowEditGroup",
            "CascadeAccounts",
            "EnableUOMSets",
            "NewItemsTrackLots",
            "AllowDuplicateUPCs" ,
            "GetNextItemOrderByTableID",
            "EnableKitRules",
            "AllowPercentageForBOMComponents",
            "ManageMultipleBarcodePerItemMeasureQty" 
        };

        private static readonly List<string> Purchasing = new List<string>()
        {
            "EnableMultiplePromiseDatesPO",
            "LimitItemsByVendor",
            "CreateShipDocForDropShipPO"
        };

        private static readonly List<string> Receiving = new List<string>()
        {
               "POAutoFillOnReceive",
               "DenyReceivingMoreThanOrdered",
               "UpdatePurchaseCost"
        };

        private static readonly List<string> Payment = new List<string>()
        {
            "WarnProcess", 
            "AVReq", 
            "CCXXXX",
            "Gateway_TestMode"
        };

        private static readonly List<string> AOM = new List<string>()
        {
            "AOM_ScanGS1",
            "AOM_RecognizeScan",
            "AOM_ShipOrder_AutoScan",
            "AOM_ShipOrder_AutoFill",
            "AOM_ShipOrder_AutoFillItem",
            "AOM_ShipOrder_HideAvailableButton",
            "AOM_ReceiveOrder_AutoScann",
            "AOM_ReceiveOrder_SeekItem",
            "AOM_ReceiveOrder_ScanBin",
            "AOM_Count_AutoScan",
            "AOM_Count_AutoCheck",
            "AOM_Count_HideCurrentQty",
            "AOM_WHS_AutoScan",
            "AOM_WHS_ClearCache",
            "AOM_WHS_StartScanWith",
            "AOM_WHS_FindGridSize",
            "AOM_WHS_PendingGridSize",
            "AOM_WebService"
        };

        private static readonly List<string> RepairOrders = new List<string>()
        {
            "RODefBin",
            "ROQBAssignInvNo",
            "ROOnlyShowSoldSerials"
        };

        private static readonly List<string> SoGeneral = new List<string>()
        {
            "UniqueCustPO",
            "WarnCreditLimit",
            "DoNotAllowBO",
            "SOEnableMultipleShipDates",
            "PreventDuplicateAccountNo"
            
        };

        /// <summary>
        /// Builds a new list on every read, so callers never change the static lists through it.
        /// Every sales order section name maps here, so saving any of them writes all three groups
        /// of names.
        /// </summary>
        private static List<string> SalesOrder
        {
            get
            {
                var list = new List<string>();
                list.AddRange(SoGeneral);
                list.AddRange(SoRounding);
                list.AddRange(SoAdvanced);
                return list;
            }
        }

        private static readonly List<string> SoAdvanced = new List<string>()
        {
            "SORFQEnabled",
            "LimitItemsByCustomerNo", 
            "UseLastCustomerPrice",
            "UseMarkupAsStandard",
            "KitPricing",
            "MoveAttFromQOtoSO",
            "DefaultShipFrom",
            "EnforceShipMethod"
        };

        private static readonly List<string> SoRounding = new List<string>()
        {
            "RoundingOption",
            "RoundUpTo",
            "RoundingAddDeduct",
            "RoundingAddDeductDir"
        };

        private static readonly List<string> WoGeneral = new List<string>()
        {
            "AutoAllocateWOOnCreate",
            "WarnFinishIfUnallocated",
            "ChangeWOStatusToReadyWhenAllocated",
            "AutoFillBOMInst",
            "CheckAvailableOnWOPick",
            "DisableProductionMenu"
        };

        private static readonly List<string> WoRouting = new List<string>()
        {
            "WORoutingAllowAddStep",
            "WORoutingAllowAddComponent",
            "WORoutingAutoPickComponents",
            "WORoutingScanBins"
        };

        private static readonly List<string> WoAdvanced = new List<string>()
        {
            "CopyWOCustomFields",
            "ApplyMakeTimeOnDrillDown",
            "CascadeWODueDateChanges"
        };

        /// <summary>
        /// Holds only WoGeneral; routing and advanced names are saved only by their own "worouting"
        /// and "woadvanced" sections.
        /// </summary>
        private static List<string> WorkOrder
        {
            get
            {
                var list = new List<string>();
                list.AddRange(WoGeneral);
                return list;
            }
        }

        private static List<string> ShippingGeneral = new List<string>()
        {
            "DenyMoreThanOrdered",
            "DenyMoreThanOrderedAllowNewLines",
            "ShipDocKitsDenyPartial",
            "AutoFillBOShip",
            "DontAddToExistingShipDocs"
        };

        private static List<string> ShippingFilling = new List<string>()
        {
            "AutoSortBinsOnFill",
            "AutoFillOnReturning",
            "IgnoreNegInvDuringAutoFill",
            "AutoFillSkipLotSer",
            "DontAddToExistingShipDocsBatch"
        };

        private static List<string> ShippingPackages = new List<string>()
        {
            "Extension_Digit",
            "UCC_Company_Prefix"
        };

        private static List<string> ShippingKits = new List<string>()
        {
            "ShipDocKitsGroup"
        };

        /// <summary>
        /// Combines the general and package names; filling and kit names are returned only by their
        /// own sections.
        /// </summary>
        private static List<string> Shipping
        {
            get
            {
                var list = new List<string>();
                list.AddRange(ShippingGeneral);
                list.AddRange(ShippingPackages);
                return list;
            }
        }
         
        private static List<string> LotGeneral = new List<string>()
        {
            "ShowLotSerExpiry",
            "ShowLotSerPartOf",
            "IncrementDupLotSer",
            "UpdatePaymentDateOnCapture",
            "LotSerialPrefixes",
            "DefaultExpiryDays",
            "GetNextLotOrderByTableID",
            "GetNextLotOrderByItem"
        };

        private static List<string> LotDuplicates = new List<string>()
        {
            "AllowDupLots",
            "WarnLotSerDuplicated",
            "BlockAdjLotDups",
            "AllowIntraItemDupSer"
        };

        private static List<string> LogGettingAvailable = new List<string>()
        {
            "IncrementByOne"
        };

        private static List<string> LotGS1 = new List<string>()
        {
            "ScanGS1Barcodes",
            "ScanGS1BarcodesDateFormat"
        };

        /// <summary>
        /// Combines all four lot/serial groups, so the "lotser" section saves every one of them in
        /// a single pass.
        /// </summary>
        private static List<string> LotSerialNumbers
        {
            get
            {
                var list = new List<string>();
                list.AddRange(LotGeneral);
                list.AddRange(LotDuplicates);
                list.AddRange(LogGettingAvailable);
                list.AddRange(LotGS1);
                return list;
            }
        }
        
        /// <summary>
        /// Next-number preferences for each document type, all saved by the "docno" section.
        /// </summary>
        private static List<string> DocumentNumbers = new List<string>()
        {
            "NextWO",
            "NextPO",
            "NextBill",
            "NextAdj",
            "NextDis",
            "NextCM",
            "NextTxf",
            "NextSO",
            "NextSD",
            "NextCR",
            "NextQuote"
        };

        private static readonly List<string> Activity = new List<string>()
        {
            "ActivityDueDateDaysToAdd",
            "ActivitySendEmailOnCreate",
            "ActivitySetAlarmOnCreate",
            "ActivityReminderMinsToAdd",
            "EnableCalendarEvents"
        };

        // the company-wide preferences the program reads that no other section shows (ItemStats, User)
        private static readonly List<string> Company = new List<string>()
        {
            "MonthEndYear",
            "UseEncryptedPasswords"
        };

        // the accounting application's preferences (SalesDoc, CartService, PaymentBaseService, SyncQueueService, AccountingIntegrationContainer)
        private static readonly List<string> Accounting = new List<string>()
        {
            "QBVer",
            "UseCustTaxCodes",
            "BlockPaymentsFromQB",
            "SaveRecAsReceipt",
            "InvoiceSendMethod"
        };

        /// <summary>
        /// Does the saving and the currency and approval turn-off work; its excluded-column list is
        /// set once, in the constructor.
        /// </summary>
        private CompanyPrefService Service { get; set; }

        public string Section { get; set; }

        public List<CompanyPref> Prefs { get; set; }

        /// <summary>
        /// The section name must not be null, because ToLower is called on it here and again in
        /// every later lookup.
        /// </summary>
        public CompanyPrefModel(string section)
        {
            MenuId = MenuConst.PREF;
            Service = new CompanyPrefService(AppSession);
            Service.ExcludeColumns = new[] { "PreferenceTextValue" };
            // The currency notice is added for every section; the UOM notice only for the item
            // section.
            Messages.Add(new Notification() { Title = "TurningOffCurrencies", Message = CompanyPrefs.TurningOffCurrencies });
            if (section.ToLower() == "item")
            {
                Messages.Add(new Notification() { Title = "EnableUOMSets", Message = UIMsgs.EnableUOMSets });
            }
            Section = section;
            // Runs last, so Prefs is filled as soon as the model is built and GetPref can be
            // called right away.
            LoadPrefs();
        }

        /// <summary>
        /// Returns an empty CompanyPref when nothing is loaded. When no name matches, it returns a
        /// new record holding defaultValue; the default is never saved. Otherwise it returns the
        /// first match.
        /// </summary>
        public CompanyPref GetPref(string prefName, string defaultValue)
        {
            if (Prefs == null || !Prefs.Any())
            {
                return new CompanyPref();
            }
            // The match ignores case: asking for "enablefx" finds a record stored as "EnableFX".
            var results = Prefs.Where(p => p.PreferenceName.ToLower() == prefName.ToLower());
            IList<CompanyPref> list = results as IList<CompanyPref> ?? results.ToList();
            if (!list.Any())
            {
                return new CompanyPref() { PreferenceName = prefName, PreferenceValue = defaultValue };
            }
            return list.First();
        }

        public void LoadPrefs()
        {
            // Replaces Prefs with the session's preference list; SavePrefs calls this first so its
            // comparisons use the current values.
            Prefs = SessionHelper.GetPreferences(AppSession);
        }

        /// <summary>
        /// Matches the section name after lowercasing it.
        /// </summary>
        private List<string> GetSectionKeys()
        {
            switch (Section.ToLower())
            {
                case GeneralKey:
                    return General;
                case "wo":
                    return WorkOrder;
                case "worouting":
                    return WoRouting;
                case "woadvanced":
                    return WoAdvanced;
                case "inventory":
                    return Inventory;
                case "porec":
                    return CompanyPrefModel.Receiving;
                case "po":
                    return CompanyPrefModel.Purchasing;
                case "sogeneral":
                    return CompanyPrefModel.SalesOrder;
                case "sorounding":
                    return CompanyPrefModel.SalesOrder;
                case "sodisplay":
                    return CompanyPrefModel.SalesOrder;
                case "soadvanced":
                    return CompanyPrefModel.SalesOrder;
                case "sowo":
                    return CompanyPrefModel.SalesOrder;
                case "so":
                    return SalesOrder;
                case "shipping":
                    return Shipping;
                case "shippinggeneral":
                    return Shipping;
                case "shippingfilling":
                    return ShippingFilling;
                case "shippingpackages":
                    return Shipping;
                case "shippingkits":
                    return ShippingKits;
                case "docno":
                    return DocumentNumbers;
                case "lotser":
                    return LotSerialNumbers;
                case "payment":
                    return Payment;
                case "ro":
                    return RepairOrders;
                case "item":
                    return Item;
                case "activity":
                    return Activity;
                case "aom":
                    return AOM;
                case "company":
                    return Company;
                case "accounting":
                    return Accounting;
            }
            // An unknown section adds a notification and returns an empty list, so SavePrefs saves
            // nothing for it.
            Messages.Add(new Notification() { Message = String.Format("Please implement '{0}' component in CompanyPrefModel -> GetSectionKeys()", Section) });
            return new List<string>();
        }

        /// <summary>
        /// For each name in the section, this works out the new value, runs any side effect for
        /// that name, then saves the record. Menu changes are saved after the loop.
        /// </summary>
        public void SavePrefs(FormCollection form)
        {
            // Reloads so that each "old value" comparison below uses the stored state, not values
            // left over from construction.
            LoadPrefs();
            var menu = new List<Menu>();
            foreach (var prefName in GetSectionKeys())
            {
                // An unchecked checkbox is not posted, so a missing key becomes "0". Example: a
                // missing "AllowNegInv" saves "0".
                var formValue = "0";
                if (form.AllKeys.Contains(prefName))
                {
                    formValue = form[prefName];
                    // Remove checkbox "on" (not on = 0, selected = 1)
                    if (formValue == "on")
                    {
                        formValue = "1";
                    }
                }

                // A name with no stored record gets a new CompanyPref with only its name set, so
                // its old value counts as null below.
                var pref = Prefs.FirstOrDefault(record => record.PreferenceName.ToLower() == prefName.ToLower());
                if (pref == null)
                {
                    pref = new CompanyPref()
                    {
                        PreferenceName = prefName                        
                    };
                }
                #region Check for offs
                // changed stays -1 when nothing changes, becomes 0 when FX goes from "1" to "0",
                // and becomes 1 when it goes from null or "0" to "1".
                if (Section.ToLower() == GeneralKey && prefName.ToLower() == "enablefx")
                {
                    int changed = -1;
                    if (formValue == "0" && pref.PreferenceValue != null && pref.PreferenceValue == "1")
                    {
                        // Turn off FX
                        Service.TurnOffForeignCurrencies();
                        changed = 0;
                    }
                    else if (formValue == "1")
                    {
                        if (pref.PreferenceValue == null || pref.PreferenceValue == "0")
                        {
                            changed = 1;
                        }
                    }
                    if (changed != -1)
                    {
                        // The menu entry with Id 80 is marked inactive when FX is turned off and
                        // active when it is turned on. It is queued, not saved here.
                        var exchangeRates = UIHelper.GetMenu(AppSession).Where(m => m.Id == 80).FirstOrDefault();
                        exchangeRates.InActive = changed == 0;
                        menu.Add(exchangeRates);
                    }
                }
                // This first EnableUOMSets block only queues the menu entry with Id 142; the
                // second block below runs the enabling and menu toggling.
                if (Section.ToLower() == "item" && prefName == "EnableUOMSets")
                {
                    int changed = -1;
                    if (formValue == "0" && pref.PreferenceValue != null && pref.PreferenceValue == "1")
                    {
                        // Turn off UOM Sets
                        changed = 0;
                    }
                    else if (formValue == "1")
                    {
                        if (pref.PreferenceValue == null || pref.PreferenceValue == "0")
                        {
                            changed = 1;
                        }
                    }
                    if (changed != -1)
                    {
                        var forMenu = UIHelper.GetMenu(AppSession).Where(m => m.Id == 142).FirstOrDefault();
                        forMenu.InActive = changed == 0;
                        menu.Add(forMenu);                        
                    }
                    
                }
                if (Section.ToLower() == "po" && prefName == "PORequireApproval" && formValue == "0"
                    && pref.PreferenceValue != null && pref.PreferenceValue == "1")
                {
                    Service.TurnOffPurchaseOrderApproval();
                }
                // The production menu is toggled only when the posted value differs from the
                // stored one; a missing stored value counts as "0".
                if (Section.ToLower() == "wo" && prefName == "DisableProductionMenu")
                {
                    var value = pref.PreferenceValue != null ? pref.PreferenceValue : "0";
                    if (formValue != value)
                    {
                        // Value changed
                        MenuConst.ToggleProductionMenu(formValue == "1" ? false : true, AppSession);
                    }
                }
                if (Section.ToLower() == "so" && prefName == "PORequireApproval" && formValue == "0"
                    && pref.PreferenceValue != null && pref.PreferenceValue == "1")
                {
                    Service.TurnOffPurchaseOrderApproval();
                }
                // The amount is stored with its direction applied: an amount of "5" with
                // RoundingAddDeductDir "-1" saves "-5". An amount that is not a number saves "0".
                if (Section.ToLower() == "so" && prefName == "RoundingAddDeduct")
                {
                    if (!ReflectionHelper.IsNumber(formValue))
                    {
                        formValue = "0";
                    }
                    else
                    {
                        var value = Convert.ToDecimal(formValue);
                        var sign = form["RoundingAddDeductDir"];
                        formValue = Convert.ToString(value * Convert.ToDecimal(sign));
                    }
                }
                // A stored value that is null or empty is first set to "0". So going from nothing
                // to "1" runs UomSetService.Enable once and also flips the menu with Id 142.
                if (Section.ToLower() == "item" && prefName == "EnableUOMSets")
                {
                    if (string.IsNullOrEmpty(pref.PreferenceValue))
                    {
                        pref.PreferenceValue = "0";
                    }
                    bool changed = formValue != pref.PreferenceValue;
                    if (formValue == "1" && (pref.PreferenceValue != null && pref.PreferenceValue == "0"))
                    {
                        var uomSetService = new UomSetService(AppSession);
                        uomSetService.Enable();
                    }
                    
                    if (changed)
                    {
                        MenuConst.ToggleMenus(formValue == "1" ? false : true, AppSession, 142);
                    }
                    
                }
                #endregion
                // Sets PreferenceValue through the reflection helper. A value of "true" in any
                // case is then stored as "1", matching the checkbox convention.
                ReflectionHelper.PopluateObjectValue(pref, "PreferenceValue", formValue);
                if (pref.PreferenceValue?.ToLower() == "true")
                {
                    pref.PreferenceValue = "1";
                }
                if (pref.PreferenceValue != "RoundingAddDeductDir")
                {
                    Service.Save(pref);    
                }
                
            }
            // All queued menu entries are saved together, and then the menu cache is cleared.
            if (menu.Count > 0)
            {
                var service = new AppMenuService(AppSession);
                foreach (var mi in menu)
                {
                    service.Save(mi);
                }
                UIHelper.ClearMenuCache(AppSession);
            }

            // A general save can change ServerUtcOffset, so the session reloads it.
            if (Section.ToLower() == GeneralKey)
            {
                AppSession.ReloadServerUtcOffset();
            }
        }
    }
}
