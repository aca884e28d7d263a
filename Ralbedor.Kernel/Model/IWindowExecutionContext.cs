using System;
using Ralbedor.Kernel.Common;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Common.Ticket;

namespace Ralbedor.Kernel.Model
{
    /// <summary>
    /// Контекст выполнения действия на окне
    /// </summary>
    public interface IWindowExecutionContext
    {
        /// <summary>
        /// Идентификатор талона обслуживаемого текущим окном
        /// </summary>
        long? TicketID { get; set; }
        /// <summary>
        /// Идентификатор обслуживаемого на окне талона
        /// </summary>
        long? WindowCurrentTicketID { get; set; }
        /// <summary>
        /// Номер обслуживаемого на окне текущего талона
        /// </summary>
        string TicketNumber { get; set; }
        /// <summary>
        /// Идентификатор окна на котором обслуживается талон
        /// </summary>
        int? TicketWindowID { get; set; }
        /// <summary>
        /// Идентификатор группы окон в которой обслуживается талон
        /// </summary>
        int? TicketWindowGroupID { get; set; }
        /// <summary>
        /// Текущий статус обслуживаемого на окне талона
        /// </summary>
        TicketStatus TicketStatus { get; set; }
        /// <summary>
        /// Идентификатор подразделения, в очереди которого находится данный талон (в случае если талон находится на маршруте)
        /// </summary>
        int? TicketSectorID { get; set; }
        /// <summary>
        /// Создаваемое действие
        /// </summary>
        TicketAction WindowAction { get; set; }
        /// <summary>
        /// Идентификатор окна инициирующего вызов действия
        /// </summary>
        int CallingWindowID { get; set; }
        /// <summary>
        /// Номер окна инициирующего вызов действия
        /// </summary>
        string CallingWindowNumber { get; set; }
        /// <summary>
        /// Идентификатор группы окон к которой принадлежит окно инициирующее вызов действия
        /// </summary>
        int CallingWindowGroupID { get; set; }
        /// <summary>
        /// Идентификатор подразделения к которому принадлежит окно инициирующее вызов действия
        /// </summary>
        int CallingWindowSectorID { get; set; }
        /// <summary>
        /// Идентификатор пользователя сделавшего вход на окно инициирующего вызов действия
        /// </summary>
        int CallingUserID { get; set; }
        /// <summary>
        /// Результат выполнения действия
        /// </summary>
        string Message { get; set; }
        /// <summary>
        /// Признак успешного выполнения действия
        /// </summary>
        bool IsSuccess { get; set; }
        /// <summary>
        /// Признак пустой очереди
        /// </summary>
        bool IsQueueEmpty { get; set; }
        /// <summary>
        /// Тип очереди
        /// </summary>
        WindowQueueType QueueType { get; set; }
        /// <summary>
        /// Порт адреса на который выполняется подключение
        /// </summary>
        int? Port { get; set; }
        /// <summary>
        /// Адрес подключения на сторону монитора
        /// </summary>
        string IpAddress { get; set; }
        /// <summary>
        /// Идентификатор монитора окна вызова
        /// </summary>
        Guid? WindowMonitorSystemID { get; set; }
        /// <summary>
        /// Идентификатор группы окон для выбранной пользователем группы при выполнении операции без выбора пункта обработки
        /// </summary>
        int? ToWindowGroupID { get; set; }
        /// <summary>
        /// Идентификатор подразделения для выбранного пользователем подразделения при выполнении операции без выбора пункта обработки
        /// </summary>
        int? ToSectorID { get; set; }
        /// <summary>
        /// Тип маршрута
        /// </summary>
        ServiceRouteType ServiceRouteType { get; set; }
        /// <summary>
        /// Текущее действие на окне
        /// </summary>
        Guid? WindowSubActionID { get; set; }
        /// <summary>
        /// Наименование услуги
        /// </summary>
        string ServiceName { get; set; }
        /// <summary>
        /// Время обслуживания талона
        /// </summary>
        int ProcessingTime { get; set; }
        /// <summary>
        /// Идентификатор группы услуги к которой привязан текущий сотрудник
        /// </summary>
        int? ServiceGroupID { get; set; }
        /// <summary>
        /// Параметры операции
        /// </summary>
        object ActionParameter { get; set; }
        /// <summary>
        /// Загружает значения из базы данных
        /// </summary>
        void Load(IStoreConnection connection);
        /// <summary>
        /// резервировано - не использовать
        /// </summary>
        bool IsNewAlg { get; set; }
        /// <summary>
        /// резервировано - не использовать
        /// </summary>
        ServiceStage CurrentServiceStage { get; set; }
        /// <summary>
        /// Идентификатор киоска выдачи заявки
        /// </summary>
        int PlaceID { get; set; }
        /// <summary>
        /// Идентификатор услуги
        /// </summary>
        int TicketServiceID { get; set; }
        /// <summary>
        /// Время бездействия окна
        /// </summary>
        int MaxIdleTime { get; set; }
        /// <summary>
        /// Максимальное время нахождения на окне в ожидании клиента
        /// </summary>
        int MaxWaitingTime { get; set; }
        /// <summary>
        /// Максимальное время обработки заявки
        /// </summary>
        int MaxProcessingTime { get; set; }
    }
}
