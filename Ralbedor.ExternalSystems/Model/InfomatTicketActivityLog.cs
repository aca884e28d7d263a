using System;

namespace Ralbedor.ExternalSystems.Model
{
    /// <summary>
    /// Активность талона
    /// </summary>
    public class InfomatTicketActivityLog
    {
        /// <summary>
        /// Дата события
        /// </summary>
        public DateTime ActionDate { get; internal set; }

        /// <summary>
        /// ФИО пациента
        /// </summary>
        public string FIO { get; internal set; }

        /// <summary>
        /// Название места
        /// </summary>
        public string Place { get; internal set; }

        /// <summary>
        /// Код цвета места
        /// </summary>
        public string PlaceColor { get; internal set; }

        /// <summary>
        /// Сектор к которому относится событие
        /// </summary>
        public string Sector { get; internal set; }

        /// <summary>
        /// Название услуги
        /// </summary>
        public string ServiceName { get; internal set; }

        /// <summary>
        /// Название состояния
        /// </summary>
        public string Status { get; internal set; }

        /// <summary>
        /// Номер окна
        /// </summary>
        public string WindowNumber { get; internal set; }
    }
}
