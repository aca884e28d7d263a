/*
 * Builds a full service point for Kernel tests: a place, a sector, a window group with two
 * windows, a queue with its own number sequence, a kiosk type and kiosk, a service, a refuse
 * reason, a monitor and a registered operator. Every SQL string passes through string.Format with
 * the instance's Tag at {0}. Names like 'p{0}' therefore differ per instance, and literal braces
 * must be doubled. The constructor's order matters because later rows take ids from earlier ones.
 * Issue and Act run the kiosk and window controllers inside a transaction on one connection.
 */
using System;
using MySqlConnector;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Controller;
using Ralbedor.Kernel.Model;

namespace Ralbedor.Tests.Kernel
{
    /// <summary>
    /// Своё место обслуживания теста: участок, группа из двух окон, услуга с очередью номеров, киоск, табло участка, оператор.
    /// </summary>
    internal class KernelPlace
    {
        public const string AssignmentToSector = "57c40cc7-7ed6-4bbf-8bfb-f87103ff5348";
        public const string AssignmentToWindow = "1b912f28-c04a-44ec-93f1-21471f0b18a7";
        public const string CreateRoute = "2060e4b7-08aa-4fb9-8689-032f4af84d4c";

        /// <summary>
        /// The tag is the first 12 hex digits of a new GUID, so instances get different tags unless
        /// their GUIDs share that prefix.
        /// </summary>
        public readonly string Tag = Guid.NewGuid().ToString("N").Substring(0, 12);
        public int PlaceID, SectorID, GroupID, Window1, Window2, QueueID, TicketStallTypeID, TicketStallID, ServiceID, UserID, RefuseReasonID;
        public string MonitorID;

        /// <param name="queueType">1 — очередь участка, 2 — очередь окна</param>
        /// <param name="action">действие киоска услуги</param>
        /// <param name="routeType">ServiceRouteType услуги (2 — без маршрута с завершением в архив)</param>
        public KernelPlace(int queueType = 1, string action = AssignmentToSector, int routeType = 2)
        {
            // The place is created first because the sector, group, service and refuse reason rows
            // all reference its id. The group id is needed before the windows and the service.
            PlaceID = Insert("INSERT INTO adm.Place (Name) VALUES ('p{0}')");
            SectorID = Insert("INSERT INTO adm.Sector (FullName, PlaceID) VALUES ('s{0}', " + PlaceID + ")");
            GroupID = AddGroup(queueType);
            Window1 = AddWindow(GroupID, 1);
            Window2 = AddWindow(GroupID, 2);
            QueueID = Insert("INSERT INTO adm.Queue (QueueName, QueuePrefix) VALUES ('q{0}', 'T')");
            // The sequence takes the same name, q plus Tag, as the queue row above. Numbers run
            // from 1 to 999 and then start again at 1.
            Exec("CREATE SEQUENCE tic.q{0} START WITH 1 MINVALUE 1 MAXVALUE 999 CYCLE");
            TicketStallTypeID = Insert("INSERT INTO adm.TicketStallType (Name, TicketStallViewID) VALUES ('k{0}', 1)");
            TicketStallID = Insert("INSERT INTO adm.TicketStall (TicketStallTypeID) VALUES (" + TicketStallTypeID + ")");
            ServiceID = AddService(action, routeType, null);
            RefuseReasonID = Insert("INSERT INTO adm.RefuseReason (Name, WindowGroupID) VALUES ('r{0}', " + GroupID + ")");
            // MonitorID must match the 'm{0}' inserted below, which Format turns into "m" + Tag.
            MonitorID = "m" + Tag;
            // A new MonitorType with code Index is inserted in the same batch, so LAST_INSERT_ID()
            // feeds its id to the monitor row.
            Exec("INSERT INTO adm.MonitorType (Code) VALUES ('Index'); INSERT INTO adm.Monitor (ID, MonitorQueueModeID, SectorID, MonitorTypeID, IP, Port, Speak) "
                 + "VALUES ('m{0}', 4, " + SectorID + ", LAST_INSERT_ID(), '127.0.0.1', 5000, 1)");
            // The operator is registered with a login and name derived from Tag. Its returned id
            // is used by Act and Login.
            UserID = new UserController().UpdateRegistration(new StoreConnectionType(), "u" + Tag, "Оператор " + Tag);
        }

        public int AddGroup(int queueType)
        {
            // The doubled braces come out of string.Format as {0} and {1}, so the stored voice
            // pattern keeps its placeholders.
            return Insert("INSERT INTO adm.WindowGroup (Name, PlaceID, Type, QueueType, HoldOverCount, VoicePattern) VALUES ('g{0}', "
                          + PlaceID + ", 'окно', " + queueType + ", 1, 'Талон {{0}} к окну {{1}}')");
        }

        public int AddWindow(int groupID, int number, int? serviceGroupID = null)
        {
            // A null serviceGroupID is written as SQL NULL.
            return Insert("INSERT INTO adm.Window (WindowGroupID, Number, SectorID, WindowShowModeID, ServiceGroupID) VALUES ("
                          + groupID + ", " + number + ", " + SectorID + ", 1, " + (serviceGroupID?.ToString() ?? "NULL") + ")");
        }

        public int AddService(string action, int routeType, int? serviceGroupID)
        {
            var id = Insert("INSERT INTO adm.Service (ServiceName, TicketStallActionID, WindowGroupID, PlaceID, QueueID, ServiceRouteTypeID, ServiceGroupID) "
                            + "VALUES ('v{0}', '" + action + "', " + GroupID + ", " + PlaceID + ", " + QueueID + ", " + routeType + ", "
                            + (serviceGroupID?.ToString() ?? "NULL") + ")");
            // Linking the service to the kiosk type lets the kiosk issue it.
            Exec("INSERT INTO adm.TicketStallTypeService (TicketStallTypeID, ServiceID) VALUES (" + TicketStallTypeID + ", " + id + ")");
            return id;
        }

        /// <summary>Выдача талона киоском, как её выполняет TicketStallManager</summary>
        public TicketStallExecutionContext Issue(int? serviceID = null)
        {
            // The controller fills in the context, and callers read TicketID and TicketNumber from
            // it afterwards.
            var context = new TicketStallExecutionContext { TicketStallID = TicketStallID, ServiceID = serviceID ?? ServiceID };
            using (var connection = new StoreConnectionType().CreateConnection())
            {
                // The commit is reached only when Execute returns without throwing.
                connection.BeginTransaction();
                new TicketStallController().Execute(connection, context);
                connection.CommitTransaction();
            }
            return context;
        }

        /// <summary>Действие окна, как его выполняет WindowManager</summary>
        public WindowActionResult Act(int windowID, long? ticketID, TicketAction action, object parameter = null)
        {
            using (var connection = new StoreConnectionType().CreateConnection())
            {
                connection.BeginTransaction();
                // The result is kept and returned after the commit.
                var result = new WindowController().ExecuteAction(connection, ticketID, windowID, action, UserID, parameter);
                connection.CommitTransaction();
                return result;
            }
        }

        public void Login(params int[] windows)
        {
            // Each window gets its own Login call and connection.
            foreach (var window in windows) new WindowController().Login(new StoreConnectionType(), window, UserID);
        }

        /// <summary>Выполняет SQL, в котором {0} — метка теста, и возвращает идентификатор вставленной строки</summary>
        public int Insert(string sql)
        {
            // LAST_INSERT_ID() runs in the same command as the insert because MySQL keeps it per
            // connection.
            return Convert.ToInt32(Scalar(sql + "; SELECT LAST_INSERT_ID()"));
        }

        public void Exec(string sql)
        {
            Scalar(sql);
        }

        /// <summary>
        /// Each call opens a new connection. ExecuteScalar returns the first column of the first
        /// row of the first result set, or null if there is none, so for Insert it returns the
        /// selected id.
        /// </summary>
        public object Scalar(string sql)
        {
            using (var connection = new MySqlConnection(ConnectrionStringUtil.Get("RalbedorConnectionString")))
            using (var command = new MySqlCommand(string.Format(sql, Tag), connection))
            {
                connection.Open();
                return command.ExecuteScalar();
            }
        }
    }
}
