using System.Collections.Generic;

namespace Ralbedor.Operator.WebApp.Models
{
    /// <summary>
    /// Список талонов и текущий талон окна
    /// </summary>
    public class OperatorViewModelJson
    {
        /// <summary>
        /// Талоны списка
        /// </summary>
        public List<Ticket> Tickets { get; set; }

        /// <summary>
        /// Талон, к которому привязано окно
        /// </summary>
        public Ticket CurrentTicket { get; set; }
    }
}
