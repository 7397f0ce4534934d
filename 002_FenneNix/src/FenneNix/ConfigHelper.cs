/*
 * Reads the MaxUploadImageSizeInMb app setting once and keeps it in a static field shared by all
 * instances. A missing, unparsable or non-positive value becomes 1.
 */
using System.Configuration;

namespace FenneNix
{
    public class ConfigHelper
    {
        public int MaxUploadImageSizeInMb
        {
            get
            {
                // Zero marks "not read yet". After the first read the field is at least 1, so the
                // setting is not read again.
                if (_maxUploadImageSizeInMb == 0)
                {
                    _maxUploadImageSizeInMb = GetConfigIntValue("MaxUploadImageSizeInMb");

                    if (_maxUploadImageSizeInMb <= 0)
                        _maxUploadImageSizeInMb = 1;
                }

                return _maxUploadImageSizeInMb;
            }
        }
        private static int _maxUploadImageSizeInMb;


        private int GetConfigIntValue(string element)
        {
            int val;
            if (int.TryParse(GetValueFromAppSettings(element), out val))
                return val;

            // A failed parse is logged and returns 0, which the property then turns into 1.
            Loggers.ApplicationLogger.Error(string.Format("GetConfigIntValue failed for {0}", element));
            return 0;
        }

        private string GetValueFromAppSettings(string element)
        {
            return ConfigurationManager.AppSettings[element];
        }
    }
}
