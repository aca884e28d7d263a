using Ralbedor.Kernel.Common.Ticket;

namespace Ralbedor.Kernel.Model
{
    /// <summary>
    /// Описывает талон окна
    /// </summary>
    public class WindowTicket
    {
        /// <summary>
        /// Идентификатор
        /// </summary>
        public long TicketID { get; set; }

        /// <summary>
        /// Номер
        /// </summary>
        public string Number { get; set; }

        /// <summary>
        /// Имя услуги
        /// </summary>
        public string ServiceName { get; set; }
        /// <summary>
        /// Идентификатор окна
        /// </summary>
        public int? WindowID { get; set; }

        /// <summary>
        /// Текущий статус
        /// </summary>
        public TicketStatus Status { get; set; }
        /// <summary>
        /// Номер окна обслуживания талона
        /// </summary>
        public int WindowNumber { get; set; }
    }
}
