/*
 * One device log entry: the device's string id, its IP address and port, and when the entry was
 * created.
 */
using System;

namespace Ralbedor.Kernel.Admin.Model
{
    public class DeviceLogItem
    {
        public String DeviceID { get; set; }

        public String IP { get; set; }

        public Int32 Port { get; set; }

        public DateTime CreateDate { get; set; }
    }
}
