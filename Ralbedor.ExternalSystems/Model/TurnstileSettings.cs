/*
 * Holds a turnstile's name and monitor identifier as settable strings.
 */
using System.CodeDom.Compiler;

namespace Ralbedor.ExternalSystems.Model
{
    public class TurnstileSettings
    {
        public string Name {get;set;}

        public string MonitorID {get;set;}

    }
}
