// Stand-in for the Serilog.Settings.AppSettings package (not served here): only ReadFrom.AppSettings().
// It reads the App.config "serilog:" keys and hands them to Serilog's own ReadFrom.KeyValuePairs.
using System.Configuration;
using System.Linq;
using Serilog.Configuration;

namespace Serilog
{
    public static class AppSettingsLoggerConfigurationExtensions
    {
        public static LoggerConfiguration AppSettings(this LoggerSettingsConfiguration settingConfiguration, string settingPrefix = "serilog")
        {
            var prefix = settingPrefix + ":";
            var settings = ConfigurationManager.AppSettings;
            return settingConfiguration.KeyValuePairs(settings.AllKeys
                .Where(key => key.StartsWith(prefix))
                .ToDictionary(key => key.Substring(prefix.Length), key => settings[key]));
        }
    }
}
