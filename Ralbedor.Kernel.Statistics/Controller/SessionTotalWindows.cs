/*
 * Holds a window group's window count in one session range, with its name.
 */
namespace Ralbedor.Kernel.Statistics.Controller
{
    public class SessionTotalWindows
    {
        public int WindowGroupID { get; set; }
        public string WindowGroupName { get; set; }
        public int SessionRangeID { get; set; }
        public int Count { get; set; }
    }
}
