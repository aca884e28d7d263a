using Ralbedor.Kernel.Common.Ticket;

namespace Ralbedor.ExternalSystems.Model
{
    /// <summary>
    /// Талон медкомиссии
    /// </summary>
    public class TicketInfo
    {
        /// <summary>
        /// ID талона
        /// </summary>
        public long TicketID { get; internal set; }

        /// <summary>
        /// ID вида медицинской услуги
        /// </summary>
        public int ServiceID { get; internal set; }

        /// <summary>
        /// ID группы окна
        /// </summary>
        public int WindowGroupID { get; internal set; }

        /// <summary>
        /// ID окна
        /// </summary>
        public int WindowID { get; internal set; }

        /// <summary>
        /// Состояние талона
        /// </summary>
        public TicketStatus Status { get; internal set; }

        /// <summary>
        /// Defaults to false; the constructor does not set it.
        /// </summary>
        public bool HasRoutes { get; internal set; } // Были ли назначены Маршуруты пациенту

        public DaltelixPmnt TestPmnt { get; internal set; }   //Порядок проверки оплаты для тестов

        public DaltelixPmnt MedicinePmnt { get; internal set; } //Порядок проверки оплаты для инспекторов

        public DaltelixPmnt NzppPmnt { get; internal set; }   //Порядок проверки оплаты услуг НЗПП

        /// <summary>
        /// Порядок проверки оплаты для окна.
        /// Окно МКК
        /// </summary>
        public DaltelixPmnt DaltelixPmnt { get; internal set; }

        /// <summary>
        /// Порядок проверки оплаты услуг ДМС
        /// </summary>
        public DaltelixPmnt DmsPmnt { get; internal set; }

        /// <summary>
        /// Порядок проверки оплаты дактилоскопии
        /// </summary>
        public DaltelixPmnt DactylographyPmnt { get; internal set; }
        /// <summary>
        /// Порядок проверки оплаты банка
        /// </summary>
        public DaltelixPmnt BankPmnt { get; internal set; }
 
        /// <summary>
        /// Состояние прохождения дактилоскопии
        /// </summary>
        public DaltelixPass DactylographyPass { get; internal set; }

        public DaltelixPass TestPass { get; internal set; }

        public DaltelixPass MedicinePass { get; internal set; }

        /// <summary>
        /// Создание талона
        /// </summary>
        public TicketInfo()
        {
            // Every payment check starts as Noneed and every pass as Waiting. A field that is
            // never assigned later keeps this value rather than its enum's zero value.
            // InfomatTicketInfo applies no such defaults.
            TestPmnt = DaltelixPmnt.Noneed;
            MedicinePmnt = DaltelixPmnt.Noneed;
            NzppPmnt = DaltelixPmnt.Noneed;
            DmsPmnt = DaltelixPmnt.Noneed;
            DactylographyPmnt = DaltelixPmnt.Noneed;
            BankPmnt = DaltelixPmnt.Noneed;
            DaltelixPmnt = DaltelixPmnt.Noneed;
            // Pass states get a different default from the payment checks above. Keep that in mind
            // when adding a new pass field.
            DactylographyPass = DaltelixPass.Waiting;
            TestPass = DaltelixPass.Waiting;
            MedicinePass = DaltelixPass.Waiting;
        }
    }
}
