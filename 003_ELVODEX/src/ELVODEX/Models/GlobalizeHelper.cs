/*
 * Chooses culture-specific script and CLDR data files for the current culture. Each lookup tries
 * the full culture name, then the two-letter language, then falls back to a default. For the
 * Globalize CLDR files, which culture files exist is cached per culture name in a static
 * dictionary under a lock. The calendar, date picker and time picker properties check the file
 * system on every call. A few helpers format dates either for the calendar widget or in a fixed
 * international form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.IO;
using System.Threading;
using System.Globalization;
using System.Web.Hosting;
using System.Web.Mvc;

namespace ELVODEX
{
    public static class GlobalizeHelper
    {
        /// <summary>
        /// Cache keyed by culture name. Each value maps a CLDR file kind to its app-relative path,
        /// and only kinds whose file exists are stored, so a culture with no matching files caches
        /// an empty map.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> _globalizeFiles = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// Stays null until InitGlobalizeStdFile runs. GetGlobalizeFiles calls it inside its lock
        /// before reading any of these paths.
        /// </summary>
        private static Dictionary<string, string> _globalizeStdFiles;

        public static void InitGlobalizeStdFile()
        {
            // The early return lets repeated calls do nothing, since adding the same keys again
            // would throw.
            if (_globalizeStdFiles != null) { return; }

            _globalizeStdFiles = new Dictionary<string, string>();

            _globalizeStdFiles.Add("likelySubtags", "~/Scripts/cldr/supplemental/likelySubtags.json");
            _globalizeStdFiles.Add("numberingSystems", "~/Scripts/cldr/supplemental/numberingSystems.json");
            _globalizeStdFiles.Add("timeData", "~/Scripts/cldr/supplemental/timeData.json");
            _globalizeStdFiles.Add("weekData", "~/Scripts/cldr/supplemental/weekData.json");
        }

        // Work out which calendar locale to use (defaults to en-US when no locale file exists)
        public static string CalendarLocale
        {
            get { return GetLocale("~/scripts/fullcalendar/locale/{0}.js"); }
        }

        /// <summary>
        /// test if specific calendar locale js file exists, in the event it doesn't will return
        /// an empty string so the library default is used.
        /// </summary>
        public static string CalendarLocaleJsFile
        {
            get { return FindJsFile("~/scripts/fullcalendar/locale/{0}.js", string.Empty); } // string.Empty denotes library default; 
        }

        public static string DatePickerJsFile
        {
            get { return FindJsFile("~/scripts/i18n/datepicker-{0}.js", string.Empty); } // string.Empty denotes library default;                
        }

        public static string TimePickerJsFile
        {
            get { return FindJsFile("~/scripts/i18n/jquery-ui-timepicker-{0}.js", string.Empty); } // string.Empty denotes library default; 
        }

        /// <summary>
        /// Adds nothing when no locale file was found. For the time picker, the timepicker addon
        /// script is added before its locale file.
        /// </summary>
        public static void AddJsFile(GlobalizeJsFileEnum fileType, HtmlHelper html, UrlHelper url, bool onTop = false)
        {
            var fileName = string.Empty;

            switch (fileType)
            {
                case GlobalizeJsFileEnum.DatePicker:
                    fileName = DatePickerJsFile;
                    break;
                case GlobalizeJsFileEnum.Calendar:
                    fileName = CalendarLocaleJsFile;
                    break;
                case GlobalizeJsFileEnum.TimePicker:
                    fileName = TimePickerJsFile;
                    break;
            }

            if (!string.IsNullOrEmpty(fileName))
            {
                if (fileType == GlobalizeJsFileEnum.TimePicker)
                {
                    MVCStringHelper.AddJavaScript(html, url.Content("~/Scripts/jquery-ui-timepicker-addon.min.js"), onTop);
                }
                MVCStringHelper.AddJavaScript(html, url.Content(fileName), onTop);
            }

        }

        /// <summary>
        /// Returns the path without adding any script. The result is empty when no locale file
        /// exists or the enum value is not one of the three handled cases.
        /// </summary>
        public static string AddJsFile(GlobalizeJsFileEnum fileType)
        {
            var fileName = string.Empty;

            switch (fileType)
            {
                case GlobalizeJsFileEnum.DatePicker:
                    fileName = DatePickerJsFile;
                    break;
                case GlobalizeJsFileEnum.Calendar:
                    fileName = CalendarLocaleJsFile;
                    break;
                case GlobalizeJsFileEnum.TimePicker:
                    fileName = TimePickerJsFile;
                    break;
            }

            return fileName;
        }

        public static List<string> GetGlobalizeFiles(UrlHelper url)
        {
            var culture = Thread.CurrentThread.CurrentCulture.Name;
            var files = new List<string>();
            Dictionary<string, string> values = null;

            // The lock covers the check and the Add together, so two requests for an uncached
            // culture cannot both add it, which would throw on the duplicate key.
            lock (_globalizeFiles)
            {
            InitGlobalizeStdFile();
            // A scan over the entries for an exact key match, giving the same result as a direct
            // key lookup.
            var cultures = _globalizeFiles.Where(k => k.Key == culture);
            if (cultures.Count() != 0)
            {
                values = cultures.FirstOrDefault().Value;
            }
            else
            {
                values = new Dictionary<string, string>();

                string[] gfs = new string[] { "numbers", "ca-gregorian", "timeZoneNames" };

                for (int i = 0; i < gfs.Length; i++)
                {
                    // Builds a pattern such as "~/Scripts/cldr/main/{0}/numbers.json". For de-AT,
                    // it tries the de-AT folder, then de.
                    var filePath = FindJsFile("~/Scripts/cldr/main/{0}/" + gfs[i] + ".json", "");
                    if (!string.IsNullOrEmpty(filePath))
                    {
                        values.Add(gfs[i], filePath);
                    }
                }
                _globalizeFiles.Add(culture, values);
            }
            }

            // The order is fixed: likelySubtags, numbers, numberingSystems, ca-gregorian,
            // timeZoneNames, timeData, weekData. Culture files missing from the cache are skipped,
            // while the four standard files are always included.
            files.Add(url.Content(_globalizeStdFiles["likelySubtags"]));
            if (values.ContainsKey("numbers"))
            {
                files.Add(url.Content(values["numbers"]));
            }
            files.Add(url.Content(_globalizeStdFiles["numberingSystems"]));
            if (values.ContainsKey("ca-gregorian"))
            {
                files.Add(url.Content(values["ca-gregorian"]));
            }
            if (values.ContainsKey("timeZoneNames"))
            {
                files.Add(url.Content(values["timeZoneNames"]));
            }
            files.Add(url.Content(_globalizeStdFiles["timeData"]));
            files.Add(url.Content(_globalizeStdFiles["weekData"]));

            return files;

        }

        /// <summary>
        /// Uses the current culture to work out an appropriate js file path to 
        /// be included in order to localize a js widget. If specific language/region
        /// file doesn't exist, will use the default file path.
        /// </summary>
        /// <param name="filePattern">string formatter with a parameter to accept the culture string.</param>
        /// <param name="defaultRegionalisedFileToUse">Default file path string</param>
        /// <returns>The js file path to be used by a widget</returns>
        private static string FindJsFile(string filePattern, string defaultRegionalisedFileToUse)
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            string fileName = defaultRegionalisedFileToUse;

            // For pt-BR, this checks the pt-BR file first, then pt. If neither exists, the given
            // default is returned.
            if (File.Exists(HostingEnvironment.MapPath(string.Format(filePattern, culture.Name))))
            {
                fileName = string.Format(filePattern, culture.Name);
            }
            else if (File.Exists(HostingEnvironment.MapPath(string.Format(filePattern, culture.TwoLetterISOLanguageName))))
            {
                fileName = string.Format(filePattern, culture.TwoLetterISOLanguageName);
            }

            return fileName;
        }

        private static string GetLocale(string filePattern)
        {
            string locale = "en-US";
            CultureInfo culture = CultureInfo.CurrentCulture;
            if (File.Exists(HostingEnvironment.MapPath(string.Format(filePattern, culture.Name))))
            {
                locale = culture.Name;
            }
            else if (File.Exists(HostingEnvironment.MapPath(string.Format(filePattern, culture.TwoLetterISOLanguageName))))
            {
                locale = culture.TwoLetterISOLanguageName;
            }
            return locale;
        }

        public static string CalendarDateTimeFormat
        {
            get
            {
                // The time part is always 12-hour with AM/PM, whatever the culture. For en-US,
                // this gives "M/d/yyyy hh:mm tt".
                return Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern + " hh:mm tt";
            }
        }

        public static string GetInternationFormat(DateTime date)
        {
            // 24-hour time to the minute, with no seconds. In a custom format string ':' is the
            // current culture's time separator.
            return date.ToString("yyyy-MM-dd HH:mm");
        }

        public static string GetInternationFormatN(DateTime? date)
        {
            // A null date yields an empty string instead of throwing.
            if (date != null)
            {
                return ((DateTime)date).ToString("yyyy-MM-dd HH:mm");
            }
            return string.Empty;
        }
    }
}
