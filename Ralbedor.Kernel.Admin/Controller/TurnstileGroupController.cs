/*
 * Reads, saves and deletes turnstile groups, and each public call opens its own store connection.
 * GetList and Load turn reader rows into TurnstileGroup objects through CreateEntity, and Load
 * throws ArgumentException when the id has no row. Save and Delete run inside a transaction and
 * write an audit record through CommonData. That record stores the group's JSON as it was before
 * the change, so the history can show what was replaced.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using System.Web.Script.Serialization;
using Ralbedor.Kernel.Admin.Data;
using Ralbedor.Kernel.Admin.Model;
using Ralbedor.Kernel.Common.Data;

namespace Ralbedor.Kernel.Admin.Controller
{
    /// <summary>
    /// Контроллер для работы с группами турникетов
    /// </summary>
    public class TurnstileGroupController
    {
        /// <summary>
        /// _data runs the turnstile group stored procedures, and _commonData writes the audit log,
        /// the same way WindowGroupController does.
        /// </summary>
        private TurnstileGroupData _data;
        private CommonData _commonData;

        public TurnstileGroupController()
        {
            _data = new TurnstileGroupData();
            _commonData = new CommonData();
        }

        /// <summary>
        /// Получает список групп турникетов
        /// </summary>
        public List<TurnstileGroup> GetList(IStoreConnectionType connectionType)
        {
            var items = new List<TurnstileGroup>();
            using (IStoreConnection connection = connectionType.CreateConnection())
            using (IDataReader reader = _data.GetList(connection))
            {
                // The reader is disposed before the list is returned, so the list is fully read.
                // An empty result gives an empty list, not null.
                while (reader.Read())
                {
                    items.Add(CreateEntity(reader));
                }
            }
            return items;
        }

        /// <summary>
        /// Загружает группу турникетов по идентификатору
        /// </summary>
        public TurnstileGroup Load(IStoreConnectionType connectionType, int id)
        {
            using (IStoreConnection connection = connectionType.CreateConnection())
            using (IDataReader reader = _data.Load(connection, id))
            {
                // Only the first row is used. An unknown id throws ArgumentException with the id
                // in its message.
                if (!reader.Read())
                {
                    throw new ArgumentException("Группа турникетов с таким идентификатором не найдена - " + id);
                }
                return CreateEntity(reader);
            }
        }

        /// <summary>
        /// Сохраняет (создает или обновляет) группу турникетов
        /// </summary>
        public void Save(IStoreConnectionType connectionType, TurnstileGroup turnstileGroup, string login)
        {
            var results = new List<ValidationResult>();
            // The data annotations are checked before any connection opens. Only the first
            // failure's message is reported, as an ApplicationException, and nothing is written.
            if (!Validator.TryValidateObject(turnstileGroup, new ValidationContext(turnstileGroup), results))
            {
                throw new ApplicationException(results.First().ErrorMessage);
            }

            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                connection.BeginTransaction();
                // An ID above zero means an existing group. For example, ID 7 gives Update and its
                // stored state is captured, while ID 0 gives Create with no prior state.
                var action = turnstileGroup.ID > 0 ? ActionType.Update : ActionType.Create;
                // The previous version is read inside the same transaction before _data.Save
                // overwrites it, so the audit record holds the state being replaced.
                string state = turnstileGroup.ID > 0 ? new JavaScriptSerializer().Serialize(Load(connection, turnstileGroup.ID)) : null;
                // _data.Save returns the group's id. For a new group this is the id the store
                // assigned, and it is written back onto the object the caller passed in.
                turnstileGroup.ID = _data.Save(connection, turnstileGroup);
                // The log is written after the save so that a newly created group is logged under
                // its real id.
                _commonData.WriteLog(connection, TurnstileGroup.EntityName, action, turnstileGroup.ID.ToString(), login, null, state);
                // The commit runs only if both the save and the log succeed. If either throws,
                // this line is never reached.
                connection.CommitTransaction();
            }
        }

        /// <summary>
        /// Удаляет группу турникетов
        /// </summary>
        public void Delete(IStoreConnectionType connectionType, int id, string login)
        {
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                connection.BeginTransaction();
                // The snapshot is taken before deletion. Load throws for an unknown id, so in that
                // case nothing is deleted or logged.
                string state = new JavaScriptSerializer().Serialize(Load(connection, id));
                _data.Delete(connection, id);
                _commonData.WriteLog(connection, TurnstileGroup.EntityName, ActionType.Delete, id.ToString(), login, null, state);
                connection.CommitTransaction();
            }
        }

        private static TurnstileGroup CreateEntity(IDataReader reader)
        {
            // The column names must match the result set of the stored procedures. WindowGroupID
            // is read as a nullable int because the column can be NULL.
            return new TurnstileGroup
            {
                ID = reader.GetValue<int>("ID"),
                Name = reader.GetValue<string>("Name"),
                FromPlaceID = reader.GetValue<int>("FromPlaceID"),
                FromPlaceName = reader.GetValue<string>("FromPlaceName"),
                ToPlaceID = reader.GetValue<int>("ToPlaceID"),
                ToPlaceName = reader.GetValue<string>("ToPlaceName"),
                WindowGroupID = reader.GetValue<int?>("WindowGroupID"),
                WindowGroupName = reader.GetValue<string>("WindowGroupName")
            };
        }
    }
}
