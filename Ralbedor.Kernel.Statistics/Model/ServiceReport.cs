/*
 * Service statistics split into per-session figures plus a summary by window group.
 */
namespace Ralbedor.Kernel.Statistics.Model
{
    using System.Collections.Generic;

    public class ServiceReport
    {
        public List<ServiceSession> Sessions { get; internal set; }

        /// <summary>
        /// Unlike Sessions, Summary is not created by the constructor and starts null.
        /// </summary>
        public List<ServiceWindowGroup> Summary { get; internal set; }

        public ServiceReport()
        {
            Sessions = new List<ServiceSession>();
        }
    }
}
