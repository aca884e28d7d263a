using System.Collections.Generic;

namespace Ralbedor.Kernel.Model
{
    /// <summary>
    /// Описывает результат запроса горячих талонов
    /// </summary>
    public class QueueTicketResult
    {
        /// <summary>
        /// Режим работы табло
        /// </summary>
        public string ViewMode { get; set; }
        /// <summary>
        /// Список
        /// </summary>
        public List<QueueTicket> Tickets { get; set; }

        public QueueTicketResult()
        {
            // Starts with an empty list, so a new result can take tickets without a null check.
            Tickets = new List<QueueTicket>();
        }
    }
}
