/*
 * Lookup row for a monitor type: numeric id, code and description.
 */
using System;

namespace Ralbedor.Kernel.Admin.Model
{
    public class MonitorType
    {
        public Int32 ID { get; set; }

        public String Code { get; set; }

        public String Description { get; set; }
    }
}
