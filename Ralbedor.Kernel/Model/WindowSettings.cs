using System;
using System.Collections.Generic;

namespace Ralbedor.Kernel.Model
{
    /// <summary>
    /// Описывает настройки окна обслуживания
    /// </summary>
    public class WindowSettings
    {
        /// <summary>
        /// Идентификатор окна
        /// </summary>
        public int ID { get; set; }
        /// <summary>
        /// Номер окна
        /// </summary>
        public int Number { get; set; }
        /// <summary>
        /// Идентификатор подразделения, в котором зарегистрировано окно
        /// </summary>
        public int? SectorId { get; set; }
        /// <summary>
        /// Полное наименование подразделения, в котором зарегистрировано окно
        /// </summary>
        public string SectorFullName { get; set; }
        /// <summary>
        /// Имя группы окон
        /// </summary>
        public string GroupName { get; set; }
        /// <summary>
        /// Тип окна
        /// </summary>
        public string TypeName { get; set; }
        /// <summary>
        /// Тип очереди
        /// </summary>
        public WindowQueueType QueueType { get; set; }
        /// <summary>
        /// Зона обслуживания
        /// </summary>
        public string Zone { get; set; }
        /// <summary>
        /// Тайм-аут бездействия окна (в секундах)
        /// </summary>
        public int MaxIdleTime { get; set; }
        /// <summary>
        /// Тайм-аут иожидания потребителей (в секундах)
        /// </summary>
        public int MaxWaitingTime { get; set; }
        /// <summary>
        /// Тайм-аут обслуживания (в секундах)
        /// </summary>
        public int MaxProcessingTime { get; set; }
        /// <summary>
        /// Дата последнего действия оператора
        /// </summary>
        public DateTime LastActionDate { get; set; }
        /// <summary>
        /// Оператор, если никто не привязан к окну - вернется пустая строка
        /// </summary>
        public string CurrentOperator { get; set; }
        /// <summary>
        /// Список причин отказа
        /// </summary>
        public List<TicketRefuseReason> RefuseReasons { get; internal set; }
    }
}
