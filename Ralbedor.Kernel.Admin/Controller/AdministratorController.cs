/*
 * Reads and updates the settings table for the admin area. GetSettings opens its own connection
 * and turns every row of the settings reader into a Setting. SaveSetting runs inside one
 * transaction: it writes a history entry holding the JSON of the setting as it was, then stores
 * the new value, so the log entry and the change are committed together.
 */
using System;
using System.Collections.Generic;

using Ralbedor.Kernel.Common;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Admin.Data;
using Ralbedor.Kernel.Admin.Model;
using System.Data;

namespace Ralbedor.Kernel.Admin.Controller
{
    public class AdministratorController
    {
        private AdministratorData _data;
        private CommonData _commonData;

        public AdministratorController()
        {
            _data = new AdministratorData();
            _commonData = new CommonData();
        }

        /// <summary>
        /// Returns an empty list when no settings rows exist. The numeric Type column is cast
        /// straight to SettingType.
        /// </summary>
        public List<Setting> GetSettings(IStoreConnectionType connectionType)
        {
            List<Setting> list = new List<Setting>();
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                using (IDataReader reader = _data.GetSettings(connection))
                {
                    while (reader.Read())
                    {
                        Setting setting = new Setting()
                        {
                            Name = reader.GetValue<string>("Key"),
                            SettingType = (SettingType)reader.GetValue<int>("Type"),
                            Value = reader.GetValue<string>("Value"),
                            Description = reader.GetValue<string>("Description")
                        };

                        list.Add(setting);
                    }
                }
            }

            return list;
        }

        public void SaveSetting(IStoreConnectionType connectionType, string settingName, string settingValue, string login)
        {
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                // The old setting is found by exact, case-sensitive name. When no setting has that
                // name, Find returns null, and that null is what gets serialized as the prior
                // state.
                Setting oldSetting = GetSettings(connection).Find(item => item.Name == settingName);

                var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                string settingState = serializer.Serialize(oldSetting);

                // The transaction starts after the old state has been read. The log write and the
                // update share it.
                connection.BeginTransaction();
                _commonData.WriteLog(connection, "Setting", ActionType.Update, settingName, login, null, settingState);
                _data.SaveSetting(connection, settingName, settingValue);
                connection.CommitTransaction();
            }
        }
    }
}
