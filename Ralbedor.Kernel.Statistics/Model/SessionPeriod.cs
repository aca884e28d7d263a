/*
 * Day or night session; numbering starts at 1, so the default value 0 matches no member.
 */
namespace Ralbedor.Kernel.Statistics.Model
{
    public enum SessionPeriod
    {
        Day = 1,
        Night = 2
    }
}
