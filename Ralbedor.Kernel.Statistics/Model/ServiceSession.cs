/*
 * A named session with public time-of-day bounds and its window-group figures.
 */
namespace Ralbedor.Kernel.Statistics.Model
{
    using System;
    using System.Collections.Generic;
    using Ralbedor.Kernel.Common.Window;

    public class ServiceSession
    {
        public int ID { get; set; }

        public string Name { get; internal set; }

        public TimeSpan StartPeriod { get; internal set; }

        public TimeSpan EndPeriod { get; internal set; }

        /// <summary>
        /// The full DateTime bounds are internal; outside callers see only StartPeriod and
        /// EndPeriod.
        /// </summary>
        internal DateTime StartDate { get; set; }

        internal DateTime EndDate { get; set; }

        public List<ServiceWindowGroup> ServiceWindowGroups { get; internal set; }
    }
}
