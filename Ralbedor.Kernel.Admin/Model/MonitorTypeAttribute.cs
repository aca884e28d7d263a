/*
 * One named attribute value of a monitor type, whose kind is given by MonitorTypeAttributeType.
 */
using System;

namespace Ralbedor.Kernel.Admin.Model
{
    public class MonitorTypeAttribute
    {
        public const String EntityName = "MonitorTypeAttributes";

        public String Name { get; set; }

        public String Value { get; set; }

        public MonitorTypeAttributeType Type { get; set; }
    }
}
