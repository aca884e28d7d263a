/*
 * Holds one window group's average processing time as a plain integer.
 */
namespace Ralbedor.Kernel.Statistics.Controller
{
    public class SessionAvgProcessingTime
    {
        public int WindowGroupID { get; set; }
        public int AvgProcessingTime { get; set; }
    }
}
