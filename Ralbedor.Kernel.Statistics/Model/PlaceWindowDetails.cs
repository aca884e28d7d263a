/*
 * Full detail of one window: place and sector names, operator, current ticket and its services,
 * ticket counts, averages and allowed services.
 */
namespace Ralbedor.Kernel.Statistics.Model
{
    using System;
    using System.Collections.Generic;

    public class PlaceWindowDetails : BasePlaceWindow
    {
        public int ID { get; internal set; }

        public int Number { get; internal set; }

        public string WindowType { get; internal set; }

        public string PlaceName { get; internal set; }

        public string FullSectorName { get; internal set; }

        public string OperatorName { get; internal set; }

        public TimeSpan WorkingTime { get; internal set; }

        /// <summary>
        /// Nullable, so a details record can carry no ticket ID.
        /// </summary>
        public long? TicketID { get; internal set; }

        public string TicketNumber { get; internal set; }

        public string TicketOriginalServiceName { get; internal set; }

        public string TicketCurrentServiceName { get; internal set; }

        public TimeSpan WaitingTimeAverage { get; internal set; }

        public TimeSpan ProcessingTimeAverage { get; internal set; }

        public int Completed { get; internal set; }

        public int Refused { get; internal set; }

        public int HoldOvered { get; internal set; }

        public int Waiting { get; internal set; }

        public int Processing { get; internal set; }

        /// <summary>
        /// Not initialized by the class, so it is null until set inside the assembly.
        /// </summary>
        public List<PlaceWindowService> AllowServices { get; internal set; }
    }
}
