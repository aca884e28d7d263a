using System.Collections.Generic;

namespace Ralbedor.Kernel.Model
{
    /// <summary>
    /// Описывает мониторы сотрудника
    /// </summary>
    public class WindowGroupMonitorInfo
    {
        /// <summary>
        /// Зарезервировано - не использовать 
        /// </summary>
        internal string ID { get; set; }
        /// <summary>
        /// Идентификатор подразделения обслуживающего сотрудника
        /// </summary>
        public int SectorID { get; set; }
        /// <summary>
        /// Полное наименование подразделения обслуживающего сотрудника
        /// </summary>
        public string SectorFullName { get; set; }
        /// <summary>
        /// Краткое наименование подразделения обслуживающего сотрудника
        /// </summary>
        public string SectorFirstName { get; set; }
        /// <summary>
        /// Наименование подразделение обслуживающего сотрудника
        /// </summary>
        public string SectorLastName { get; set; }
        /// <summary>
        /// Зарезервировано - не использовать
        /// </summary>
        internal int? WindowID { get; set; }
        /// <summary>
        /// Номер окна, который связан с сотрудником 
        /// </summary>
        public int? WindowNumber { get; set; }
        /// <summary>
        /// Наименование площадки обслуживания
        /// </summary>
        public string PlaceName { get; set; }
        /// <summary>
        /// ИД изствта обслуживания
        /// </summary>
        internal int PlaceID { get; set; }
        /// <summary>
        /// ИД Типа монитора
        /// </summary>
        internal int MonitorTypeID { get; set; }
        /// <summary>
        /// Тип монитора
        /// </summary>
        public WindowGroupMonitorType DisplayType { get; internal set; }
        /// <summary>
        /// Код монитора
        /// </summary>
        public string Code { get; internal set; }
        /// <summary>
        /// Список атрибутов для подбора информации на мониторах
        /// </summary>
        public List<QueueAttribute> Attributes { get; set; }
    }
}
