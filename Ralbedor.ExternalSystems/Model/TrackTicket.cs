using System;

namespace Ralbedor.ExternalSystems.Model
{
    /// <summary>
    /// Описывает отслеживаемый талон
    /// </summary>
    public class TrackTicket
    {
        /// <summary>
        /// Получить или задать ID талона
        /// </summary>
        public long TicketID { get; set; }

        /// <summary>
        /// Number and Flags are plain strings; no format is checked here.
        /// </summary>
        public string Number { get; set; }

        public string Flags { get; set; }
    }
}
