/*
 * Sends a spoken message to several monitors, or a reload to one.
 */
using System.Collections.Generic;

namespace Ralbedor.Kernel.Common.Monitor.SpeakProvider
{
    public interface ISpeakProvider
    {
        void Speak(List<SpeakingMonitor> monitors, string message);
        void Reload(SpeakingMonitor monitor);
    }
}
