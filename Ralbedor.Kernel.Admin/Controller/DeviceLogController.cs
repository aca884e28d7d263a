/*
 * Lists and clears the device log. GetList maps every row to a DeviceLogItem holding device id,
 * IP, port and creation date. Clear asks the data layer to empty the log. Each call opens and
 * disposes its own connection.
 */
using System;
using System.Collections.Generic;

using Ralbedor.Kernel.Admin.Data;
using Ralbedor.Kernel.Admin.Model;
using Ralbedor.Kernel.Common.Data;
using System.Data;

namespace Ralbedor.Kernel.Admin.Controller
{
    public class DeviceLogController
    {
        private DeviceLogData _data;

        public DeviceLogController()
        {
            _data = new DeviceLogData();
        }

        /// <summary>
        /// Returns an empty list when the log has no rows.
        /// </summary>
        public List<DeviceLogItem> GetList(IStoreConnectionType connectionType)
        {
            List<DeviceLogItem> items = new List<DeviceLogItem>();
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                using (IDataReader reader = _data.GetList(connection))
                {
                    while (reader.Read())
                    {
                        DeviceLogItem item = new DeviceLogItem()
                        {
                            DeviceID = reader.GetValue<string>("DeviceID"),
                            IP = reader.GetValue<string>("IP"),
                            Port = reader.GetValue<int>("Port"),
                            CreateDate = reader.GetValue<DateTime>("CreateDate")
                        };
                        items.Add(item);
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// No history entry is written here, unlike the entity deletes in the other controllers.
        /// </summary>
        public void Clear(IStoreConnectionType connectionType)
        {
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                _data.Clear(connection);
            }
        }
    }
}
