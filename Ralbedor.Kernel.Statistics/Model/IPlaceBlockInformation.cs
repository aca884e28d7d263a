/*
 * Read-only counts, averages and window totals shared by Place and PlaceSector, so either can be
 * shown through one interface.
 */
namespace Ralbedor.Kernel.Statistics.Model
{
    using System;

    public interface IPlaceBlockInformation
    {
        int ActiveWindowCount { get; }

        int Completed { get; }

        int ID { get; }

        string Name { get; }

        TimeSpan ProcessingTimeAverage { get; }

        int Processing { get; }

        int Refused { get; }

        /// <summary>
        /// Both shown implementations compute this as Completed plus Refused.
        /// </summary>
        int RefusedAndCompleted { get; }

        int Total { get; }

        int Waiting { get; }

        TimeSpan WaitingTimeAverage { get; }

        int WindowCount { get; }
    }
}
