/*
 * Per-service issued, completed and refused counts built by TicketStallController.
 */
namespace Ralbedor.Kernel.Statistics.Model
{
    public class TicketStallService
    {
        public int ID { get; internal set; }

        public string Name { get; internal set; }

        /// <summary>
        /// Declared long, while the controller fills it from an int column.
        /// </summary>
        public long IssuedTickets { get; internal set; }

        public int CompletedTickets { get; internal set; }

        public int RefusedTickets { get; internal set; }
    }
}
