/*
 * Holds a Guid identifier and a name for one entry.
 */
using System;

namespace Ralbedor.Kernel.Admin.Model
{
    public class WindowMonitorSystem
    {
        public Guid ID { get; set; }
        public String Name { get; set; }
    }
}
