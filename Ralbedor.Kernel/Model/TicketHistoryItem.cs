using System;

namespace Ralbedor.Kernel.Model
{
    /// <summary>
    /// Класс описывает историю талона
    /// </summary>
    public class TicketHistoryItem
    {
        /// <summary>
        /// Дата и время выполнения действия
        /// </summary>
        public DateTime ActionDate { get; internal set; }
        /// <summary>
        /// Наименование действия
        /// </summary>
        public string ActionName { get; internal set; }
        /// <summary>
        /// Наименование киоска (null - для действий выполняемых не на киоске)
        /// </summary>
        public string PlaceName { get; internal set; }

        /// <summary>
        /// Наименование подразделения талона в момент выполнения действия
        /// </summary>
        public string SectorFullName { get; internal set; }
        /// <summary>
        /// Номер окна для случаев если действие выполнялось на окне
        /// </summary>
        public int? WindowNumber { get; internal set; }
        /// <summary>
        /// Тип окна для случае, если действие выполнялось на окне
        /// </summary>
        public string WindowType { get; internal set; }
        /// <summary>
        /// Источник последнего действия (Окно или киоск)
        /// </summary>
        public string Source { get; internal set; }
        /// <summary>
        /// Наименование услуги
        /// </summary>
        public string ServiceName { get; internal set; }
        /// <summary>
        /// Причина отказа
        /// </summary>
        public string RefuseReason { get; internal set; }
        /// <summary>
        /// Комментарий к действию (выдается только для не стандартных действий киоска)
        /// </summary>
        public string ActionComment { get; internal set; }
    }
}
