using System;
using System.Configuration;
using System.IO;
using Ralbedor.Kernel.Security.Implementation;

namespace Ralbedor.Manager.WebApp
{
    /// <summary>
    /// Reads settings either from the main application config or from a separate config file named
    /// by WebAssemblyConfigName.
    /// </summary>
    public static class Settings
    {
        private static string GetAppSetting(string settingName)
        {
            var setting = ConfigurationManager.AppSettings.Get(settingName);

            // When WebAssemblyConfigName is set, the value comes only from the named file. The
            // main app setting is never used as a fallback, and a key missing from that file
            // yields null.
            if (!String.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["WebAssemblyConfigName"]))
            {
                var configMap = new ExeConfigurationFileMap();
                var appName = ConfigurationManager.AppSettings["WebAssemblyConfigName"];
                // The file is looked up in the AppDomain's relative search path. For example, a
                // name of "X" resolves to X.config in that folder.
                configMap.ExeConfigFilename = Path.Combine(AppDomain.CurrentDomain.RelativeSearchPath, appName + ".config");

                var curConfig = ConfigurationManager.OpenMappedExeConfiguration(configMap, ConfigurationUserLevel.None);
                setting = curConfig.AppSettings.Settings[settingName]?.Value;
            }

            return setting;
        }

        /// <summary>
        /// Подсистема аутентификации. Одно из значений:
        /// - CAS: форма входа на сервере аутентификации, данные пользователя останавливаются в куках
        /// - RalbedorKernel: форма входа реализована здесь, данные пользователя живут в LDAP
        /// - Stub: фиктивный вход, не подключенный ни к какому серверу. Всегда возвращается пользователь с тестовым логином и фио.
        /// </summary>
        public static AuthenticationProvider AuthenticationProvider()
        {
            string authProvider = GetAppSetting(R.SETTING_AuthenticationProvider);
            AuthenticationProvider authProviderVal;
            // TryParse also accepts numeric text such as "7", which may match no member, so
            // IsDefined rejects those values. A missing or unknown value throws on every call, and
            // this method runs on each authorization check.
            if (string.IsNullOrEmpty(authProvider) || !Enum.TryParse(authProvider, out authProviderVal)
                || !Enum.IsDefined(typeof(AuthenticationProvider), authProviderVal))
                throw new ConfigurationErrorsException(
                    string.Format("Setting '{0}' is missing or has an unknown value.", R.SETTING_AuthenticationProvider));
            else
                return authProviderVal;
        }
    }
}
