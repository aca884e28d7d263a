/*
 * Holds one window group's average waiting time as a plain integer.
 */
namespace Ralbedor.Kernel.Statistics.Controller
{
    public class SessionAvgQueueTime
    {
        public int WindowGroupID { get; set; }
        public int AvgWaiteTime { get; set; }
    }
}
