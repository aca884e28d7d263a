using System;

namespace Ralbedor.ExternalSystems.Model
{
    /// <summary>
    /// История передвижения талона по очередям.
    /// </summary>
    public class TicketPlaceHistory
    {
        /// <summary>
        /// Очередь, которую проходил талон.
        /// </summary>
        public Place Place { get; internal set; }

        /// <summary>
        /// Дата вступления талона в очередь.
        /// </summary>
        public DateTime EnterDate { get; internal set; }

        /// <summary>
        /// Дата выхода талона из очереди.
        /// </summary>
        public DateTime? ExitDate { get; internal set; }

        /// <summary>
        /// Дата начала выполнения услуги мед. ком.
        /// </summary>
        public DateTime? ServiceStarted { get; internal set; }

        /// <summary>
        /// Дата завершения выполнения услуги мед. ком.
        /// </summary>
        public DateTime? ServiceCompleted { get; internal set; }
    }
}
