/*
 * Numbered window and ticket actions used by PlaceWindowHistoryItem; explicit values keep each
 * number tied to one name if members are reordered.
 */
namespace Ralbedor.Kernel.Statistics.Model
{
    public enum PlaceWindowAction
    {
        Open = 0,
        Close = 1,
        Paused = 2,
        Resume = 3,
        SystemClose = 4,
        Next = 5,
        Start = 6,
        Complete = 7,
        Refuse = 8,
        Call = 9,
        HoldOverToQueue = 10,
        HoldOverToWindow = 11,
        ManagerRefuse = 12,
        ManagerHoldOverToQueue = 13,
        TakeHoldOver = 14
    }
}
