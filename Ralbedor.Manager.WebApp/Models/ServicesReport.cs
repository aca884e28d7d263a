using System;

namespace Ralbedor.Manager.WebApp.Models
{
    /// <summary>
    /// Отчёт по услугам: смены (столбцы показателей) и услуги с показателями каждой смены
    /// </summary>
    public class ServicesReport
    {
        public Session[] Sessions { get; set; }
        public Service[] ReportItems { get; set; }

        /// <summary>
        /// Смена; MetricIndex — номер её показателей в SessionMetrics
        /// </summary>
        public class Session
        {
            public int MetricIndex { get; set; }
            public string Name { get; set; }
        }

        /// <summary>
        /// Услуга (группа окон) с показателями по сменам
        /// </summary>
        public class Service
        {
            public string Name { get; set; }
            public Metrics[] SessionMetrics { get; set; }
        }

        /// <summary>
        /// Показатели услуги за смену
        /// </summary>
        public class Metrics
        {
            public long CreatedCounter { get; set; }
            public long CompletedCounter { get; set; }
            public TimeSpan AverageWaitingTime { get; set; }
            public TimeSpan AverageProcessingTime { get; set; }
            public long Presented { get; set; }
            public long Refused { get; set; }
        }
    }
}
