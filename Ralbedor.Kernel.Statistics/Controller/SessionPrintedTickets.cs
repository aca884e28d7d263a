/*
 * Holds the number of issued tickets for one window group.
 */
namespace Ralbedor.Kernel.Statistics.Controller
{
    public class SessionPrintedTickets
    {
        public int WindowGroupID { get; set; }
        public long Count { get; set; }
    }
}
