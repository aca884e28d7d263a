using Ralbedor.Kernel.Common.Ticket;

namespace Ralbedor.Operator.WebApp.Models
{
    /// <summary>
    /// Талон на странице оператора или ошибка действия над ним
    /// </summary>
    public class Ticket
    {
        /// <summary>
        /// Идентификатор талона
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Номер талона
        /// </summary>
        public string TicketNumber { get; set; }

        /// <summary>
        /// Состояние талона
        /// </summary>
        public TicketStatus Status { get; set; }

        /// <summary>
        /// Услуга
        /// </summary>
        public string ServiceName { get; set; }

        /// <summary>
        /// Окно талона
        /// </summary>
        public int? WindowId { get; set; }

        /// <summary>
        /// Номер окна талона
        /// </summary>
        public string WindowName { get; set; }

        /// <summary>
        /// Сообщение об ошибке действия
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Ошибка возникла из-за исключения
        /// </summary>
        public bool IsException { get; set; }
    }
}
