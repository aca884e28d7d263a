/*
 * Classifies a window's state as waiting, idle or processing, each with an excess variant.
 */
namespace Ralbedor.Kernel.Statistics.Model
{
    public enum PlaceWindowIdleStatus
    {
        Waiting = 0,
        ExcessWaiting = 1,
        Idle = 2,
        ExcessIdle = 3,
        Processing = 4,
        ExcessProcessing = 5
    }
}
