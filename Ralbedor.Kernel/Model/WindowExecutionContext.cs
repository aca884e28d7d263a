using System;
using Ralbedor.Kernel.Common;
using Ralbedor.Kernel.Common.Ticket;
using System.Data;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Exceptions;

namespace Ralbedor.Kernel.Model
{
    /// <summary>
    /// Контекст уровня сеанса выполнения действия на окне
    /// </summary>
    public class WindowExecutionContext : IWindowExecutionContext
    {
        /// <summary>
        /// Идентификатор текущего обслуживаемого талона
        /// </summary>
        public long? TicketID { get; set; }
        /// <summary>
        /// Идентификатор обслуживаемого на окне талона
        /// </summary>
        public long? WindowCurrentTicketID { get; set; }

        /// <summary>
        /// Номер текущего обслуживаемого талона
        /// </summary>
        public string TicketNumber { get; set; }
        /// <summary>
        /// Идентификатор окна на котором обслуживается текущий талон (только для точек обслуживания)
        /// </summary>
        public int? TicketWindowID { get; set; }
        /// <summary>
        /// Идентификатор группы окон в которой обслуживается текущий талон
        /// </summary>
        public int? TicketWindowGroupID { get; set; }
        /// <summary>
        /// Статус обслуживаемого текущим окном талона
        /// </summary>
        public TicketStatus TicketStatus { get; set; }
        /// <summary>
        ///Текущее действие окна
        /// </summary>
        public TicketAction WindowAction { get; set; }
        /// <summary>
        /// Идентификатор окна, инициирующего действия
        /// </summary>
        public int CallingWindowID { get; set; }
        /// <summary>
        /// Номер окна, инициирующего действия
        /// </summary>
        public string CallingWindowNumber { get; set; }
        /// <summary>
        /// Идентификатор группы окон, которой принадлежит окно, инициирующее действия
        /// </summary>
        public int CallingWindowGroupID { get; set; }
        /// <summary>
        /// Идентификатор подразделения, в котором зарегистрировано окно, инициирующеее действия
        /// </summary>
        public int CallingWindowSectorID { get; set; }
        /// <summary>
        /// Идентификатор пользователя, выполнившего вход в систему
        /// </summary>
        public int CallingUserID { get; set; }
        /// <summary>
        /// Результаты выполнения действия
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// Признак успешногошного выполнения действия
        /// </summary>
        public bool IsSuccess { get; set; }
        /// <summary>
        /// Признак пустой очереди
        /// </summary>
        public bool IsQueueEmpty { get; set; }
        /// <summary>
        /// Тип очереди
        /// </summary>
        public WindowQueueType QueueType { get; set; }
        /// <summary>
        /// Порт подключения на сторону монитора
        /// </summary>
        public int? Port { get; set; }
        /// <summary>
        /// Адрес подключения на сторону монитора
        /// </summary>
        public string IpAddress { get; set; }
        /// <summary>
        /// Идентификатор монитора окна вызова
        /// </summary>
        public Guid? WindowMonitorSystemID { get; set; }
        /// <summary>
        /// Идентификатор окна, на которое следует перенаправить обслуживание
        /// </summary>
        public int? ToWindowGroupID { get; set; }
        /// <summary>
        /// Идентификатор подразделения, на которое следует перенаправить обслуживание
        /// </summary>
        public int? ToSectorID { get; set; }
        /// <summary>
        /// Тип маршрута, если действие переводит заявку на маршрут
        /// </summary>
        public ServiceRouteType ServiceRouteType { get; set; }
        /// <summary>
        /// Тип отображения окна на мониторе
        /// </summary>
        public WindowShowMode ShowMode { get; set; }
        /// <summary>
        /// Текущее действие, выполняемое на окне
        /// </summary>
        public Guid? WindowSubActionID { get; set; }
        /// <summary>
        /// Наименование услуги текущего талона
        /// </summary>
        public string ServiceName { get; set; }
        /// <summary>
        /// Время выполнения действия
        /// </summary>
        public int ProcessingTime { get; set; }
        /// <summary>
        /// Идентификатор группы услуги в которой закреплен текущий сотрудник (для алгоритмов рестораций обязательно равно null)
        /// </summary>
        int? IWindowExecutionContext.ServiceGroupID { get; set; }
        /// <summary>
        /// Загружает параметры к базы данных
        /// </summary>
        public void Load(IStoreConnection connection)
        {
            // Загружаем из БД
            using (IDbCommand command = connection.NextCommand("tic.WindowExecutionContext_Load"))
            {
                // TicketID may be null when no ticket is involved. In that case only the first
                // result set is used.
                SqlCommandHelper.AddParameter(command, "@TicketID", SqlDbType.BigInt, TicketID);
                SqlCommandHelper.AddParameter(command, "@WindowID", SqlDbType.Int, CallingWindowID);
                SqlCommandHelper.AddParameter(command, "@WindowActionID", SqlDbType.Int, (int)WindowAction);
                using (IDataReader reader = command.ExecuteReader())
                {
                    // No row means the action is not bound to this window.
                    if (!reader.Read())
                    {
                        throw new Exception("Указанное действие не привязано к указанному окну");
                    }
                    // The window must have a logged-in user, and that user must be CallingUserID.
                    // Otherwise a WindowException is thrown.
                    int? userID = reader.GetValue<int?>("UserID");
                    if (userID == null)
                    {
                        throw new WindowException(WindowException.WINDOW_NOT_LOGIN);
                    }
                    if (userID != CallingUserID)
                    {
                        throw new WindowException(WindowException.WINDOW_AND_ACTION_HAVE_DIFFERENT_LOGIN, userID, CallingUserID);
                    }

                    WindowSubActionID = reader.GetValue<Guid?>("WindowSubActionID");
                    QueueType = (WindowQueueType)reader.GetValue<int>("QueueType");
                    WindowMonitorSystemID = reader.GetValue<Guid?>("WindowMonitorSystemID");
                    IpAddress = reader.GetValue<string>("IP");
                    Port = reader.GetValue<int?>("Port");
                    ShowMode = (WindowShowMode)reader.GetValue<int>("WindowShowModeID");
                    WindowCurrentTicketID = reader.GetValue<long?>("CurrentTicketID");
                    // These window-level limits may be replaced below by the current stage's
                    // limits when IsNewAlg is set.
                    MaxIdleTime = reader.GetValue<int>("MaxIdleTime");
                    MaxWaitingTime = reader.GetValue<int>("MaxWaitingTime");
                    MaxProcessingTime = reader.GetValue<int>("MaxProcessingTime");
                    // Elapsed seconds between LastActivity and the server time, both taken from
                    // the database. For example, 10:00:00 to 10:02:30 gives 150. The cast drops
                    // fractional seconds.
                    ProcessingTime = (int)reader.GetValue<DateTime>("CurrentServerDate").Subtract(reader.GetValue<DateTime>("LastActivity")).TotalSeconds;
                    CallingWindowGroupID = reader.GetValue<int>("WindowGroupID");
                    CallingWindowSectorID = reader.GetValue<int>("SectorID");
                    IsNewAlg = reader.GetValue<bool>("IsNewAlg");
                    ((IWindowExecutionContext)this).ServiceGroupID = reader.GetValue<int?>("ServiceGroupID");
                    // This check runs before the ticket result set is read. TicketWindowGroupID
                    // here is whatever the caller set before Load; it is overwritten below.
                    if (TicketID != null)
                    {
                        // Same column as CallingWindowGroupID. The ticket must belong to the
                        // calling window's group when a group is already set.
                        int windowGroupID = reader.GetValue<int>("WindowGroupID");
                        if (TicketWindowGroupID != null)
                        {
                            if (windowGroupID != TicketWindowGroupID.Value)
                            {
                                throw new Exception(String.Format("Талон {0} уже обслужен по данной услуге", TicketNumber));
                            }
                        }
                    }

                    // Pads the window number to two digits, e.g. 5 gives "05" while 123 stays
                    // "123".
                    CallingWindowNumber = reader.GetValue<int>("Number").ToString().PadLeft(2, '0');
                    // The second result set is read only when a ticket is given. Its fields keep
                    // their prior values otherwise.
                    if (TicketID != null)
                    {
                        reader.NextResult();
                        if (!reader.Read())
                        {
                            throw new Exception("Талон с указанным идентификатором не найден");
                        }
                        TicketNumber = reader.GetValue<string>("Number");
                        TicketWindowID = reader.GetValue<int?>("WindowID");
                        TicketWindowGroupID = reader.GetValue<int?>("WindowGroupID");
                        TicketStatus = (TicketStatus)reader.GetValue<int>("StateID");
                        ServiceName = reader.GetValue<string>("ServiceName");
                        ToWindowGroupID = reader.GetValue<int?>("ToWindowGroupID");
                        ToSectorID = reader.GetValue<int?>("ToSectorID");
                        ServiceRouteType = (ServiceRouteType)reader.GetValue<int>("ServiceRouteTypeID");
                        TicketTimeProcessing = reader.GetValue<int>("TimeProcessing");
                        TicketSectorID = reader.GetValue<int?>("SectorID");
                        TicketServiceID = reader.GetValue<int>("ServiceID");
                        PlaceID = reader.GetValue<int>("PlaceID");
                        // Must follow the reads above. The stage's limits replace the window-level
                        // MaxProcessingTime and MaxWaitingTime loaded from the first result set.
                        if (IsNewAlg)
                        {
                            CurrentServiceStage = new ServiceStage
                            {
                                ID = reader.GetValue<int>("ServiceStageID"),
                                Name = reader.GetValue<string>("ServiceStageName"),
                                CompletationType = (ServiceStageCompletationType)reader.GetValue<int>("ServiceStageCompletationTypeID"),
                                MaxWaitingTime = reader.GetValue<int>("MaxWaitingTime"),
                                MaxExecutingTime = reader.GetValue<int>("MaxExecutingTime")
                            };
                            MaxProcessingTime = CurrentServiceStage.MaxExecutingTime;
                            MaxWaitingTime = CurrentServiceStage.MaxWaitingTime;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Set from the first result set, and it decides whether CurrentServiceStage is built from
        /// the second.
        /// </summary>
        public bool IsNewAlg { get; set; }
        public ServiceStage CurrentServiceStage { get; set; }
        public int PlaceID { get; set; }
        public int? TicketSectorID { get; set; }
        public int TicketServiceID { get; set; }
        /// <summary>
        /// Время отслеживания бездействия окна
        /// </summary>
        public int MaxIdleTime { get; set; }
        /// <summary>
        /// Время отслеживания нахождения талона в ожидании
        /// </summary>
        public int MaxWaitingTime { get; set; }
        /// <summary>
        /// Время отслеживания обслуживания талона
        /// </summary>
        public int MaxProcessingTime { get; set; }
        /// <summary>
        /// Грузим в эту переменную время обработки заявки для сохранения зафикисированного времени обработки
        /// </summary>
        internal int TicketTimeProcessing { get; set; }
        /// <summary>
        /// Параметр действия
        /// </summary>
        public object ActionParameter { get; set; }
    }
}
