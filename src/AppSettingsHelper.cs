/*
 * Parses the product code and the two run-if-master switches out of appSettings on every read,
 * with nothing cached.
 */
using System;
using System.Configuration;

namespace Torrimex.Navsuite.Common
{
    public enum ProductCode
    {
        Navsuite8000i,
        P38BB4000
    }

    /// <summary>
    /// Reads the application's appSettings, one key per property.
    /// </summary>
    public static class AppSettingsHelper
    {
        public static ProductCode Product
        {
            // A missing key throws, and the value must match a member name exactly, case included,
            // such as P38BB4000.
            get { return (ProductCode)Enum.Parse(typeof(ProductCode), ConfigurationManager.AppSettings["Product"]); }
        }

        public static bool RunNmeaIfMaster
        {
            // A missing key gives false; text other than true or false, in any case, throws.
            get { return Convert.ToBoolean(ConfigurationManager.AppSettings["RunNmeaIfMaster"]); }
        }

        public static bool RunNcsIfMaster
        {
            get { return Convert.ToBoolean(ConfigurationManager.AppSettings["RunNcsIfMaster"]); }
        }
    }
}
