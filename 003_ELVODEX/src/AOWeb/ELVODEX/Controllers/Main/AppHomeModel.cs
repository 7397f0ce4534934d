/*
 * Backs the home page: the constructor sets the home menu and its page title, and the activity
 * list mode is read from or written to a cookie.
 */
using FenneNix;
using System.Web;
using System.Web.Mvc;


namespace ELVODEX
{
    public class AppHomeModel : AppPageModel
    {
        private ActivityListModeEnum _cookiedMode;

        public AppHomeModel() : base(false, true)
		{
            MenuId = MenuConst.HOME;
            PageTitle = UIHelper.GetPageTitleFromMenu(MenuId, AppSession);
		}

        public ActivityListModeEnum ActivityListMode { get; set; }
        public int TotalOpenActivities { get; set; }

        public ActivityListModeEnum GetCookiedListMode()
        {
            // Only caches the cookie value; ActivityListMode is left unchanged.
            _cookiedMode = CookieHelper.GetCookiedHomeTaskListMode();
            return _cookiedMode;
        }

        public void ToggleListMode(ActivityListModeEnum activityListMode)
        {
            ActivityListMode = activityListMode;
            // Stores the mode under "ah_alm" as its integer text, so a mode with value 1 is saved
            // as "1".
            CookieHelper.ReplaceInRequest(CookieHelper.AddCookie("ah_alm", ((int)ActivityListMode).ToString()));
        }

    }
}
