using System;
using System.Configuration;
using System.Reflection;

namespace VelsaNix.Tests.Support
{
    /// <summary>
    /// Points the program at a test server: sets appSettings ServerIP/ServerPort of this process's
    /// configuration, so VelsanixUtil.ServerIP and ServerPort read them on their next use. The
    /// program's code is not touched. Under Mono the loaded configuration is changed in memory
    /// only: the file beside the tests is shared by every test process of the folder.
    /// </summary>
    public static class AppConfig
    {
        public static void SetServer(string ip, int port)
        {
            object system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            FieldInfo cached = system.GetType().GetField("cfg", BindingFlags.Instance | BindingFlags.NonPublic);
            if (cached != null)
            {
                // Mono: the configuration it loaded (read once here) builds appSettings afresh on each read.
                string unused = ConfigurationManager.AppSettings["ServerIP"];
                Set(((Configuration)cached.GetValue(system)).AppSettings.Settings, ip, port);
                return;
            }
            ExeConfigurationFileMap map = new ExeConfigurationFileMap();
            map.ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            Configuration config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
            Set(config.AppSettings.Settings, ip, port);
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }

        private static void Set(KeyValueConfigurationCollection settings, string ip, int port)
        {
            settings.Remove("ServerIP");
            settings.Remove("ServerPort");
            settings.Add("ServerIP", ip);
            settings.Add("ServerPort", port.ToString());
        }
    }
}
