using System;
using System.Web;

namespace ELVODEX
{
    public static class CookieHelper
    {
        private const string HomeTaskListModeCookie = "ah_alm";

        /// <summary>The home task list mode the user chose last (cookie "ah_alm"); TodayPlusOverdue when none was chosen.</summary>
        public static ActivityListModeEnum GetCookiedHomeTaskListMode()
        {
            HttpCookie cookie = HttpContext.Current.Request.Cookies[HomeTaskListModeCookie];
            int mode;
            if (cookie != null && int.TryParse(cookie.Value, out mode) && Enum.IsDefined(typeof(ActivityListModeEnum), mode))
                return (ActivityListModeEnum)mode;
            return ActivityListModeEnum.TodayPlusOverdue;
        }

        /// <summary>Adds a cookie (one year) to the response and returns it.</summary>
        public static HttpCookie AddCookie(string name, string value)
        {
            var cookie = new HttpCookie(name, value) { Expires = DateTime.Now.AddYears(1), HttpOnly = true };
            HttpContext.Current.Response.Cookies.Set(cookie);
            return cookie;
        }

        /// <summary>Makes a cookie set in this response visible to the rest of this request.</summary>
        public static void ReplaceInRequest(HttpCookie cookie)
        {
            HttpContext.Current.Request.Cookies.Set(cookie);
        }
    }
}
