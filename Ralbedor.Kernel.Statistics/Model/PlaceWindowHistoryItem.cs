/*
 * One entry in a window's history: when it happened, who acted, which action and ticket, and, for
 * refusals, the comment and reason.
 */
namespace Ralbedor.Kernel.Statistics.Model
{
    using System;

    public class PlaceWindowHistoryItem
    {
        public DateTime CreateDate { get; internal set; }

        public string Login { get; internal set; }

        public string TicketNumber { get; internal set; }

        public PlaceWindowAction Action { get; internal set; }

        public TimeSpan IdleTime { get; internal set; }

        public bool IsTicketAction { get; internal set; }

        public string RefuseActionComment { get; internal set; }

        public string RefuseActionReason { get; internal set; }
    }
}
