/*
 * Holds a monitor's host and optional UDP port; a null port means nothing is sent to it.
 */
namespace Ralbedor.Kernel.Common.Monitor
{
    public class SpeakingMonitor
    {

        public string IPAdress { get; set; }
        public int? Port { get; set; }

    }
}
