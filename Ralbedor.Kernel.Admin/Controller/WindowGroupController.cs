/*
 * Reads and saves window groups and the windows inside them, and each public call opens its own
 * store connection. Lists and loads map reader rows through CreateWindowGroup and CreateWindow,
 * and both loads throw ArgumentException for an unknown id. Both save paths first run Validate.
 * Then, in one transaction, they capture the previous JSON state, save, write an audit record
 * through CommonData and commit. Window snapshots go through GetWindowState, which removes the
 * properties named in its pattern, such as IdleTime and CurrentOperator, so the audit keeps only
 * the configured values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using Ralbedor.Kernel.Admin.Data;
using Ralbedor.Kernel.Admin.Model;
using Ralbedor.Kernel.Common.Data;

namespace Ralbedor.Kernel.Admin.Controller
{
    /// <summary>
    /// Контроллер для работы с группами окон и окнами
    /// </summary>
    public class WindowGroupController
    {
        private WindowGroupData _data;
        private CommonData _commonData;

        public WindowGroupController()
        {
            _data = new WindowGroupData();
            _commonData = new CommonData();
        }

        /// <summary>
        /// Получает список групп окон
        /// </summary>
        public List<WindowGroup> GetList(IStoreConnectionType connectionType)
        {
            var items = new List<WindowGroup>();
            using (IStoreConnection connection = connectionType.CreateConnection())
            using (IDataReader reader = _data.GetList(connection))
            {
                // Every row becomes a WindowGroup. No rows gives an empty list.
                while (reader.Read())
                {
                    items.Add(CreateWindowGroup(reader));
                }
            }
            return items;
        }

        /// <summary>
        /// Загружает группу окон по идентификатору
        /// </summary>
        public WindowGroup Load(IStoreConnectionType connectionType, int id)
        {
            using (IStoreConnection connection = connectionType.CreateConnection())
            using (IDataReader reader = _data.Load(connection, id))
            {
                // Only the first row is read. A missing group throws ArgumentException with the id
                // in its message.
                if (!reader.Read())
                {
                    throw new ArgumentException("Группа окон с таким идентификатором не найдена - " + id);
                }
                return CreateWindowGroup(reader);
            }
        }

        /// <summary>
        /// Сохраняет (создает или обновляет) группу окон
        /// </summary>
        public void Save(IStoreConnectionType connectionType, WindowGroup windowGroup, string login)
        {
            // Validation runs before the connection opens, so invalid input never starts a
            // transaction.
            Validate(windowGroup);
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                connection.BeginTransaction();
                // An ID above zero is an update and its old state is captured. Zero or less is a
                // create and the logged state is null.
                var action = windowGroup.ID > 0 ? ActionType.Update : ActionType.Create;
                // The old version is read in the same transaction before _data.Save replaces it.
                string state = windowGroup.ID > 0 ? new JavaScriptSerializer().Serialize(Load(connection, windowGroup.ID)) : null;
                // The returned id is written back onto windowGroup, so after a create the caller
                // holds the id the store assigned.
                windowGroup.ID = _data.Save(connection, windowGroup);
                _commonData.WriteLog(connection, WindowGroup.EntityName, action, windowGroup.ID.ToString(), login, null, state);
                // The commit is reached only when both the save and the audit write succeed.
                connection.CommitTransaction();
            }
        }

        /// <summary>
        /// Получает список окон группы
        /// </summary>
        public List<Window> GetWindowList(IStoreConnectionType connectionType, int windowGroupID)
        {
            var items = new List<Window>();
            using (IStoreConnection connection = connectionType.CreateConnection())
            using (IDataReader reader = _data.GetWindowList(connection, windowGroupID))
            {
                while (reader.Read())
                {
                    items.Add(CreateWindow(reader));
                }
            }
            return items;
        }

        /// <summary>
        /// Загружает окно по идентификатору
        /// </summary>
        public Window LoadWindow(IStoreConnectionType connectionType, int id)
        {
            using (IStoreConnection connection = connectionType.CreateConnection())
            using (IDataReader reader = _data.LoadWindow(connection, id))
            {
                // A missing window throws ArgumentException, which also stops SaveWindow before
                // anything is written.
                if (!reader.Read())
                {
                    throw new ArgumentException("Окно с таким идентификатором не найдено - " + id);
                }
                return CreateWindow(reader);
            }
        }

        /// <summary>
        /// Сохраняет (создает или обновляет) окно
        /// </summary>
        public void SaveWindow(IStoreConnectionType connectionType, Window window, string login)
        {
            Validate(window);
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                connection.BeginTransaction();
                var action = window.ID > 0 ? ActionType.Update : ActionType.Create;
                // The window's old state goes through GetWindowState rather than plain
                // serialization, so its runtime fields are left out of the audit record.
                string state = window.ID > 0 ? GetWindowState(LoadWindow(connection, window.ID)) : null;
                // _data.SaveWindow returns the window id, which replaces window.ID. After a
                // create, that is the new id.
                window.ID = _data.SaveWindow(connection, window);
                _commonData.WriteLog(connection, Window.EntityName, action, window.ID.ToString(), login, null, state);
                connection.CommitTransaction();
            }
        }

        //удаляем вычисляемые свойства для аудита
        public static string GetWindowState(Window window)
        {
            // The whole Window is serialized first, runtime properties included.
            var state = new JavaScriptSerializer().Serialize(window);
            // Each match is a comma, a quoted name from the list, a colon and a simple value:
            // null, a quoted string, digits or a brace block with no nested braces. For example,
            // {"ID":5,"IdleTime":12,"State":null,"Number":3} becomes {"ID":5,"Number":3}. A date
            // serialized as a quoted string matches too. Only properties preceded by a comma are
            // removed.
            return Regex.Replace(state, @",""(IdleTime|CurrentOperator|LoginDate|CurrentTicketNumber|State)"":(null|""[^""]*""|\d+|[{][^}]*[}])", "");
        }

        private static void Validate(object entity)
        {
            var results = new List<ValidationResult>();
            // Shared by both save paths. Only the first error message is reported, as
            // ApplicationException.
            if (!Validator.TryValidateObject(entity, new ValidationContext(entity), results))
            {
                throw new ApplicationException(results.First().ErrorMessage);
            }
        }

        private static WindowGroup CreateWindowGroup(IDataReader reader)
        {
            // QueueType is cast straight from the stored int, and an int with no named member is
            // still accepted by the cast.
            return new WindowGroup
            {
                ID = reader.GetValue<int>("ID"),
                Name = reader.GetValue<string>("Name"),
                PlaceID = reader.GetValue<int>("PlaceID"),
                PlaceName = reader.GetValue<string>("PlaceName"),
                Type = reader.GetValue<string>("Type"),
                SecurityRole = reader.GetValue<string>("SecurityRole"),
                QueueType = (WindowGroupQueueType)reader.GetValue<int>("QueueType"),
                MaxIdleTime = reader.GetValue<int>("MaxIdleTime"),
                MaxWaitingTime = reader.GetValue<int>("MaxWaitingTime"),
                MaxProcessingTime = reader.GetValue<int>("MaxProcessingTime"),
                HoldOverCount = reader.GetValue<int>("HoldOverCount"),
                HoldOverMinutes = reader.GetValue<int>("HoldOverMinutes"),
                SessionID = reader.GetValue<int>("SessionID"),
                SessionName = reader.GetValue<string>("SessionName"),
                VoicePattern = reader.GetValue<string>("VoicePattern")
            };
        }

        private static Window CreateWindow(IDataReader reader)
        {
            // Port and WindowMonitorSystemID are nullable because those columns can be NULL.
            return new Window
            {
                ID = reader.GetValue<int>("ID"),
                WindowGroupID = reader.GetValue<int>("WindowGroupID"),
                Number = reader.GetValue<int>("Number"),
                SectorID = reader.GetValue<int>("SectorID"),
                SectorFullName = reader.GetValue<string>("SectorFullName"),
                IP = reader.GetValue<string>("IP"),
                Port = reader.GetValue<int?>("Port"),
                WindowMonitorSystemID = reader.GetValue<Guid?>("WindowMonitorSystemID"),
                WindowMonitorSystemName = reader.GetValue<string>("WindowMonitorSystemName"),
                WindowShowModeID = reader.GetValue<int>("WindowShowModeID"),
                WindowShowModeName = reader.GetValue<string>("WindowShowModeName")
            };
        }
    }
}
