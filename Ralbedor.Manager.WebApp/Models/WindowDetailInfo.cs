using System;
using System.Collections.Generic;
using Ralbedor.Kernel.Common.Window;
using Ralbedor.Kernel.Statistics.Model;

namespace Ralbedor.Manager.WebApp.Models
{
    /// <summary>
    /// Детализация по окну: текущий оператор и талон, показатели за день и история за период
    /// </summary>
    public class WindowDetailInfo
    {
        public int Id { get; set; }
        public DateTime HistoryPeriod { get; set; }
        public string CurrentOperator { get; set; }
        public string TicketNumber { get; set; }
        public string TicketService { get; set; }
        public int Number { get; set; }
        public string Type { get; set; }
        public string PlaceName { get; set; }
        public string SectorName { get; set; }
        public string ProcessingTimeAverage { get; set; }
        public string WaitingTimeAverage { get; set; }
        public WindowState WindowStatus { get; set; }
        public PlaceWindowIdleStatus WorkflowStatus { get; set; }
        public string StatusTime { get; set; }
        public string TotalWorkTime { get; set; }
        public List<PlaceWindowService> Services { get; set; }
        public int Completed { get; set; }
        public int Refused { get; set; }
        public int Suspended { get; set; }
        public int Total { get; set; }
        public List<PlaceWindowHistoryItem> History { get; set; }
    }
}
