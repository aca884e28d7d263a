/*
 * Names a turnstile action, keyed by an integer ID and a Guid.
 */
using System;

namespace Ralbedor.Kernel.Admin.Model
{
    public class TurnstileAction
    {
        public int ID { get; set; }
        public String Name { get; set; }
        public Guid SystemID { get; set; }
    }
}
