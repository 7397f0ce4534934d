using System.Web;

namespace ELVODEX
{
    public static class ROIModelHelper
    {
        /// <summary>
        /// set the ROI vars in session
        /// </summary>
        /// <param name="docNo"></param>
        /// <param name="itemId"></param>
        /// <param name="locId"></param>
        /// <param name="binId"></param>
        /// <param name="isinternal"></param>
        public static void SetROIVars(int docNo, int itemId, int locId, int binId, int isinternal)
        {
            // Stored as one dash-joined string in the order docNo, itemId, locId, binId,
            // isinternal, e.g. 12-5-3-7-0; a negative value adds an extra dash.
            HttpContext.Current.Session["ROIVars"] = string.Format("{0}-{1}-{2}-{3}-{4}", docNo, itemId, locId, binId, isinternal);
        }

        /// <summary>
        /// Get the ROI vars form session
        /// </summary>        
        /// <returns></returns>
        public static string GetROIVars()
        {
            object val = HttpContext.Current.Session["ROIVars"];
            // When nothing has been stored, callers get an empty string, never null.
            if (val == null)
                return string.Empty;

            return val.ToString();
        }
    }
}
