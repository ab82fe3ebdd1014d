using System.Configuration;
using System.Globalization;

namespace ERP.Domain.Components
{
    /// <summary>
    /// Reads the program's appSettings on every call, so a refreshed section takes effect at once.
    /// </summary>
    public static class AppSettings
    {
        /// <summary>
        /// Returns null when the key is missing.
        /// </summary>
        public static string GetValue(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }

        /// <summary>
        /// Converts the value with the invariant culture; a missing key throws for value types.
        /// </summary>
        public static T GetValue<T>(string key)
        {
            return (T)Convert.ChangeType(GetValue(key), typeof(T), CultureInfo.InvariantCulture);
        }
    }
}
