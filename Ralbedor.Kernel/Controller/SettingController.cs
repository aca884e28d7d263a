using System;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Data;

namespace Ralbedor.Kernel.Controller
{
    /// <summary>
    /// Чтение настроек системы по ключу
    /// </summary>
    public static class SettingController
    {
        /// <summary>
        /// Возвращает целое значение настройки (0, если настройка не задана)
        /// </summary>
        public static int GetIntValueByKey(string key)
        {
            // Convert.ToInt32 turns a null (missing key) into 0 and throws FormatException for
            // non-numeric text.
            return Convert.ToInt32(GetStringValueByKey(key));
        }

        /// <summary>
        /// Возвращает строковое значение настройки (null, если настройка не задана)
        /// </summary>
        public static string GetStringValueByKey(string key)
        {
            using (IStoreConnection connection = new StoreConnectionType().CreateConnection())
            using (var reader = new SettingData().GetList(connection))
            {
                while (reader.Read())
                {
                    // Every call reads the full settings list. The key match is exact and
                    // case-sensitive, and the first match wins.
                    if (reader.GetValue<string>("Key") == key) return reader.GetValue<string>("Value");
                }
            }
            return null;
        }
    }
}
