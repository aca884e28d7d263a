using System.Collections.Generic;

namespace Ralbedor.ExternalSystems.Model
{
    /// <summary>
    /// Описывает информацию талона, запрос из инфомата
    /// </summary>
    public class InfomatTicketInfo
    {
        /// <summary>
        /// Получить или задать тип местоположения
        /// </summary>
        public Place PlaceEnum { get; set; }

        /// <summary>
        /// Название места
        /// </summary>
        public string Place { get; set; }

        /// <summary>
        /// Код цвета места
        /// </summary>
        public string PlaceColor { get; set; }

        /// <summary>
        /// Сектор
        /// </summary>
        public string Sector { get; set; }

        /// <summary>
        /// Вид услуги
        /// </summary>
        public string Service { get; set; }

        /// <summary>
        /// Состояние
        /// </summary>
        public string State { get; set; }

        /// <summary>
        /// Стадия
        /// </summary>
        public string Stage { get; set; }
        
        /// <summary>
        /// Номер окна
        /// </summary>
        public string WindowNumber { get; set; }

        public bool IsActive { get; set; }

        /// <summary>
        /// These payment and pass states have internal setters, so only this assembly can set them.
        /// Unlike TicketInfo, no defaults are assigned here, so each holds its enum's zero value
        /// until it is set.
        /// </summary>
        public DaltelixPmnt TestPmnt { get; internal set; }   //Степень оплаты мед. услуг для тестов

        public DaltelixPmnt MedicinePmnt { get; internal set; } //Степень оплаты мед. услуг для инспекторов

        public DaltelixPmnt NzppPmnt { get; internal set; }   // Степень оплаты для НЗПП.

        public DaltelixPmnt DaltelixPmnt { get; internal set; }  // Степень оплаты услуг если НЗПП оказаны

        public DaltelixPmnt DmsPmnt { get; internal set; }   // Степень оплаты услуг ДМС

        public DaltelixPass DactylographyPass { get; internal set; }

        public DaltelixPass TestPass { get; internal set; }

        public DaltelixPass MedicinePass { get; internal set; }

        public bool HasDALTELIXEvents { get; internal set; }

        /// <summary>
        /// История активностей по талонам
        /// </summary>
        public IList<InfomatTicketActivityLog> History{get; private set;}
        
        /// <summary>
        /// Номер талона
        /// </summary>
        public string Number {get; internal set;}

        /// <summary>
        /// Инициализация класса <see cref="InfomatTicketInfo"/> class.
        /// </summary>
        public InfomatTicketInfo()
        {
            // History is created empty and its setter is private, so it is never null. Outside
            // code can add to it but cannot replace it.
            History = new List<InfomatTicketActivityLog>();
        }
    }
}
