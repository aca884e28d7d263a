/*
 * Resolves a named connection string. When the WebAssemblyConfigName app setting is non-blank, it
 * reads the string from a separate "<setting>.config" file under the base directory instead of
 * from the application's own configuration.
 */
using System;
using System.Configuration;

namespace Ralbedor.Kernel.Common.Data
{
    public static class ConnectrionStringUtil
    {
        public static string Get(string name)
        {
            if (!string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["WebAssemblyConfigName"]))
            {
                var map = new ExeConfigurationFileMap();
                var assemblyName = ConfigurationManager.AppSettings["WebAssemblyConfigName"];
                // When the base directory has no "\bin" segment, the mapped file is looked for in
                // its bin subfolder. Otherwise it is looked for in the base directory itself.
                if (AppDomain.CurrentDomain.BaseDirectory.IndexOf("\\bin") == -1)
                {
                    map.ExeConfigFilename = AppDomain.CurrentDomain.BaseDirectory + "bin\\" + assemblyName + ".config";
                }
                else
                {
                    map.ExeConfigFilename = AppDomain.CurrentDomain.BaseDirectory + "\\" + assemblyName + ".config";
                }


                var config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);

                return config.ConnectionStrings.ConnectionStrings[name].ConnectionString;
            }
            return ConfigurationManager.ConnectionStrings[name].ConnectionString;
        }

    }
}
