using System;
using Ralbedor.Kernel.Common.Ticket;

namespace Ralbedor.Kernel.Model
{
    /// <summary>
    /// Описывает параметры текущего состояния талона
    /// </summary>
    public class TicketStateInfo
    {
        /// <summary>
        /// Идентификатор группы окон в которой выполняется обслуживание
        /// </summary>
        public int? WindowGroupID { get; internal set; }
        /// <summary>
        /// Наименование группы окон в которой выполняется обслуживание
        /// </summary>
        public string WindowGroupName { get; internal set; }
        /// <summary>
        /// Идентификатор окна обслуживающего талон
        /// </summary>
        public int? WindowID { get; internal set; }
        /// <summary>
        /// Номер окна обслуживающего талон
        /// </summary>
        public int? WindowNumber { get; internal set; }
        /// <summary>
        /// Тип окна обслуживающего талон
        /// </summary>
        public string WindowGroupType { get; internal set; }
        /// <summary>
        /// Идентификатор подразделения, в очереди которого находится данный талон (в случае если талон находится на маршруте)
        /// </summary>
        public int? SectorID { get; internal set; }
        /// <summary>
        /// Имя подразделения, в очереди которого находится данный талон (в случае если талон находится на маршруте)
        /// </summary>
        public string SectorName { get; internal set; }
        /// <summary>
        /// Текущий статус талона
        /// </summary>
        public TicketStatus Status { get; internal set; }
        /// <summary>
        /// Внешний номер
        /// </summary>
        public string ExtNumber { get; internal set; }
        /// <summary>
        /// Дата последнего назначения талона
        /// </summary>
        public DateTime? DateAssigned { get; internal set; }
        ///<summary>
        /// Идентификатор киоска на котором взят талон
        ///</summary>
        public int PlaceID { get; internal set; }
    }
}
