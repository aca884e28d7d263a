/*
 * Time and completed-ticket figures for one window, also used as the base for sector and
 * window-group totals.
 */
namespace Ralbedor.Kernel.Statistics.Model
{
    using System;

    public class Window
    {
        public int ID { get; set; }

        public int Number { get; set; }

        public int TicketCompleted { get; set; }

        public TimeSpan IdleTime { get; set; }

        public TimeSpan IdleWaitingTime { get; set; }

        public TimeSpan IdleProcessingTime { get; set; }

        public int FactIdlTime { get; set; }

        public TimeSpan WaitingTime { get; set; }

        public TimeSpan ProcessingTime { get; set; }

        public TimeSpan WorkedTime { get; set; }

        /// <summary>
        /// Internal, so the sector link stays hidden from callers outside the assembly.
        /// </summary>
        internal int SectorID { get; set; }
    }
}
