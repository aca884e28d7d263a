using System;

namespace Ralbedor.Kernel.Model
{
    /// <summary>
    /// Результат выполнения действия на окне
    /// </summary>
    public class WindowActionResult
    {
        /// <summary>
        /// Идентификатор обсуживаемого талона
        /// </summary>
        public long TicketID { get; set; }
        /// <summary>
        /// Номер обсуживаемого талона
        /// </summary>
        public string Number { get; set; }
        /// <summary>
        /// Признак успешного выполнения операции
        /// </summary>
        public bool IsSuccess { get; set; }
        /// <summary>
        /// Сообщение, описывающее возникшие ошибки
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// Наименование услуги
        /// </summary>
        public string ServiceName { get; set; }
        /// <summary>
        /// Признак пустой очереди
        /// </summary>
        public bool IsQueueEmpty { get; set; }
        /// <summary>
        /// Имя хоста компьютера, с которого выполняется действие
        /// </summary>
        internal string IpAddress { get; set; }
        /// <summary>
        /// Идентификатор монитора окна
        /// </summary>
        internal Guid? WindowMonitorSystemID { get; set; }
        /// <summary>
        /// Порт, осуществляющий подключение на сторону монитора
        /// </summary>
        internal int? Port { get; set; }
        /// <summary>
        /// Номер вызывающего окна
        /// </summary>
        internal string CallingWindowNumber { get; set; }
        /// <summary>
        /// Идентификатор подразделения, которому принадлежит окно
        /// </summary>
        internal int? SectorID { get; set; }
        /// <summary>
        /// Тип отображения окна
        /// </summary>
        internal WindowShowMode ShowMode { get; set; }
    }

}
