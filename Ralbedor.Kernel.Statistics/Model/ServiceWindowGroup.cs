/*
 * Ticket counts and average times for one window group; every setter is public, unlike most models
 * here.
 */
namespace Ralbedor.Kernel.Statistics.Model
{
    using System;

    public class ServiceWindowGroup
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public long Created { get; set; }

        public long Completed { get; set; }

        public long Refused { get; set; }

        public long Present { get; set; }

        public TimeSpan AvgProcessing { get; set; }

        public TimeSpan AvgWaiting { get; set; }
    }
}
