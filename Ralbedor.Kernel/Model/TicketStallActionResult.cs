using System;
using System.Collections.Generic;

namespace Ralbedor.Kernel.Model
{
    /// <summary>
    /// Результат выдачи талона
    /// </summary>
    public class TicketStallActionResult
    {
        /// <summary>
        /// Идентификатор выданного талона
        /// </summary>
        public long TicketID { get; internal set; }
        /// <summary>
        /// Признак успешного выполнения операции выдачи талона
        /// </summary>
        public bool IsSuccess { get; internal set; }
        /// <summary>
        /// Сообщение, описывающее возникшие ошибки
        /// </summary>
        public string Message { get; internal set; }
        /// <summary>
        /// Номер талона
        /// </summary>
        public string Number { get; internal set; }
        /// <summary>
        /// Дата и время создания талона
        /// </summary>
        public DateTime CreateDate { get; internal set; }
        /// <summary>
        /// Имя услуги
        /// </summary>
        public string ServiceName { get; internal set; }
        /// <summary>
        /// Наименование действия с талоном
        /// </summary>
        public string TicketStallTypeName { get; internal set; }
        /// <summary>
        /// Маршрут услуги
        /// </summary>
        public List<TicketStallRoute> Routes { get; internal set; }
        /// <summary>
        /// резерв
        /// </summary>
        public bool NeedPrintTicket { get; internal set; }
    }
}
