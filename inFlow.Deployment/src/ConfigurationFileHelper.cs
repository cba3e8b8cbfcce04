/*
 * Reads app settings from the application configuration file, falling back to a caller-given
 * default.
 */
using System.Configuration;

namespace inFlow.Deployment
{
    public static class ConfigurationFileHelper
    {
        /// <summary>
        /// A missing key or text that is not an integer, such as "abc", returns defaultValue, as
        /// does any exception while reading the configuration.
        /// </summary>
        public static int Read(string name, int defaultValue)
        {
            try
            {
                int value;
                string appSetting = ConfigurationManager.AppSettings[name];
                if (int.TryParse(appSetting, out value))
                {
                    return value;
                }
                else
                {
                    return defaultValue;
                }
            }
            catch
            {
                return defaultValue;
            }
        }

        public static string Read(string name, string defaultValue)
        {
            // Unlike the int overload this has no catch, and an empty setting is returned as is
            // rather than replaced by the default.
            return (ConfigurationManager.AppSettings[name] ?? defaultValue);
        }
    }
}
