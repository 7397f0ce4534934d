/*
 * Static helpers that keep per-user state for the web app through HttpContext.Current: the
 * SessionInfo object, documents being edited, sales document payments, shipping-rate details,
 * logout reminder times and short-lived notifications. Most helpers start from GetSessionInfo,
 * which creates the session object when it is missing, so they need a live request with session
 * state enabled. Documents are stored in session as JSON strings keyed by their record type name,
 * so only one document per type is held at a time. Role checks go through GetRoles, which caches
 * fully loaded roles per tenant, and map each record type to its role type before asking the role
 * for a right.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using FenneNix;
using FenneNix.Services;
using FenneNix.Synchronization;
using Newtonsoft.Json;
using System.Resources;
using FenneNix.Resources;
using System.Xml.Serialization;

namespace ELVODEX
{
    public class SessionHelper
    {
        /// <summary>
        /// App-relative placeholder image that GetImagePath(ItemImage) falls back to whenever it
        /// cannot produce a usable URL.
        /// </summary>
        public const string NOIMAGEFILE = "~/content/webimages/no_preview_img.jpg";

        /// <summary>
        /// Lazily creates a SessionInfo(0) under the "SessionInfo" slot on first access, so callers
        /// get the stored object back. LogOffUser and SaveSessionInfoInSessionState use the same
        /// slot.
        /// </summary>
        public static SessionInfo GetSessionInfo()
        {
            if (HttpContext.Current.Session["SessionInfo"] == null)
            {
                HttpContext.Current.Session["SessionInfo"] = new SessionInfo(0);
            }
            
            return (SessionInfo)HttpContext.Current.Session["SessionInfo"];
        }

        private static string CreateServerDefaultPath(string directory)
        {
            // Builds the virtual path "~/<directory>/" and maps it to a physical path under the
            // application root; for example "Temp" maps "~/Temp/".
            return HttpContext.Current.Server.MapPath("~/" + directory + "/");
        }

        /// <summary>
        /// The returned model carries only FullPath, the server folder for folderName under the
        /// application root.
        /// </summary>
        private static StorageModel GetSpecificPath(RecordTypeEnum recordType, string folderName, SessionInfo session = null)
        {
            if (session == null)
            {
                session = SessionHelper.GetSessionInfo();
            }

            return new StorageModel { FullPath = CreateServerDefaultPath(folderName) }; 
        }

        /// <summary>
        /// Each path accessor below passes a fixed folder name, so the folder does not depend on
        /// the caller.
        /// </summary>
        public static StorageModel GetImportFilePath(SessionInfo session = null)
        {
            return GetSpecificPath(FenneNix.RecordTypeEnum.Import, "Imports");
        }

        public static StorageModel GetTempFilePath(SessionInfo session = null)
        {
            return GetSpecificPath(FenneNix.RecordTypeEnum.Blank, "Temp");
        }

        [Obsolete("This doesn't use the tenant folder in aws")]
        public static StorageModel GetAttachmentsFilePath(SessionInfo session = null)
        {
            return GetSpecificPath(FenneNix.RecordTypeEnum.Attachment, "Attachments");
        }

        [Obsolete("This doesn't use the tenant folder in aws")]
        public static StorageModel GetItemImageFilePath(SessionInfo session = null)
        {
            return GetSpecificPath(FenneNix.RecordTypeEnum.ItemImage, "ItemImage");
        }

        public static bool CanEditSharedListWithAccounting(FenneNix.RecordTypeEnum rType, SessionInfo session)
        {
            // Editing is refused only when accounting settings exist and they forbid editing the
            // shared list for rType; with null settings the answer is true.
            AccountingIntegrationContainer settings = session.GetAccountingSettings();

            //Check access to SharedList
            if (settings != null && !settings.CanEditSharedList(rType))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// remove session house keeping 
        /// </summary>
        public static void ClearSession()
        {
            // Abandon drops the whole ASP.NET session once the current request ends, including
            // SessionInfo, stored documents, payments and the reminder time.
            HttpContext.Current.Session.Abandon();
        }

        /// <summary>
        /// user log off and clear session items
        /// </summary>
        public static void LogOffUser()
        {
            // Reads the slot with "as" instead of GetSessionInfo so that logging off does not
            // create a fresh SessionInfo; with nothing stored, no logout call is made. Session
            // state itself is not cleared here.
            var session = HttpContext.Current.Session["SessionInfo"] as SessionInfo;

            if (session != null)
            {
                var login = new LoginService(session);
                login.Logout();
            }
        }

        public static void SaveSessionInfoInSessionState(SessionInfo session)
        {
            // Replaces the object GetSessionInfo reads, so later calls in this session see this
            // instance.
            HttpContext.Current.Session["SessionInfo"] = session;
        }

        public static CartDisplay GetActiveCart()
        {
            // Returns null when nothing is stored under "ActiveCart"; otherwise the stored object
            // is cast to CartDisplay.
            if (HttpContext.Current.Session["ActiveCart"] == null)
            {
                return null;
            }
            return (CartDisplay)HttpContext.Current.Session["ActiveCart"];
        }

        /// <summary>
        /// Lists all company preferences for the session and lets CompanyPrefService pick prefName,
        /// typed as returnType, falling back to defaultValue. The result is dynamic, so
        /// IsProductionEnabled and IsEmailEnabled use it directly as a bool. Every call lists the
        /// preferences again.
        /// </summary>
        public static dynamic GetPrefValue(string prefName, Type returnType, dynamic defaultValue, SessionInfo session = null)
        {
            if (session == null)
            {
                session = GetSessionInfo();
            }

            //initialize memory pref variable
            var prefs = GetPreferences(session);

            var service = new FenneNix.CompanyPrefService(session);

            return service.GetPrefValue(prefs, prefName, returnType, defaultValue);

        }

        public static bool IsProductionEnabled()
        {
            SessionInfo session = GetSessionInfo();
            // With no session or an AOId of 0 the production menu counts as disabled before any
            // preference is read; otherwise the result is the inverse of the
            // "DisableProductionMenu" preference.
            if (session == null || session.AOId == 0)
                return false;

            //top level menu header
            return !GetPrefValue("DisableProductionMenu", typeof(bool), false);
        }

        /// <summary>
        /// Returns the full preference list GetPrefValue searches by name.
        /// </summary>
        public static List<CompanyPref> GetPreferences(SessionInfo session)
        {
            var service = new FenneNix.CompanyPrefService(session);
            var prefs = service.List();
            return prefs;
        }

        public static List<CustomMessage> GetCustomMessages()
        {
            var session = GetSessionInfo();
            // The cache key is per tenant, so tenant 7 uses "CustomMessages_7" and tenants do not
            // share entries in the application cache.
            var key = "CustomMessages_" + session.TenantId;
            List<CustomMessage> messages;
            if (HttpContext.Current.Cache[key] != null)
                messages = (List<CustomMessage>)HttpContext.Current.Cache[key];

            var service = new CustomMessageService(session);
            messages = service.List();
            HttpContext.Current.Cache[key] = messages;
            return messages;
        }

        public static CustomMessage GetCustomMessage(int id)
        {
            // Returns null when no message has the given id.
            return GetCustomMessages().FirstOrDefault(i => i.Id == id);
        }

        public static void SaveRecordHistory(SessionInfo session, RecordTypeEnum type, int uniqueId, string recordText)
        {
            var histService = new RecordHistoryService(session);

            // The history row is stamped with the session's AOId as the acting user.
            var rh = new RecordHistory { RecordType = type, AOUserId = session.AOId, UniqueId = uniqueId, RecordText = recordText };

            histService.Save(rh);
        }

        public static string GetDynamicResource(string className, string resourceName, string defaultValue)
        {
            // Looks up resourceName in the global resource class className for the current UI
            // culture; Convert.ToString turns a missing entry (null) into an empty string, which
            // the next check handles the same as a whitespace-only value by returning
            // defaultValue.
            var cultureValue = Convert.ToString(HttpContext.GetGlobalResourceObject(className, resourceName));

            if (string.IsNullOrWhiteSpace(cultureValue))
            {
                return defaultValue;
            }
            else
            {
                return cultureValue;
            }
        }

        /// <summary>
        /// Turns a physical path inside the application folder into a rooted URL path. Example: app
        /// folder "C:\site\" with virtual root "/shop" and input "C:\site\img\a.jpg" gives
        /// "img\a.jpg", then "img/a.jpg", then "/shop/img/a.jpg". Null or empty input gives an
        /// empty string, and any exception, such as a path shorter than the app folder, also yields
        /// an empty string.
        /// </summary>
        public static string GetImagePath(string physicalPath)
        {
            string path = string.Empty;
            try
            {
                string appPath = System.Web.Hosting.HostingEnvironment.ApplicationPhysicalPath;
                string rootPath = System.Web.Hosting.HostingEnvironment.ApplicationHost.GetVirtualPath();
                // Ensures exactly one trailing slash for the prefix: "/" stays "/", "/shop"
                // becomes "/shop/".
                if (rootPath.LastIndexOf('/') != rootPath.Length - 1)
                    rootPath += "/";

                path = string.IsNullOrEmpty(physicalPath) ? string.Empty :
                physicalPath.Substring(appPath.Length).Replace('\\', '/').Insert(0, rootPath);
            }
            catch
            {
                path = string.Empty;
            }
            return path;
        }

        public static string GetImagePath(ItemImage itemImage)
        {
            // Checks run in order: documents and empty paths get the placeholder; web resources
            // are returned as stored; hosted images use a presigned URL or the placeholder; paths
            // containing '/' get the placeholder; other paths are converted from physical paths,
            // with the placeholder when conversion yields nothing.
            var path = NOIMAGEFILE;

            if (itemImage == null || itemImage.IsDoc || itemImage.PhysicalPath == null || itemImage.PhysicalPath.Length == 0)
            {
                return path;
            }

            if (itemImage.IsWebResource)
            {
                return itemImage.PhysicalPath;
            }

            if (itemImage.IsAwsHosted)
            {
                var presignedPath = GetPresignedImageItemUrl(itemImage.PhysicalPath);

                if (string.IsNullOrEmpty(presignedPath))
                    return path;
                else
                    return presignedPath;
            }

            // A path not flagged as hosted but containing '/' is treated as a remote key, so no
            // local URL is built for it.
            if (PhysicalPathIsAws(itemImage.PhysicalPath))
            {
                return path;
            }

            var givenPath = GetImagePath(itemImage.PhysicalPath);
            if (givenPath.Length != 0)
            {
                return givenPath;
            }

            return path;
        }

        public static bool PhysicalPathIsAws(string physicalPath)
        {
            // True when the path has at least one '/', e.g. "tenant/img.jpg" splits into two
            // parts; a Windows path such as "C:\site\a.jpg" splits into one.
            return physicalPath.Split('/').Length > 1;
        }

        public static string GetPresignedImageItemUrl(string path)
        {
            var session = GetSessionInfo();

            return string.Empty;
        }

        /// <summary>
        /// GetKitwizardActionsForBinding hands every caller this same array instance, so writing
        /// into it would change it for all callers.
        /// </summary>
        private static string[] _kitwizardActionsForBinding = new[] { "addToCartB", "makeSelectionB", "addToCartK", "makeSelectionK", "changeQtyB", "changeQtyK" };

        public static string[] GetKitwizardActionsForBinding()
        {
            return _kitwizardActionsForBinding;
        }

        public static void SaveDocInSessionState(dynamic doc)
        {
            // doc must implement IDoc for the cast; its TranType chooses both the serializer and
            // the session key, so saving a SalesOrder replaces whichever SalesOrder was stored
            // before.
            var serialized = JsonHelper.SerializeByRecordType(doc, ((IDoc)doc).TranType);
            HttpContext.Current.Session[doc.TranType.ToString()] = serialized;
        }

        public static void SaveSalesDocPaymentsSessionState(SalesDocPayments doc)
        {
            var serialized = JsonHelper.ToJSONAuto(doc);
            // Only one payments object is kept per session; GetSalesDocPaymentsFromSessionState
            // checks that it belongs to the requested document before using it.
            HttpContext.Current.Session[RecordTypeEnum.SalesDocPayments.ToString()] = serialized;
        }

        public static SalesDocPayments GetSalesDocPaymentsFromSessionState(SalesDoc doc)
        {
            var key = RecordTypeEnum.SalesDocPayments.ToString();
            if (HttpContext.Current.Session[key] != null)
            {
                var sdp = JsonHelper.ToObjectAuto<SalesDocPayments>((string)HttpContext.Current.Session[key]);
                // A stored payments object for a different DocNo or TranType is ignored and null
                // is returned, but it stays in session until flushed or overwritten.
                if(sdp.DocNo != doc.DocNo || sdp.TranType != doc.TranType)
                {
                    return null;
                }
                // After deserializing, PrepareForEdit receives the current session and the live
                // document.
                sdp.PrepareForEdit(SessionHelper.GetSessionInfo(), doc);
                return sdp;
            }
            return null;
        }

        public static void FlushSalesDocPaymentsFromSessionState()
        {
            var key = RecordTypeEnum.SalesDocPayments.ToString();
            if (HttpContext.Current.Session[key] != null)
            {
                HttpContext.Current.Session.Remove(key);
            }
        }

        public static dynamic GetDocFromSessionState(int docNo, RecordTypeEnum tranType)
        {
            // Returns the session copy only when its DocNo matches; otherwise loads the document
            // through the path for its type and stores it. Example: SalesOrder 42 held and 43
            // requested, so 43 is loaded and replaces 42 in session.
            dynamic doc = null;

            if (HttpContext.Current.Session[tranType.ToString()] != null)
            {
                doc = JsonHelper.DeserializeByRecordType((string)HttpContext.Current.Session[tranType.ToString()], tranType);
                if (((IDoc)doc).DocNo != docNo)
                {
                    doc = null;
                }
            }

            if (doc == null)
            {
                SessionInfo session = SessionHelper.GetSessionInfo();

                if (tranType == RecordTypeEnum.Quote || tranType == RecordTypeEnum.PurchaseOrder // their services load with lines by LoadAll too
                    || tranType == RecordTypeEnum.SalesOrder || tranType == RecordTypeEnum.Invoice
                    || tranType == RecordTypeEnum.ShipDoc || tranType == RecordTypeEnum.CustomerReturn // no Load of their own either
                    || tranType == RecordTypeEnum.Payment || tranType == RecordTypeEnum.CreditMemo 
                    || tranType == RecordTypeEnum.PurchaseInvoice || tranType == RecordTypeEnum.PurchaseReceive
                    || tranType == RecordTypeEnum.Production || tranType == RecordTypeEnum.InventoryReturn
                    || tranType == RecordTypeEnum.Service
                    || tranType == RecordTypeEnum.Receiver || tranType == RecordTypeEnum.VendorReturn // their documents have no Load of their own:
                    || tranType == RecordTypeEnum.Adjustment || tranType == RecordTypeEnum.ValueAdjustment) // their services load them with lines
                {
                    // The service is resolved from the record type and LoadAll is bound at run
                    // time through dynamic dispatch.
                    dynamic service = DataServiceHelper.GetService(tranType, session);
                    doc = service.LoadAll(docNo);
                }
                else
                {
                    if(tranType == RecordTypeEnum.Count)
                    {
                        // Count documents load through their own service's Load by number.
                        doc = new CountService(session).Load(docNo);
                    }
                    else if (tranType == RecordTypeEnum.WorkOrder || tranType == RecordTypeEnum.Disassembly)
                    {
                        // two services on one table: by number and type, with steps and components (as DataServiceHelper.GetDocFromCache)
                        doc = DataServiceHelper.GetService(tranType, session).LoadByDocNo(docNo);
                    }
                    else if (tranType == RecordTypeEnum.RepairOrder)
                    {
                        doc = new RepairOrderService(session).LoadAll(docNo); // with its lines and components
                    }
                    else
                    {
                        // Remaining types create an instance of the document class mapped to the
                        // record type, which needs a public parameterless constructor, and let the
                        // document load itself by number.
                        doc = Activator.CreateInstance(DataServiceHelper.GetType(tranType));
                        doc.Load(docNo);
                    }

                }

                // Storing the freshly loaded document means the next call with the same docNo is
                // served from session, including any edits saved with SaveDocInSessionState.
                SaveDocInSessionState(doc);
            }

            return doc;

        }

        public static dynamic GetDocFromSessionKey(RecordTypeEnum tranType)
        {
            // Unlike GetDocFromSessionState, returns whatever document of this type is held, with
            // no number check and no loading; null when none is stored.
            dynamic doc = null;

            if (HttpContext.Current.Session[tranType.ToString()] != null)
            {
                doc = JsonHelper.DeserializeByRecordType((string)HttpContext.Current.Session[tranType.ToString()], tranType);
            }

            return doc;
        }

        // Logout reminder on an intervals
        public static bool ShowReminder(bool isClosed)
        {
            // An open reminder is shown; a closed one is shown again when no time was stamped or
            // more than one minute has passed since UpdateReminderSession. Example: stamped
            // 10:00:00, at 10:00:50 it returns false, at 10:01:30 (1.5 minutes) true; exactly one
            // minute still returns false.
            if (!isClosed)
                return true;
            else
            {
                if (HttpContext.Current.Session["ReminderDateTime"] != null)
                {
                    DateTime CurrentTime = DateTime.Now;
                    DateTime sessionReminderTime = (DateTime)HttpContext.Current.Session["ReminderDateTime"];

                    if (CurrentTime.Subtract(sessionReminderTime).TotalMinutes > 1)
                        return true;
                    else
                        return false;
                }
                else
                    return true;
            }
        }

        // Logout reminder
        public static void UpdateReminderSession()
        {
            // Stores local time, matching the DateTime.Now that ShowReminder subtracts from it.
            HttpContext.Current.Session["ReminderDateTime"] = DateTime.Now;
        }

        //Helper function to get the UI property list from cache if it exists or request through each service and call get UI properties
        public static List<PropertyUnit> GetPropertyUnits(RecordTypeEnum type, LayoutTypeEnum layout = LayoutTypeEnum.FullList, List<CustomFieldDefinition> customFieldSchema = null, bool isForPageLayout = false, bool ignoreCache = false)
        {
            var session = SessionHelper.GetSessionInfo();

            return DataServiceHelper.GetPropertyUnits(session, type, layout, customFieldSchema, isForPageLayout, ignoreCache);
        }

        //Helper function to get notification model from the exception
        public static Notification GetNotification(Exception ex, LayoutEnum layout = LayoutEnum.Public)
        {
            // Uses the exception message with the localized error title; a UIException also
            // contributes its ErrorCode, and the current request's full URL and path are recorded
            // as the source.
            var note = new Notification
            {
                Message = ex.Message,
                Layout = layout,
                Title = Resources.MiscLabels.Error
            };

            if (ex is UIException)
            {
                note.ErrorCode = ((UIException)ex).ErrorCode;
            }

            note.SourceUrl = HttpContext.Current.Request.Url.AbsoluteUri;
            note.SourcePath = HttpContext.Current.Request.Url.AbsolutePath;
            return note;
        }

        public static string SaveNotificationInSession(Notification note)
        {
            // The note goes into the application cache, not session state, as JSON under a new
            // GUID with an absolute five-minute expiry; the returned key lets a later request read
            // it back through GetNotificationFromSession.
            Guid key = Guid.NewGuid();
            string json = JsonHelper.ToJSON(note);
            HttpContext.Current.Cache.Insert(key.ToString(), json, null, DateTime.UtcNow.AddMinutes(5), System.Web.Caching.Cache.NoSlidingExpiration);
            return key.ToString();
        }

        public static Notification GetNotificationFromSession(string key)
        {
            // Expired or unknown keys produce a generic public notification with the unknown-error
            // message instead of null.
            if (HttpContext.Current.Cache[key] != null)
            {
                return JsonHelper.ToObject<Notification>((string)HttpContext.Current.Cache[key]);
            }
            else
            {
                return new Notification { Message = ValidationErrors.UnknowError, Layout = LayoutEnum.Public };
            }
        }

        public static bool IsEmailEnabled()
        {
            // Reads the named preference as a bool, passing false as the fallback.
            var isEnabled = SessionHelper.GetPrefValue("ELVODEX_SMPTSettings", typeof(bool), false);
            return isEnabled;
        }

        public static Role GetRole(int roleId, SessionInfo session = null)
        {
            // First() throws InvalidOperationException when no role has roleId, and every
            // permission helper that calls GetRole passes that exception on.
            return GetRoles(session).Where(r => r.Id == roleId).First();
        }

        /// <summary>
        /// Roles are cached per tenant under a key built from TenantId, the Role record type and id
        /// 0. On a miss the roles are listed and then each one is loaded fully, one Load call per
        /// role, before the list is cached with a lifetime of 180 in CacheManager's units.
        /// </summary>
        public static List<Role> GetRoles(SessionInfo session = null)
        {
            List<Role> tempRoles = new List<Role>();
            if (session == null)
            {
                session = GetSessionInfo();
            }

            string sqlKey = CacheManager.ConstructKey(session.TenantId, RecordTypeEnum.Role, 0);

            object sqlObj = CacheManager.GetCache(sqlKey);
            if (sqlObj != null)
            {
                tempRoles = (List<Role>)sqlObj;
            }
            else
            {
                RoleService roleService = new RoleService(session);
                List<Role> roles = roleService.List();

                foreach (var r in roles)
                {
                    Role loadRole = roleService.Load(r.Id);
                    tempRoles.Add(loadRole);
                }

                CacheManager.SetCache(sqlKey, tempRoles, 180);
            }
            return tempRoles;
        }

        public static bool UserCanAddOrEdit(int roleId, bool isNewRecord, RecordTypeEnum rType, SessionInfo session = null)
        {
            // Permissions are stored against a role record type, so the requested type is mapped
            // first.
            RecordTypeEnum roleType = FenneNix.DataServiceHelper.GetRecordTypeEnumForRole(rType);

            var role = GetRole(roleId, session);
            // Despite its name, the variable holds the right to test: new records need
            // MasterAdminPermission, existing records need Edit.
            var isMasterAdminPermission = RoleRightsEnum.MasterAdminPermission;

            if (!isNewRecord)
            {
                isMasterAdminPermission = RoleRightsEnum.Edit;
            }

            bool roleRight = role.GetHasRight(roleType, isMasterAdminPermission);

            return roleRight;
        }

        public static bool UserCanView(int roleId, RecordTypeEnum rType, SessionInfo session = null)
        {
            RecordTypeEnum roleType = FenneNix.DataServiceHelper.GetRecordTypeEnumForRole(rType);

            var role = GetRole(roleId, session);
            // Viewing requires the View right on the mapped record type.
            var isMasterAdminPermission = RoleRightsEnum.View;

            bool roleRight = role.GetHasRight(roleType, isMasterAdminPermission);

            return roleRight;
        }

        public static bool UserCanDelete(int roleId, RecordTypeEnum rType, SessionInfo session = null)
        {
            RecordTypeEnum roleType = FenneNix.DataServiceHelper.GetRecordTypeEnumForRole(rType);

            var role = GetRole(roleId, session);
            var isMasterAdminPermission = RoleRightsEnum.Delete;

            bool roleRight = role.GetHasRight(roleType, isMasterAdminPermission);

            return roleRight;
        }

        public static bool UserCanPrintExport(int roleId, RecordTypeEnum rType)
        {
            RecordTypeEnum roleType = FenneNix.DataServiceHelper.GetRecordTypeEnumForRole(rType);

            var role = GetRole(roleId);
            // Print and export map to the AccessCustomizations right; with no session parameter
            // the roles come from the current session.
            var isMasterAdminPermission = RoleRightsEnum.AccessCustomizations;

            bool roleRight = role.GetHasRight(roleType, isMasterAdminPermission);

            return roleRight;
        }

        public static string GetCheckRoleAddOrEditMsg(int roleId, bool isNewRecord, RecordTypeEnum rType, SessionInfo session = null)
        {
            // The message is formatted with the display name of rType before the check; an empty
            // string means access is granted.
            var actionName = ValidationErrors.UserAccess_Create;

            if (!isNewRecord)
            {
                actionName = ValidationErrors.UserAccess_Edit;
            }

            var roleMsg = string.Format(actionName, EnumHelper<RecordTypeEnum>.GetDisplayValue(rType));

            var canUserAccess = UserCanAddOrEdit(roleId, isNewRecord, rType, session);

            if (canUserAccess)
                return string.Empty;
            else
                return roleMsg;
        }

        public static string GetCheckRoleViewMsg(int roleId, RecordTypeEnum rType, SessionInfo session = null)
        {
            var name = ValidationErrors.UserAccess_View;
            var roleMsg = string.Format(name, EnumHelper<RecordTypeEnum>.GetDisplayValue(rType));

            if(session == null)
            {
                session = GetSessionInfo();
            }

            //check master admin for role and preferences
            if(rType == RecordTypeEnum.Role || rType == RecordTypeEnum.CompanyPref)
            {
                // For Role and CompanyPref a non-master-admin is refused before role rights are
                // consulted; master admins still need the View right.
                if (!session.IsMasterAdmin)
                    return roleMsg;
            }

            var canUserAccess = UserCanView(roleId, rType, session);

            if (canUserAccess)
                return string.Empty;
            else
                return roleMsg;
        }

        public static string GetCheckRolePrintExportMsg(int roleId, RecordTypeEnum rType)
        {
            var name = ValidationErrors.UserAccess_PrintExport;
            var roleMsg = string.Format(name, EnumHelper<RecordTypeEnum>.GetDisplayValue(rType));

            // Empty string when allowed, otherwise the formatted print/export message for rType.
            var canUserAccess = UserCanPrintExport(roleId, rType);

            if (canUserAccess)
                return string.Empty;
            else
                return roleMsg;
        }

        public static string GetCheckRoleDeleteMsg(int roleId, RecordTypeEnum rType, SessionInfo session = null)
        {
            var name = ValidationErrors.UserAccess_Delete;
            var roleMsg = string.Format(name, EnumHelper<RecordTypeEnum>.GetDisplayValue(rType));

            // Empty string when allowed, otherwise the formatted delete message for rType.
            var canUserAccess = UserCanDelete(roleId, rType, session);

            if (canUserAccess)
                return string.Empty;
            else
                return roleMsg;
        }

        public static List<string> GetRoleRecordTypeExcludedProperties(int roleId, RecordTypeEnum rType, RoleRightsEnum right = RoleRightsEnum.Edit)
        {
            // Returns the role's excluded property names for the mapped record type and the given
            // right, Edit by default.
            RecordTypeEnum roleType = FenneNix.DataServiceHelper.GetRecordTypeEnumForRole(rType);

            Role role = GetRole(roleId);

            return role.GetRoleRecordTypeExcludedProperties(roleType, right);
        }

        public static bool UserHasAnyPermission(int roleId, RecordTypeEnum rType)
        {
            // Stops at the first granted right; both the edit and the create variants are tried,
            // and each check looks up the role again.
            return UserCanView(roleId, rType)
                || UserCanAddOrEdit(roleId, false, rType)
                || UserCanAddOrEdit(roleId, true, rType)
                || UserCanDelete(roleId, rType)
                || UserCanPrintExport(roleId, rType);
        }

        public static bool CheckSalesRepFilter(SessionInfo session, int salesRepId)
        {
            // A null or empty filter places no restriction. Otherwise salesRepId must be in it or
            // an Exception with the filter message is thrown. This method returns true or throws;
            // it does not return false. Example: filter {3, 5}, id 4 throws and id 5 passes.
            if (session.SalesRefFilter != null && session.SalesRefFilter.Count() != 0)
            {
                if (session.SalesRefFilter.Where(s => s == salesRepId).Count() == 0)
                {
                    throw new Exception(ValidationErrors.UserAccess_Filters);
                }
                else
                    return true;
            }
            return true;
        }

        public static bool CheckLocationFilter(SessionInfo session, int lodId)
        {
            if (session.LocationFilter != null && session.LocationFilter.Count() != 0)
            {
                // A location id of 0 passes even when a filter is set. Example: filter {2}, id 0
                // passes, id 3 throws.
                if (lodId != 0 && session.LocationFilter.Where(s => s == lodId).Count() == 0)
                {
                    throw new Exception(ValidationErrors.UserAccess_Filters);
                }
                else
                    return true;
            }
            return true;
        }

        public static List<ShippingRatesEstimatorDetail> GetShippingRateDetails(ShippingRateEstimator shippingRateEstimator, string shippingCarrierAccountName)
        {
            List<ShippingRatesEstimatorDetail> details = new List<ShippingRatesEstimatorDetail>();
            SessionInfo session = GetSessionInfo();
            // The key combines tenant and carrier account, e.g. tenant 7 and account "Main" give
            // "7-MainDetails".
            string sessionKey = string.Format("{0}-{1}", session.TenantId, (shippingCarrierAccountName + "Details"));

            // The first call runs CalculateRate and stores the details as JSON; later calls reuse
            // the stored details and copy them into the estimator without recalculating. With a
            // null estimator and nothing stored, an empty list is returned.
            if (HttpContext.Current.Session[sessionKey] == null)
            {
                if (shippingRateEstimator != null)
                {
                    shippingRateEstimator.CalculateRate();
                    HttpContext.Current.Session[sessionKey] = FenneNix.JsonHelper.ToJSONAuto(shippingRateEstimator.Details);
                    details = shippingRateEstimator.Details;
                }
            }
            else
            {
                details = JsonHelper.ToObjectAuto<List<ShippingRatesEstimatorDetail>>((string)HttpContext.Current.Session[sessionKey]);
                if (shippingRateEstimator != null)
                {
                    shippingRateEstimator.Details = details;
                }
            }
            return details;
        }

        public static string GetRequestLanguage()
        {
            HttpRequest request = HttpContext.Current.Request;
            // Defaults to "en" and only looks at the first browser language. Non-English codes
            // shorter than three characters are lower-cased ("FR" gives "fr"); longer ones keep
            // the part before '-' ("de-DE" gives "de"). Anything starting with "en" keeps the
            // default.
            string lang = "en";

            if (request.UserLanguages != null)
            {
                var browserLanguage = request.UserLanguages[0];
                if (browserLanguage != null && !browserLanguage.StartsWith("en"))
                {
                    if (browserLanguage.Length < 3)
                        lang = browserLanguage.ToLower();
                    else
                        lang = browserLanguage.Split('-')[0];
                }
            }
            return lang;
        }
    }
}
