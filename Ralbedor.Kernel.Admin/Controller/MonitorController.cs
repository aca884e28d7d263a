/*
 * Manages the central display monitors: listing by place or across failures with a computed
 * status, loading, saving and deleting, with changes logged under "Monitor". Both lists derive
 * status the same way. Idle time is the query's current time minus the monitor's last activity,
 * and a monitor is Fail once that exceeds the maximum idle time in seconds. GetList reads three
 * result sets in order: current time, idle limit setting, then monitors. GetFailureList gets the
 * time and limit in one row and adds the place name to each monitor. Save and Delete log a JSON
 * snapshot of the stored row, taken with GetState before the change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;

using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Admin.Data;
using System.Data;
using System.ComponentModel.DataAnnotations;

using Ralbedor.Kernel.Common;
using Ralbedor.Kernel.Admin.Model;

namespace Ralbedor.Kernel.Admin.Controller
{
    public class MonitorController
    {
        private MonitorData _data;
        private CommonData _commonData;

        public MonitorController()
        {
            _data = new MonitorData();
            _commonData = new CommonData();
        }

        /// <summary>
        /// Возвращает список мониторов по идентификатору местоположения. Для определения текущего состояния монитора расчитывается по разнице между текущим временем и временем последнего отклика
        /// </summary>
        /// <param name="connectionType">Строка подключения</param>
        /// <param name="placeID">Идентифкатор местоположения</param>
        /// <returns>Список мониторов</returns>
        /// <exception cref="ArgumentException">placeID должен быть >= 1</exception>
        /// <exception cref="ApplicationException">Если не удалось найти константу максимального отклика</exception>
        public List<Monitor> GetList(IStoreConnectionType connectionType, int placeID)
        {
            // Place ids start at 1. Anything lower is rejected before a connection is opened.
            if (placeID < 1)
            {
                throw new ArgumentException("Передан не корректный идентификатор местоположения");
            }

            var items = new List<Monitor>();
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                using (IDataReader reader = _data.GetList(connection, placeID))
                {
                    // The first result set is one row with the time against which every idle time
                    // is measured.
                    reader.Read();
                    // текущее время
                    var currentTime = reader.GetValue<DateTime>("CurrentTime");

                    // The second result set holds the limit as a string value. Having no row means
                    // the setting is missing.
                    reader.NextResult();
                    if (!reader.Read())
                    {
                        throw new ApplicationException("Не найдена константа максимального время отклика от центральных табло");
                    }

                    var maxIdleTime = Convert.ToInt32(reader.GetValue<String>("Value"));

                    reader.NextResult();
                    while (reader.Read())
                    {
                        var item = CreateMonitor(reader);
                        var lastActivity = reader.GetValue<DateTime>("LastActivity");
                        item.IdleTime = currentTime.Subtract(lastActivity);
                        // Example: 200 s idle against a limit of 120 gives Fail. Exactly 120 s
                        // stays Ok, because the test is strictly greater.
                        item.Status = item.IdleTime.TotalSeconds > maxIdleTime ? MonitorStatus.Fail : MonitorStatus.Ok;
                        items.Add(item);
                    }
                }
            }

            return items;
        }

        public List<Monitor> GetFailureList(IStoreConnectionType connectionType)
        {
            var items = new List<Monitor>();
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                using (IDataReader reader = _data.GetFailureList(connection))
                {
                    reader.Read();
                    var currentTime = reader.GetValue<DateTime>("CurrentTime");
                    // The limit arrives as a nullable int in the same row as the time. Null means
                    // the setting is missing.
                    var maxIdleTime = reader.GetValue<int?>("MaxIdleTime");
                    if (!maxIdleTime.HasValue)
                    {
                        throw new ApplicationException("Не найдена константа максимального время отклика от центральных табло");
                    }

                    reader.NextResult();
                    while (reader.Read())
                    {
                        Monitor item = CreateMonitor(reader);
                        item.IdleTime = currentTime.Subtract(reader.GetValue<DateTime>("LastActivity"));
                        item.Status = item.IdleTime.TotalSeconds > maxIdleTime ? MonitorStatus.Fail : MonitorStatus.Ok;
                        // Only this list fills PlaceName, because it is not scoped to one place
                        // the way GetList is.
                        item.PlaceName = reader.GetValue<string>("PlaceName");

                        items.Add(item);
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// The old row is snapshotted before the delete so the log keeps what was removed. If no
        /// row matches, the log entry gets a null state.
        /// </summary>
        public void Delete(IStoreConnectionType connectionType, int uid, string login)
        {
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                string state = null;
                using (var reader = _data.Load(connection, uid))
                {
                    if (reader.Read())
                    {
                        Monitor entity = CreateMonitor(reader);
                        state = GetState(entity);

                    }
                }

                _data.Delete(connection, uid);
                _commonData.WriteLog(connection, "Monitor", ActionType.Delete, uid.ToString(), login, null, state);
            }
        }

        /// <summary>
        /// Возвращает центральное табло по идентификатору
        /// </summary>
        /// <param name="uid">Идентификатор Монитора</param>
        /// <exception cref="ArgumentException">uid - не коректное значение</exception>
        /// <exception cref="ApplicationException">Не найден монитор с указанным идентификатором</exception>
        public Monitor Load(IStoreConnectionType connectionType, int uid)
        {
            Monitor monitor = null;
            // Ids below 1 are rejected before querying. An id with no row throws instead of
            // returning null.
            if (uid < 1)
            {
                throw new ArgumentException("Передена некорректный идентификатор центрального табло", "uid");
            }

            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                using (IDataReader reader = _data.Load(connection, uid))
                {
                    if (!reader.Read())
                    {
                        throw new ApplicationException("Центральное табло с таким идентификатором не найдено - " + uid);
                    }
                    monitor = CreateMonitor(reader);
                    monitor.ShowInFailureList = reader.GetValue<bool>("ShowInFailure");
                }
            }

            return monitor;
        }

        /// <summary>
        /// Returns every queue mode with its id, system name and description. The list is empty
        /// when none exist.
        /// </summary>
        public List<MonitorQueueMode> GetMonitorQueueModeList(IStoreConnectionType connectionType)
        {
            var items = new List<MonitorQueueMode>();
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                using (IDataReader reader = _data.GetMonitorQueueModeList(connection))
                {
                    while (reader.Read())
                    {
                        items.Add(new MonitorQueueMode()
                        {
                            ID = reader.GetValue<int>("ID"),
                            SystemName = reader.GetValue<string>("SystemName"),
                            Description = reader.GetValue<string>("Description")
                        });
                    }
                }
            }

            return items;
        }

        public void Save(IStoreConnectionType connectionType, Monitor monitor, String login)
        {
            // Data annotations are checked before the store is touched. The first failing message
            // is thrown as an ApplicationException.
            var validationContext = new ValidationContext(monitor);
            var results = new List<ValidationResult>();
            var isValidShema = Validator.TryValidateObject(monitor, validationContext, results);

            if (isValidShema)
            {
                using (var connection = connectionType.CreateConnection())
                {
                    // Starts as Create and switches to Update only when a row with this UID
                    // already exists. A positive UID that is not found is therefore logged as a
                    // create.
                    var actionType = ActionType.Create;
                    string state = null;

                    // Reading the old state, the save and the log entry share one transaction and
                    // are committed together.
                    connection.BeginTransaction();
                    if (monitor.UID > 0)
                    {
                        using (var reader = _data.Load(connection, monitor.UID))
                        {
                            if (reader.Read())
                            {
                                actionType = ActionType.Update;

                                var oldMonitor = CreateMonitor(reader);
                                state = GetState(oldMonitor);
                            }
                        }
                    }

                    // No id is read back from the save here. The log entry uses monitor.UID as it
                    // stands after this call.
                    _data.Save(connection, monitor);
                    _commonData.WriteLog(connection, "Monitor", actionType, monitor.UID.ToString(), login, null, state);
                    connection.CommitTransaction();
                }
            }
            else
            {
                throw new ApplicationException(results.First().ErrorMessage);
            }
        }

        /// <summary>
        /// Maps one monitor row. ID is a string column separate from the integer UID, which Load,
        /// Save and Delete use to find the row. Port, WindowID and WindowNumber may be null.
        /// </summary>
        private static Monitor CreateMonitor(IDataReader reader)
        {
            return new Monitor()
            {
                ID = reader.GetValue<string>("ID"),
                UID = reader.GetValue<int>("UID"),
                SectorID = reader.GetValue<int>("SectorID"),
                SectorFullName = reader.GetValue<string>("SectorFullName"),
                MonitorTypeID = reader.GetValue<int>("MonitorTypeID"),
                MonitorTypeName = reader.GetValue<string>("MonitorTypeName"),
                IP = reader.GetValue<string>("IP"),
                Port = reader.GetValue<int?>("Port"),
                Speak = reader.GetValue<bool>("Speak"),
                QueueModeID = reader.GetValue<int>("MonitorQueueModeID"),
                QueueModeName = reader.GetValue<string>("MonitorQueueModeName"),
                WindowID = reader.GetValue<int?>("WindowID"),
                WindowNumber = reader.GetValue<int?>("WindowNumber"),
                ShowInFailureList = reader.GetValue<bool>("ShowInFailure")
            };
        }

        /// <summary>
        /// Serializes the monitor to JSON and removes the computed IdleTime object and the numeric
        /// Status, so the snapshot holds only fields read from the row. Each pattern needs a
        /// leading comma. IdleTime is matched only as an object whose TotalSeconds is followed by
        /// digits and a closing brace.
        /// </summary>
        public static string GetState(Monitor monitor)
        {
            var serializer = new JavaScriptSerializer();
            var state = serializer.Serialize(monitor);

            var regexp = new System.Text.RegularExpressions.Regex(@"(,[""]IdleTime[""]:[{].+[""]TotalSeconds[""]:\d+[}]|(,[""]Status[""]:\d+))");
            state = regexp.Replace(state, "");
            return state;
        }
    }
}
