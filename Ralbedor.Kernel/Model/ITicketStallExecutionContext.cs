using System;
using System.Collections.Generic;
using Ralbedor.Kernel.Common;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Common.Ticket;

namespace Ralbedor.Kernel.Model
{
    /// <summary>
    /// Интерфейс описывает контекст выполнения действия создания заявки
    /// </summary>
    public interface ITicketStallExecutionContext
    {
        /// <summary>
        /// Идентификатор киоска
        /// </summary>
        int TicketStallID { get; set; }
        /// <summary>
        /// Идентификатор услуги
        /// </summary>
        int ServiceID { get; set; }
        /// <summary>
        /// Идентификатор ректорации услуги
        /// </summary>
        int? ServiceStageID { get; set; }
        /// <summary>
        /// Системный идентификатор услуги
        /// </summary>
        Guid ServiceSystemID { get; set; }
        /// <summary>
        /// Внешний системный идентификатор услуги
        /// </summary>
        Guid? ExtServiceSystemID { get; set; }
        /// <summary>
        /// Признак успешности выполнения 
        /// </summary>
        bool IsSuccess { get; set; }
        /// <summary>
        /// Результат выполнения сообщения
        /// </summary>
        string ResultMessage { get; set; }
        /// <summary>
        /// Идентификатор группы окон
        /// </summary>
        /// <remarks>Заполняется с помощью нижнего уровня данными о группе окон обсуживающих друг друга в выполнении услуги</remarks>
        int WindowGroupID { get; set; }
        /// <summary>
        /// Идентификатор площадки обслуживания
        /// </summary>
        int PlaceID { get; set; }
        /// <summary>
        /// Идентификатор созданной заявки
        /// </summary>
        long TicketID { get; set; }
        /// <summary>
        /// Идентификатор сущности заявки из внешних систем
        /// </summary>
        string EntityID { get; set; }
        /// <summary>
        /// Номер талона, получается при выполнении GenerateNextNumber
        /// </summary>
        string TicketNumber { get; set; }
        /// <summary>
        /// Наименование группы окон
        /// </summary>
        string WindowGroupName { get; set; }
        /// <summary>
        /// Тип групп окон
        /// </summary>
        string WindowGroupType { get; set; }
        /// <summary>
        /// Дата время создания талона
        /// </summary>
        DateTime CreateDate { get; set; }
        /// <summary>
        /// Список маршрутов для услуги
        /// </summary>
        List<TicketStallRoute> Routes { get; set; }
        /// <summary>
        /// Тип маршрута услуги
        /// </summary>
        ServiceRouteType ServiceRouteType { get; set; }
        /// <summary>
        /// Признак абстрактой услуги
        /// </summary>
        bool IsServiceExtended { get; set; }
        /// <summary>
        /// Загружает параметры
        /// </summary>
        void Load(IStoreConnection connection);
        /// <summary>
        /// Генерирует следующий номер заявки на счетчике
        /// </summary>
        void GenerateNextNumber(IStoreConnection connection);
    }
}
