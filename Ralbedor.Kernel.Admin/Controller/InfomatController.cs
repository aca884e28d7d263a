/*
 * Manages infomats: listing them with a computed health status, loading, saving and deleting, with
 * each change written to the audit log. The list queries return several result sets that are read
 * in order: first the time to treat as "now", then the maximum allowed idle time, then one row per
 * infomat. An infomat's idle time is that time minus its last activity. It is marked Failure once
 * the idle time exceeds the limit in seconds. Save and Delete take a JSON snapshot of the stored
 * record with GetState before changing it, and log that snapshot as the previous state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;

using Ralbedor.Kernel.Common;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Admin.Data;
using Ralbedor.Kernel.Admin.Model;
using System.Data;
using System.ComponentModel.DataAnnotations;

namespace Ralbedor.Kernel.Admin.Controller
{
    public class InfomatController
    {
        private InfomatData _data;
        private CommonData _commonData;

        public InfomatController()
        {
            _data = new InfomatData();
            _commonData = new CommonData();
        }

        /// <summary>
        /// Получает список инфоматов
        /// </summary>
        /// <param name="connectionType">Строка подключения</param>
        /// <param name="infomatGroupID">ID групппы инфоматов</param>
        /// <returns>Список инфоматов</returns>
        /// <exception cref="Exception">Отсутствует константра максимального времени отлика</exception>
        public List<Infomat> GetList(IStoreConnectionType connectionType, Int32 infomatGroupID)
        {
            var items = new List<Infomat>();
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                using (IDataReader reader = _data.GetList(connection, infomatGroupID))
                {
                    // The first result set is one row with the reference time. Idle times are
                    // measured against the time the query reports, not the local clock.
                    reader.Read();
                    // текущее время
                    var currentTime = reader.GetValue<DateTime>("CurrentTime");

                    // The second result set holds the idle limit as a string setting, parsed as
                    // whole seconds. A missing row throws before any infomat is read.
                    reader.NextResult();
                    // определение максимального времени отклика
                    if (!reader.Read())
                    {
                        throw new Exception("В системе не установлена константа максимального отсутствия отклика от инфомата");
                    }
                    var maxIdleTime = Convert.ToInt32(reader.GetValue<String>("Value"));

                    // извлечение данных об инфоматах
                    reader.NextResult();
                    while (reader.Read())
                    {
                        var item = CreateEntity(reader);
                        var lastActivity = reader.GetValue<DateTime>("LastActivity");
                        item.IdleTime = currentTime.Subtract(lastActivity);
                        // Example: a reference time of 12:00:00 and a LastActivity of 11:58:30
                        // give 90 s idle. With a limit of 60 this is Failure. With a limit of 90
                        // it is still Ok, because the test is strictly greater.
                        item.Status = item.IdleTime.Value.TotalSeconds > maxIdleTime ? InfomatStatus.Failure : InfomatStatus.Ok;
                        items.Add(item);
                    }
                }
            }

            return items;
        }

        public List<Infomat> GetFailureList(IStoreConnectionType connectionType)
        {
            var items = new List<Infomat>();
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                using (IDataReader reader = _data.GetFailureList(connection))
                {
                    // Here the reference time and the limit come in one row of the first result
                    // set. The limit is a nullable int, so a missing setting shows up as null
                    // rather than as an absent row.
                    reader.Read();
                    var currentTime = reader.GetValue<DateTime>("CurrentTime");
                    var maxIdleTime = reader.GetValue<int?>("MaxIdleTime");
                    if (!maxIdleTime.HasValue)
                    {
                        throw new ApplicationException("Не найдена константа максимального время отклика от инфоматов");
                    }

                    reader.NextResult();
                    while (reader.Read())
                    {
                        Infomat item = CreateEntity(reader);
                        item.IdleTime = currentTime.Subtract(reader.GetValue<DateTime>("LastActivity"));
                        // maxIdleTime is an int?, so the comparison is lifted. The check above
                        // guarantees it has a value by this point.
                        item.Status = item.IdleTime.Value.TotalSeconds > maxIdleTime ? InfomatStatus.Failure : InfomatStatus.Ok;

                        items.Add(item);
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// Throws instead of returning null when no row matches the id.
        /// </summary>
        public Infomat Load(IStoreConnectionType connectionType, int id)
        {
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                using (IDataReader reader = _data.Load(connection, id))
                {
                    if (!reader.Read())
                    {
                        throw new Exception("Инфомат с указанным идентификатором не удалось найти - " + id);
                    }
                    return CreateEntity(reader);
                }
            }
        }

        public void Save(IStoreConnectionType connectionType, Infomat infomat, string login)
        {
            if (infomat == null)
            {
                throw new ArgumentNullException("infomat", "Передан не инициализированный экземпляр инфомата");
            }

            // The data annotations on Infomat are checked first. If any fail, nothing is written
            // and only the first error message is thrown.
            var validationContext = new ValidationContext(infomat);
            var results = new List<ValidationResult>();
            var isValidShema = Validator.TryValidateObject(infomat, validationContext, results);

            if (isValidShema)
            {
                using (var connection = connectionType.CreateConnection())
                {
                    // An ID above zero is treated as an existing record. The reload below captures
                    // its old state when the row is found.
                    var actionType = infomat.ID > 0 ? ActionType.Update : ActionType.Create;
                    string state = null;

                    // Reading the old state, the save and the log entry run in one transaction and
                    // commit together.
                    connection.BeginTransaction();
                    if (infomat.ID > 0)
                    {
                        using (var reader = _data.Load(connection, infomat.ID))
                        {
                            if (reader.Read())
                            {
                                actionType = ActionType.Update;

                                var oldEntity = CreateEntity(reader);
                                state = GetState(oldEntity);
                            }
                        }
                    }

                    // The id returned by the data layer is written back onto the object before it
                    // is logged.
                    infomat.ID = _data.Save(connection, infomat);
                    _commonData.WriteLog(connection, "Infomat", actionType, infomat.ID.ToString(), login, null, state);
                    connection.CommitTransaction();
                }
            }
            else
            {
                throw new Exception(results.First().ErrorMessage);
            }
        }

        public void Delete(IStoreConnectionType connectionType, int id, string login)
        {
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                string state = null;
                // The snapshot is taken before the delete. If no row matches, the log entry is
                // written with a null state.
                using (var reader = _data.Load(connection, id))
                {
                    if (reader.Read())
                    {
                        Infomat entity = CreateEntity(reader);
                        state = GetState(entity);

                    }
                }

                _data.Delete(connection, id);
                _commonData.WriteLog(connection, "Infomat", ActionType.Delete, id.ToString(), login, null, state);
            }
        }

        private static Infomat CreateEntity(IDataReader reader)
        {
            return new Infomat()
            {
                ID = reader.GetValue<int>("ID"),
                Name = reader.GetValue<string>("Name"),
                InfomatGroupID = reader.GetValue<int>("InfomatGroupID"),
                InfomatGroupName = reader.GetValue<string>("InfomatGroupName"),
                CoordinateX = reader.GetValue<int?>("CoordinateX"),
                CoordinateY = reader.GetValue<int?>("CoordinateY"),
                Floor = reader.GetValue<int?>("Floor")
            };
        }

        /// <summary>
        /// Serializes the infomat to JSON and cuts out IdleTime (either an object ending in
        /// TotalSeconds or null) and the numeric Status. These are computed when listing and are
        /// not read from the row. Each pattern needs a leading comma, so for example ',"Status":1'
        /// and ',"IdleTime":null' are removed.
        /// </summary>
        public static string GetState(Infomat infomat)
        {
            var serializer = new JavaScriptSerializer();
            var state = serializer.Serialize(infomat);

            var regexp = new System.Text.RegularExpressions.Regex(@"(,[""]IdleTime[""]:(([{].+[""]TotalSeconds[""]:\d+[}])|null)|(,[""]Status[""]:\d+))");
            state = regexp.Replace(state, "");
            return state;
        }
    }
}
