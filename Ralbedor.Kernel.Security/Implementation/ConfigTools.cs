/*
 * Reads an appSettings value. When WebAssemblyConfigName is set, the value comes from
 * "<name>.config" in the app domain's RelativeSearchPath instead of the application's own config.
 */
using System;
using System.Configuration;
using System.IO;

namespace Ralbedor.Kernel.Security.Implementation
{
    public static class ConfigTools
    {
        public static string GetAppSetting(string settingName)
        {
            string result = ConfigurationManager.AppSettings.Get(settingName);

            if (!string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["WebAssemblyConfigName"]))
            {
                var map = new ExeConfigurationFileMap();
                string assemblyConfigName = ConfigurationManager.AppSettings["WebAssemblyConfigName"];
                // For example, a WebAssemblyConfigName of "Kernel" opens Kernel.config in that
                // folder.
                map.ExeConfigFilename = Path.Combine(AppDomain.CurrentDomain.RelativeSearchPath, assemblyConfigName + ".config");
                var assemblyConfig = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
                // The mapped file's value replaces the main config's value outright. A key missing
                // from the file gives null, even when the main config has it.
                result = assemblyConfig.AppSettings.Settings[settingName]?.Value;
            }
            return result;
        }
    }
}
