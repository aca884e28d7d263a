/*
 * Helpers return each saved object and rely on Save to fill in its ID, so later steps can refer to
 * it. Place, sector, window group, queue and service all go through their controllers, so the
 * controllers' own validation runs. Service builds a new queue of its own on each call, so
 * services made here never share a queue.
 */
using System;
using Ralbedor.Kernel.Admin.Controller;
using Ralbedor.Kernel.Admin.Model;
using Ralbedor.Kernel.Common.Data;
using MySqlConnector;

namespace Ralbedor.Tests.Admin
{
    /// <summary>Строки, которые нужны тестам администрирования: создаются через контроллеры, справочники без контроллера — запросом.</summary>
    static class Setup
    {
        public const string Login = "tester";

        public static string Unique(string prefix)
        {
            // Appends the first 12 of the 32 hex digits of a new GUID, so Unique("q") gives a
            // 13-character name, q followed by 12 hex digits.
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 12);
        }

        /// <summary>
        /// Opens a new connection for every call and returns the first column of the first row, or
        /// null when the statement yields no rows.
        /// </summary>
        public static object Exec(string sql, params object[] args)
        {
            using (var connection = new MySqlConnection(ConnectrionStringUtil.Get("RalbedorConnectionString")))
            using (var command = new MySqlCommand(sql, connection))
            {
                // Arguments bind by position to @p0, @p1 and so on, so the SQL must use those
                // names in the same order.
                for (int i = 0; i < args.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, args[i]);
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        public static int Place()
        {
            var place = new Place { Name = Unique("Место "), SecurityRole = "Role" };
            new PlaceController().Save(new StoreConnectionType(), place, Login);
            // ID is nullable on the model, and Value throws if Save did not assign one.
            return place.ID.Value;
        }

        public static Sector Sector(int placeID)
        {
            var sector = new Sector { FullName = Unique("Сектор "), FirstName = "А", LastName = "1", PlaceID = placeID };
            new SectorController().Save(new StoreConnectionType(), sector, Login);
            return sector;
        }

        public static WindowGroup WindowGroup(int placeID)
        {
            // The INSERT and SELECT LAST_INSERT_ID() run in one command on one connection, so the
            // scalar is the ID of the session just inserted.
            var sessionID = Convert.ToInt32(Exec("INSERT INTO adm.Session (Name, RequireWorkTime, TimeDelta) VALUES (@p0, '08:00:00', '00:15:00'); SELECT LAST_INSERT_ID()", Unique("Смена ")));
            var group = new WindowGroup
            {
                Name = Unique("Группа "), PlaceID = placeID, Type = "Окно", SecurityRole = "Role", QueueType = WindowGroupQueueType.Sector,
                MaxIdleTime = 60, MaxWaitingTime = 600, MaxProcessingTime = 600, HoldOverCount = 2, HoldOverMinutes = 5, SessionID = sessionID
            };
            new WindowGroupController().Save(new StoreConnectionType(), group, Login);
            return group;
        }

        public static Queue Queue()
        {
            // A range of 1 to 999 and a reset time of tomorrow give a queue that passes the checks
            // exercised in the queue tests.
            var queue = new Queue { QueueName = Unique("q"), QueuePrefix = "А", StartValue = 1, EndValue = 999, NextResetTime = DateTime.Today.AddDays(1) };
            new QueueController().Save(new StoreConnectionType(), queue, Login);
            return queue;
        }

        public static Service Service(int placeID, int windowGroupID)
        {
            var service = new Service
            {
                ServiceName = Unique("Услуга "), TicketStallActionID = Guid.NewGuid(), WindowGroupID = windowGroupID, PlaceID = placeID,
                QueueID = Queue().ID.Value, ServiceRouteTypeId = 1, IsActive = true, TravelTime = 0
            };
            new ServiceController().Save(new StoreConnectionType(), service, Login);
            return service;
        }

        public static Ralbedor.Kernel.Admin.Model.EntityHistoryItem[] History(string entityName, object id)
        {
            // Results are narrowed to rows whose EntityId equals the string form of id, because
            // the history items hold entity IDs as strings.
            return new CommonController().GetHistory(new StoreConnectionType(), entityName, 1).FindAll(item => item.EntityId == id.ToString()).ToArray();
        }
    }
}
