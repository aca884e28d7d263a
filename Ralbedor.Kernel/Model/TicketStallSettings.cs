using System.Collections.Generic;

namespace Ralbedor.Kernel.Model
{
    /// <summary>
    /// Описывает настройки киоска выдачи талонов
    /// </summary>
    public class TicketStallSettings
    {
        /// <summary>
        /// Наименование группы окон, обслуживающих талон
        /// </summary>
        public string TicketGroupName { get; internal set; }
        /// <summary>
        /// Список доступных действий для киоска
        /// </summary>
        public List<ActionInfo> AllowedActions { get; private set; }
        /// <summary>
        /// Таймаут закрытия окна киоска в секундах. 
        /// </summary>
        /// <remarks>если задано равным 0 - то окно закрыто не будет</remarks>
        public int WindowCloseTimeout { get; set; }
        /// <summary>
        /// Таймаут бездействия. Любое действия пользователя прерывает таймер и он запускается заново.
        /// </summary>
        /// <remarks>0 - таймер не работает</remarks>
        public int IdleTimeout { get; set; }
        /// <summary>
        /// Имя представления для стороны киоска
        /// </summary>
        public string ViewName { get; set; }

        public TicketStallSettings()
        {
            // AllowedActions has a private setter and is created here, so it is never null and
            // callers fill this list rather than replace it. Both timeouts start at 0, which their
            // remarks say turns them off.
            AllowedActions = new List<ActionInfo>();
        }
    }
}
