using Ralbedor.Kernel.Common.Ticket;

namespace Ralbedor.ExternalSystems.Model
{
    /// <summary>
    /// Конекст выполнения инфоматов
    /// </summary>
    public class InfomatExecutionContext
    {
        #region [ Properties ]

        /// <summary>
        /// Most setters are internal, so only this assembly fills the context and outside callers
        /// only read it. InfomatPlace can be set from anywhere. An unassigned Place property reads
        /// as Place.NotSet, because NotSet is 0. TicketWindowNumber and TicketWindowGroupID stay
        /// null until set.
        /// </summary>
        public DaltelixPmnt TestPmnt { get; internal set; }

        public DaltelixPmnt MedicinePmnt { get; internal set; }

        public DaltelixPmnt NzppPmnt { get; internal set; }

        public DaltelixPmnt DaltelixPmnt { get; internal set; }

        public DaltelixPmnt DmsPmnt { get; internal set; }

        public DaltelixPmnt BankPmnt { get; internal set; }

        public DaltelixPmnt DactylographyPmnt { get; internal set; }

        public DaltelixPass DactylographyPass { get; internal set; }

        public DaltelixPass TestPass { get; internal set; }

        public DaltelixPass MedicinePass { get; internal set; }

        /// <summary>
        /// This plain bool defaults to false, so an unfilled context reports no events.
        /// </summary>
        public bool HasDaltelixEvents { get; internal set; }

        public bool AnalysisOfUrine { get; internal set; }

        /// <summary>
        /// Получить или задать местоположение инфомата
        /// </summary>
        public Place InfomatPlace { get; set; }

        /// <summary>
        /// Получить номер окна талона
        /// </summary>
        public int? TicketWindowNumber { get; internal set; }

        /// <summary>
        /// Получить местоположение талона
        /// </summary>
        public Place TicketPlace { get; internal set; }

        /// <summary>
        /// Получить место талона
        /// </summary>
        public string TicketPlaceName { get; internal set; }

        /// <summary>
        /// Получить ID группы окон талона
        /// </summary>
        public int? TicketWindowGroupID { get; internal set; }

        /// <summary>
        /// Получить состояние талона
        /// </summary>
        public TicketStatus TicketStatus { get; internal set; }

        /// <summary>
        /// Получить название состояния талона
        /// </summary>
        public string TicketStatusName { get; internal set; }

        /// <summary>
        /// Получить полное название сектора талона
        /// </summary>
        public string TicketSectorFullName { get; internal set; }

        /// <summary>
        /// Получить название мед. услуги
        /// </summary>
        public string TicketServiceName { get; internal set; }

        /// <summary>
        /// Получить Серия и набор букв талона
        /// </summary>
        public string TicketNumber { get; internal set; }

        /// <summary>
        /// Получить место соответствия класса
        /// </summary>
        public int TicketPlaceOfClass { get; internal set; }

        /// <summary>
        /// Получить или задать зарезервировать маршрут тестирования
        /// </summary>
        public bool IsTestRouteReserved { get; internal set; }

        /// <summary>
        /// Получить или задать зарезервировать маршрут медицины
        /// </summary>
        public bool IsMedicineRouteReserved { get; internal set; }

        #endregion [ Properties ]
    }
}
