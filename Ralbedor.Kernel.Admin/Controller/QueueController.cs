/*
 * Manages queues, each backed by a database sequence whose name is the queue name and whose range
 * runs from StartValue to EndValue. Save checks the input, then inside a transaction creates the
 * sequence, or renames and alters it, before writing the queue row. Delete drops the sequence
 * before removing the row, so row and sequence change within the same transaction. Both write
 * paths reload the stored queue through Load and keep its JSON as the change log snapshot passed
 * to CommonData.
 */
using Ralbedor.Kernel.Admin.Data;
using Ralbedor.Kernel.Admin.Model;
using Ralbedor.Kernel.Common.Data;
using System;
using System.Collections.Generic;
using System.Data;
using MySqlConnector;

namespace Ralbedor.Kernel.Admin.Controller
{
    public class QueueController
    {
        /// <summary>
        /// Runs the queue and sequence statements; shared by all methods.
        /// </summary>
        private QueueData _data;
        /// <summary>
        /// Writes the change log entries for Save and Delete.
        /// </summary>
        private CommonData _commonData;
        public QueueController()
        {
            _data = new QueueData();
            _commonData = new CommonData();
        }

        /// <summary>
        /// Получить список очередей
        /// </summary>
        public List<Queue> GetList(IStoreConnectionType connectionType)
        {
            List<Queue> queues = new List<Queue>();
            using (IStoreConnection connection = connectionType.CreateConnection())
            using (IDataReader reader = _data.GetList(connection))
            {
                while (reader.Read())
                {
                    queues.Add(new Queue
                    {
                        ID = reader.GetValue<int>("ID"),
                        NextResetTime = reader.GetValue<DateTime>("NextResetTime"),
                        QueueName = reader.GetValue<String>("QueueName"),
                        QueuePrefix = reader.GetValue<String>("QueuePrefix"),
                        StartValue = reader.GetValue<int>("StartValue"),
                        EndValue = reader.GetValue<int>("EndValue"),
                        CanRemove = reader.GetValue<Int32?>("NoRemove") == null
                    });
                }
            }
            return queues;
        }

        /// <summary>
        /// Загрузить данные об очереди
        /// </summary>
        /// <param name="connectionType">Объект доступа к хранилищу данных БД</param>
        /// <param name="id">Идентификатор очереди</param>
        /// <returns>Возвращает данные об очереди</returns>
        public Queue Load(IStoreConnectionType connectionType, int id)
        {
            Queue queue = new Queue();
            using (IStoreConnection connection = connectionType.CreateConnection())
            using (IDataReader reader = _data.Load(connection, id))
            {
                // A missing queue throws ArgumentException. Unlike GetList, Load does not read
                // NoRemove, so CanRemove is not set here.
                if (!reader.Read())
                {
                    throw new ArgumentException("Очередь с таким идентификатором не найдена - " + id);
                }
                queue.ID = reader.GetValue<int>("ID");
                queue.NextResetTime = reader.GetValue<DateTime>("NextResetTime");
                queue.QueueName = reader.GetValue<String>("QueueName");
                queue.QueuePrefix = reader.GetValue<String>("QueuePrefix");
                queue.StartValue = reader.GetValue<int>("StartValue");
                queue.EndValue = reader.GetValue<int>("EndValue");
            }
            return queue;
        }
        /// <summary>
        /// Сохранить данные об очереди
        /// </summary>
        /// <param name="connectionType">Объект доступа к хранилищу данных БД</param>
        /// <param name="queue">Данные об очереди</param>
        public void Save(IStoreConnectionType connectionType, Queue queue, String login)
        {
            if (queue == null)
            {
                throw new ArgumentNullException(@"queue", "Передан не инициализированный экземпляр класса очереди");
            }
            // Checks run in order and the first failure throws; the null-or-whitespace check comes
            // before the length check, so Length is never read on a null name.
            if (String.IsNullOrWhiteSpace(queue.QueueName))
            {
                throw new ArgumentException("У очереди должно быть установлено название");
            }
            if (queue.QueueName.Length > 50)
            {
                throw new ArgumentException("Название очереди не можеть иметь длинну больше 50 символов");
            }
            // The prefix is trimmed and must then be empty or a single character: "  A " becomes
            // "A", "   " becomes null, "AB" throws.
            if (queue.QueuePrefix != null)
            {
                queue.QueuePrefix = queue.QueuePrefix.Trim();
                if (queue.QueuePrefix.Length == 0)
                {
                    queue.QueuePrefix = null;
                }
                else if (queue.QueuePrefix.Length > 1)
                {
                    throw new ArgumentException("Префикс очереди должен быть или пустым или состоять из одного символа");
                }
            }
            // The range must be strictly increasing: 1..999 passes, 5..5 and 10..1 throw.
            if (queue.StartValue == queue.EndValue)
            {
                throw new ArgumentException("Стартовое значение очереди не может равняться конечному");
            }
            if (queue.StartValue > queue.EndValue)
            {
                throw new ArgumentException("Стартовое значение очереди не может быть больше чем конечное");
            }
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                connection.BeginTransaction();
                String json = null;
                Queue old = null;
                // For an update the stored queue is loaded first; Load throws when the ID no
                // longer exists, so the sequence is not touched.
                if (queue.ID != null)
                {
                    old = Load(connection, (int)queue.ID);
                    System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                    json = serializer.Serialize(old);
                }
                Model.ActionType action = (queue.ID != null ? Model.ActionType.Update : Model.ActionType.Create);
                switch (action)
                {
                    case ActionType.Create:
                        _data.CreateSequence(connection, queue.QueueName, queue.StartValue, queue.EndValue);
                        break;
                    case ActionType.Update:
                        // The rename runs before the alter because the alter step addresses the
                        // sequence by the new name.
                        if (old.QueueName != queue.QueueName)
                            _data.RenameSequence(connection, old.QueueName, queue.QueueName);
                        _data.AlterSequence(connection, queue.QueueName, queue.StartValue, queue.EndValue);
                        break;
                }
                // The row is saved after the sequence change; the returned value becomes the ID
                // used as the log entity id.
                queue.ID = _data.Save(connection, queue);
                _commonData.WriteLog(connection, "Queue", action, queue.ID.ToString(), login, null, json);
                connection.CommitTransaction();
            }
        }

        /// <summary>
        /// Удалить данные об очереди
        /// </summary>
        /// <param name="connectionType">Объект доступа к хранилищу данных БД</param>
        /// <param name="id">Идентификатор очереди</param>
        public void Delete(IStoreConnectionType connectionType, int id, String login)
        {
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                connection.BeginTransaction();
                // Load throws for an unknown id, so nothing is dropped; the drop uses the stored
                // name, not any caller value.
                Queue queue = Load(connection, id);
                System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                String json = serializer.Serialize(queue);
                // Sequence drop, row delete and log entry all run in one transaction and commit
                // together.
                _data.DropSequence(connection, queue.QueueName);
                _data.Delete(connection, id);
                _commonData.WriteLog(connection, "Queue", ActionType.Delete, id.ToString(), login, null, json);
                connection.CommitTransaction();
            }
        }
    }
}
