using System;
using System.Collections.Generic;
using System.Linq;
using FenneNix;
using FenneNix.Resources;

namespace ELVODEX
{
    /// <summary>Base of every page model of the logged-in application: the user's session, the menu entry, title,
    /// quick links and messages for the page, and the layout it renders in.</summary>
    public class AppPageModel
    {
        public AppPageModel() : this(false, true)
        {
        }

        public AppPageModel(bool forJson) : this(forJson, true)
        {
        }

        /// <param name="forJson">the model answers an ajax call: no layout</param>
        /// <param name="check">the page needs a logged-in user; without one the AccessDenied error is raised,
        /// which notificationController turns into a redirect to the login page</param>
        public AppPageModel(bool forJson, bool check)
        {
            AppSession = SessionHelper.GetSessionInfo();
            if (check && AppSession.LoginId == 0)
                throw new UIException(ValidationErrors.LoginRequired) { ErrorCode = ErrorCodeEnum.AccessDenied };

            Layout = forJson ? LayoutEnum.None : LayoutEnum.App;
            QuickLinks = new List<LinkInfo>();
            Messages = new List<Notification>();
            Preferences = new List<CompanyPref>();
        }

        public SessionInfo AppSession { get; set; }

        /// <summary>Id of the menu entry the page belongs to (highlights the menu, gives the title).</summary>
        public int MenuId { get; set; }

        public string PageTitle { get; set; }

        public List<LinkInfo> QuickLinks { get; set; }

        /// <summary>Named texts handed to the page's scripts (Title = name, Message = text).</summary>
        public List<Notification> Messages { get; set; }

        /// <summary>Company preferences handed to the page's scripts (AddPreference).</summary>
        public List<CompanyPref> Preferences { get; set; }

        public bool HideSideMenu { get; set; }

        public bool BypassMenuCheck { get; set; }

        public virtual LayoutEnum Layout { get; set; }

        /// <summary>Hands a company preference to the page's scripts (an unset one with its name only).</summary>
        public void AddPreference(string prefName)
        {
            CompanyPref pref = SessionHelper.GetPreferences(AppSession).FirstOrDefault(p => p.PreferenceName == prefName)
                               ?? new CompanyPref { PreferenceName = prefName };
            Preferences.Add(pref);
        }
    }
}
