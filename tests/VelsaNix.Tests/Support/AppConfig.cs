using System;
using System.Configuration;
using System.Reflection;

namespace VelsaNix.Tests.Support
{
    /// <summary>
    /// Points the program at a test server: writes appSettings ServerIP/ServerPort into the test
    /// process's own configuration file and refreshes the section, so VelsanixUtil.ServerIP and
    /// ServerPort read them on their next use (under Mono by dropping its cached configuration).
    /// The program's code is not touched.
    /// </summary>
    public static class AppConfig
    {
        public static void SetServer(string ip, int port)
        {
            ExeConfigurationFileMap map = new ExeConfigurationFileMap();
            map.ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            Configuration config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            KeyValueConfigurationCollection settings = config.AppSettings.Settings;
            settings.Remove("ServerIP");
            settings.Remove("ServerPort");
            settings.Add("ServerIP", ip);
            settings.Add("ServerPort", port.ToString());
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");

            // Mono's RefreshSection keeps the configuration it read first: it is dropped, so the
            // next read loads the saved file.
            object system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            FieldInfo cached = system.GetType().GetField("cfg", BindingFlags.Instance | BindingFlags.NonPublic);
            if (cached != null)
                cached.SetValue(system, null);
        }
    }
}
