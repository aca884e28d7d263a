using System;
using Ralbedor.Kernel.Common.Ticket;

namespace Ralbedor.Kernel.Model
{
    /// <summary>
    /// Описывает параметрыв талона для вывода горячих талонов
    /// </summary>
    public class QueueTicket
    {
        /// <summary>
        /// Номер
        /// </summary>
        public string Number { get; internal set; }
        /// <summary>
        /// Внешний номер
        /// </summary>
        public string ExtNumber { get; internal set; }
        /// <summary>
        /// Номер окна на котором осуществляется обслуживание данного талона 
        /// </summary>
        public string WindowNumber { get; internal set; }
        /// <summary>
        /// Статус талона
        /// </summary>
        public TicketStatus Status { get; internal set; }
        /// <summary>
        /// Время оставшееся до конца обслуживания
        /// </summary>
        public TimeSpan ElapsedTime { get; internal set; }
    }
}
