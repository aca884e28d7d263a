/*
 * Statistics for one place, filled inside the assembly and read publicly; beyond the shared
 * interface it adds sector, paused-window and passive counts.
 */
namespace Ralbedor.Kernel.Statistics.Model
{
    using System;

    public class Place : IPlaceBlockInformation
    {
        public int ID { get; internal set; }

        public string Name { get; internal set; }

        public int Completed { get; internal set; }

        public int Refused { get; internal set; }

        public int Waiting { get; internal set; }

        public int Processing { get; internal set; }

        public int Passived { get; internal set; }

        /// <summary>
        /// Counts waiting, processing and passive tickets, not finished ones: 2 processing, 5
        /// waiting and 1 passive give 8.
        /// </summary>
        public int Total
        {
            get
            {
                return this.Processing + this.Waiting + this.Passived;
            }
        }

        public int SectorCount { get; internal set; }

        public int WindowCount { get; internal set; }

        public int ActiveWindowCount { get; internal set; }

        public int WindowOnPaused { get; internal set; }

        /// <summary>
        /// Computed on each read, so it stays equal to Completed plus Refused.
        /// </summary>
        public int RefusedAndCompleted
        {
            get
            {
                return Completed + Refused;
            }
        }

        public TimeSpan WaitingTimeAverage { get; internal set; }

        public TimeSpan ProcessingTimeAverage { get; internal set; }
    }
}
