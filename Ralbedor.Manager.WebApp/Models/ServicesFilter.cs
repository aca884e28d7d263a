using System;

namespace Ralbedor.Manager.WebApp.Models
{
    /// <summary>
    /// Фильтр отчёта за период
    /// </summary>
    public class ServicesFilter
    {
        public DateTime PeriodStart { get; set; }
        public DateTime PeriodEnd { get; set; }
    }

    /// <summary>
    /// Фильтр отчёта по услугам за период
    /// </summary>
    public class ServicesReportPeriodFilter : ServicesFilter
    {
    }

    /// <summary>
    /// Фильтр отчёта по услугам за смены одних суток
    /// </summary>
    public class ServicesReportSessionFilter
    {
        public DateTime SessionDate { get; set; }
    }
}
