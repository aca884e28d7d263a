/*
 * Holds how many tickets were present for one window group.
 */
namespace Ralbedor.Kernel.Statistics.Controller
{
    public class SessionPresentTickets
    {
        public int WindowGroupID { get; set; }
        public int Count { get; set; }
    }
}
