/*
 * Holds the state of one action on a ticket: its ID, number and status, the current action's ID,
 * the window, ticket-stall and turnstile involved, plus a parameter string.
 */
using Ralbedor.Kernel.Common.Ticket;

namespace Ralbedor.Kernel.Model
{
    public class TicketActionExecutingContext
    {
        public long TicketID { get; set; }
        public string Number { get; set; }
        public TicketStatus Status { get; set; }
        public int CurrentTicketActionID { get; set; }
        public int WindowID { get; set; }
        /// <summary>
        /// Nullable because a window group may be absent; the turnstile group below is nullable in
        /// the same way.
        /// </summary>
        public int? WindowGroupID { get; set; }
        public int TicketStallID { get; set; }
        public int TurnstileID { get; set; }
        public int? TurnstileGroupID { get; set; }
        public string Parameters { get; set; }
    }
}
