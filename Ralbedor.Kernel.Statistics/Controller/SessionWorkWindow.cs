/*
 * Holds one window's work time in one session range, tagged with its group.
 */
namespace Ralbedor.Kernel.Statistics.Controller
{
    public class SessionWorkWindow
    {
        public int WindowGroupID { get; set; }
        public int WindowID { get; set; }
        public int SessionRangeID { get; set; }
        public int WorkTime { get; set; }
    }

}
