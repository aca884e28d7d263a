using System;
using System.Collections.Generic;
using System.Data;
using Ralbedor.Kernel.Common;
using Ralbedor.Kernel.Common.Ticket;
using Ralbedor.Kernel.Common.Data;

namespace Ralbedor.Kernel.Model
{
    /// <summary>
    /// Контекст выдачи талонов
    /// </summary>
    public class TicketStallExecutionContext : ITicketStallExecutionContext
    {
        /// <summary>
        /// Наименование очереди
        /// </summary>
        private string _queueName;
        /// <summary>
        /// Префикс номера талонов (зарезервировано - не использовать)
        /// </summary>
        private string _queuePrefix;
        /// <summary>
        /// Минимальное значение номера талона (зарезервировано - не использовать)
        /// </summary>
        private int _startValue;
        /// <summary>
        /// Максимальное значение номера талона (зарезервировано - не использовать)
        /// </summary>
        private int _endValue;
        /// <summary>
        /// Идентификатор очереди (зарезервировано - не использовать)
        /// </summary>
        private int _queueID;
        /// <summary>
        /// Время следующего обнуления счетчика
        /// </summary>
        private DateTime _nextResetTime;
        /// <summary>
        /// Идентификатор киоска талона
        /// </summary>
        public int TicketStallID { get; set; }
        /// <summary>
        /// Иддентификатор услуги
        /// </summary>
        public int ServiceID { get; set; }
        /// <summary>
        /// Наименование услуги
        /// </summary>
        public string ServiceName { get; set; }
        /// <summary>
        /// Идентификатор рестораций
        /// </summary>
        public int? ServiceStageID { get; set; }
        /// <summary>
        /// Идентификатор услуги
        /// </summary>
        public Guid? ExtServiceSystemID { get; set; }
        /// <summary>
        /// Идентификатор услуги
        /// </summary>
        public Guid ServiceSystemID { get; set; }
        /// <summary>
        /// Признак успешности выполнения операции проверки валидности действия
        /// </summary>
        public bool IsSuccess { get; set; }
        /// <summary>
        /// Сообщение
        /// </summary>
        public string ResultMessage { get; set; }
        /// <summary>
        /// Идентификатор группы окон обслуживающих услугу
        /// </summary>
        public int WindowGroupID { get; set; }
        /// <summary>
        /// Тип группы окон
        /// </summary>
        public string WindowGroupType { get; set; }
        /// <summary>
        /// Идентификатор кистока, создавшего заявку
        /// </summary>
        public int PlaceID { get; set; }
        /// <summary>
        /// Наименование действия выполняемого на киоске
        /// </summary>
        public string TicketStallTypeName { get; set; }
        /// <summary>
        /// Идентификатор созданной заявки
        /// </summary>
        public long TicketID { get; set; }
        /// <summary>
        /// Строка предоставленная внешней системой о входящих параметрах услуги
        /// </summary>
        public string EntityID { get; set; }
        /// <summary>
        /// Номер талона
        /// </summary>
        public string TicketNumber { get; set; }
        /// <summary>
        /// Наименование группы окон
        /// </summary>
        public string WindowGroupName { get; set; }
        /// <summary>
        /// Дата воздания талона
        /// </summary>
        public DateTime CreateDate { get; set; }
        /// <summary>
        /// Маршрт
        /// </summary>
        public List<TicketStallRoute> Routes { get; set; }

        /// <summary>
        /// Filled by Load from ServiceRouteTypeID, cast directly to the enum.
        /// </summary>
        public ServiceRouteType ServiceRouteType { get; set; }
        /// <summary>
        /// Filled by Load from the IsExtended column.
        /// </summary>
        public bool IsServiceExtended { get; set; }

        /// <summary>
        /// Генерирует следующий номер
        /// </summary>
        public void GenerateNextNumber(IStoreConnection connection)
        {
            // _queueName is set only by Load, so Load must run before this method is called.
            if (_queueName == null)
            {
                throw new InvalidOperationException("Данный метод нельзя вызывать если выполняемому действия не назначено название очереди");
            }
            int value = 0;
            // Each queue has its own sequence in schema tic, so numbering is independent per
            // queue.
            using (IDbCommand numberCommand = connection.NextCommand(String.Format("SELECT NEXT VALUE FOR tic.{0} AS Value ", _queueName)))
            {
                numberCommand.CommandType = CommandType.Text;
                using (IDataReader numberReader = numberCommand.ExecuteReader())
                {
                    numberReader.Read();
                    // The sequence value is read as long and cast to int, which assumes the value
                    // stays within int range.
                    value = (int)numberReader.GetValue<long>("Value");
                }
            }
            TicketNumber = value.ToString();

            // With a prefix, the number is padded to 3 digits: prefix "A" and value 7 give "A007".
            // Without one, it is padded to 4 digits: "0007". Longer values are never cut, so 12345
            // stays "12345".
            if (_queuePrefix != null)
            {
                TicketNumber = _queuePrefix + TicketNumber.PadLeft(3, '0');
            }
            else
            {
                TicketNumber = TicketNumber.PadLeft(4, '0');
            }
        }

        /// <summary>
        /// Загружает параметры из базы данных
        /// </summary>
        /// <param name="connection"></param>
        public void Load(IStoreConnection connection)
        {
            // The settings read, the reset-date update and the sequence restart run in one
            // transaction, and they are committed together at the end.
            connection.BeginTransaction();
            // The reset check uses the database's clock, not the local one, so all callers compare
            // against the same time.
            DateTime DBTime;
            using (IDbCommand command = connection.NextCommand("tic.TicketStallExecutionContext_Load"))
            {
                SqlCommandHelper.AddParameter(command, "TicketStallID", SqlDbType.Int, TicketStallID);
                SqlCommandHelper.AddParameter(command, "ServiceID", SqlDbType.Int, ServiceID);
                using (IDataReader reader = command.ExecuteReader())
                {
                    // The procedure returns two result sets. The first holds the stall name and
                    // the second holds the service and queue settings. An empty set in either one
                    // stops Load with an exception.
                    if (!reader.Read())
                    {
                        throw new Exception(String.Format("киоск с таким идентификатором и идентификатором действия в БД не найден. ticketStallID={0} serviceID={1}", TicketStallID, ServiceID));
                    }
                    TicketStallTypeName = reader.GetValue<string>("Name");

                    reader.NextResult();
                    if (!reader.Read())
                    {
                        throw new Exception(String.Format("Услуга с указанным идентификатором не найдена - {0}", ServiceID));
                    }
                    ServiceSystemID = reader.GetValue<Guid>("TicketStallActionID");
                    ExtServiceSystemID = reader.GetValue<Guid?>("ExtTicketStallActionID");
                    WindowGroupID = reader.GetValue<int>("WindowGroupID");
                    WindowGroupName = reader.GetValue<string>("WindowGroupName");
                    WindowGroupType = reader.GetValue<string>("WindowGroupType");
                    IsServiceExtended = reader.GetValue<bool>("IsExtended");
                    ServiceName = reader.GetValue<string>("ServiceName");
                    PlaceID = reader.GetValue<int>("PlaceID");
                    _nextResetTime = reader.GetValue<DateTime>("NextResetTime");
                    DBTime = reader.GetValue<DateTime>("CurrentTime");
                    _queueID = reader.GetValue<int>("QueueID");
                    _queueName = reader.GetValue<string>("QueueName");
                    _queuePrefix = reader.GetValue<string>("QueuePrefix");
                    _startValue = reader.GetValue<int>("StartValue");
                    _endValue = reader.GetValue<int>("EndValue");
                    ServiceRouteType = (ServiceRouteType)reader.GetValue<int>("ServiceRouteTypeID");
                }
            }
            // && stops _updateDate from running unless the reset time has been reached. The
            // sequence is restarted only when the update also reports a non-null Result.
            if (_nextResetTime <= DBTime && _updateDate(connection))
            {
                // After the restart, the next generated number is StartValue. For example,
                // StartValue 1 with no prefix yields "0001".
                using (IDbCommand command = connection.NextCommand(String.Format("ALTER SEQUENCE tic.{0} RESTART WITH {1}", _queueName, _startValue)))
                {
                    command.CommandType = CommandType.Text;
                    command.ExecuteNonQuery();
                }
            }
            connection.CommitTransaction();
        }

        /// <summary>
        /// Обновляет в БД дату следующего обнуления счетчика
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        private bool _updateDate(IStoreConnection connection)
        {
            // Sends the current reset time for the queue to tic.TicketStall_UpdateDate.
            using (IDbCommand command = connection.NextCommand("tic.TicketStall_UpdateDate"))
            {
                SqlCommandHelper.AddParameter(command, "@QueueID", SqlDbType.Int, _queueID);
                SqlCommandHelper.AddParameter(command, "@NextResetTime", SqlDbType.DateTime, _nextResetTime);
                using (IDataReader reader = command.ExecuteReader())
                {
                    reader.Read();

                    // true only if the first row's Result column is non-null. Load skips the
                    // sequence restart when it is null.
                    return reader.GetValue<int?>("Result").HasValue;
                }
            }
        }
    }
}
