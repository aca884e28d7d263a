using System;
using Ralbedor.Kernel.Common.Ticket;

namespace Ralbedor.Kernel.Model.Manager
{
    /// <summary>
    /// Сводка по талону
    /// </summary>
    public class TicketSummary
    {
        /// <summary>
        /// Идентификатор
        /// </summary>
        public long ID { get; internal set; }
        /// <summary>
        /// Номер
        /// </summary>
        public string Number { get; internal set; }
        /// <summary>
        /// Дата выдачи талона
        /// </summary>
        public DateTime PrintDate { get; internal set; }
        /// <summary>
        /// Наименование услуги
        /// </summary>
        public string ServiceName { get; internal set; }
        /// <summary>
        /// Местоположение талона (окно или очередь услуги)
        /// </summary>
        public string Location { get; internal set; }
        /// <summary>
        /// статус
        /// </summary>
        public string StateName { get; internal set; }
    }
}
