/*
 * Status and timing fields shared by PlaceWindow and PlaceWindowDetails, settable only from inside
 * this assembly.
 */
namespace Ralbedor.Kernel.Statistics.Model
{
    using System;
    using Ralbedor.Kernel.Common.Window;

    public class BasePlaceWindow
    {
        public TimeSpan IdleTime { get; internal set; }

        public TimeSpan TotalTimeInStatus { get; internal set; }

        public WindowState Status { get; internal set; }

        public PlaceWindowIdleStatus IdleStatus { get; internal set; }
    }
}
