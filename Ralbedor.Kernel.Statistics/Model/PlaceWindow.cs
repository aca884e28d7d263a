/*
 * Per-window figures for the place view, adding ticket counts, averages, working time, login and
 * current ticket to the base status fields.
 */
namespace Ralbedor.Kernel.Statistics.Model
{
    using System;
    using Ralbedor.Kernel.Common.Window;

    public class PlaceWindow : BasePlaceWindow
    {
        public int ID { get; internal set; }

        public string Name { get; internal set; }

        public int Completed { get; internal set; }

        public int Refused { get; internal set; }

        public int HoldOvered { get; internal set; }

        public int Waiting { get; internal set; }

        public int Processing { get; internal set; }

        /// <summary>
        /// Counts finished work only: completed, refused and held-over tickets, so 4, 1 and 2 give
        /// 7; waiting and processing tickets are left out.
        /// </summary>
        public int Total
        {
            get
            {
                return this.Completed + this.Refused + this.HoldOvered;
            }
        }

        public TimeSpan WaitingTimeAverage { get; internal set; }

        public TimeSpan ProcessingTimeAverage { get; internal set; }

        public TimeSpan WorkingTime { get; internal set; }

        public string Login { get; internal set; }

        public string TicketNumber { get; internal set; }

        public string TicketService { get; internal set; }
    }
}
