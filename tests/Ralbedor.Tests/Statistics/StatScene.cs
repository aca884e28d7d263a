/*
 * Builds a test place on KernelPlace that statistics tests fill with raw rows: windows in given
 * states, tickets, ticket and window history, queue times and work periods. Each row is written by
 * direct SQL with moments the test chooses. The constructor sets the place's security role and
 * sets the group's idle, waiting and processing limits to 600 seconds. Tests then add rows that
 * refer to the place, group, sector, service and user ids of the base. PastDay gives a random past
 * day, so reports read for it see only this scene's rows.
 */
using System;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Common.Ticket;
using Ralbedor.Kernel.Common.Window;
using Ralbedor.Kernel.Model;
using Ralbedor.Tests.Kernel;
using Xunit;

namespace Ralbedor.Tests.Statistics
{
    /// <summary>Отчёты читают все группы, участки и окна несколькими запросами: строки, которые другие тесты добавляют между ними, отчёт не сопоставит</summary>
    [CollectionDefinition("Statistics", DisableParallelization = true)]
    public class StatisticsCollection { }

    /// <summary>Место теста, видимое менеджеру с ролью Role; окна, талоны и журналы работы с заданными моментами.</summary>
    internal class StatScene : KernelPlace
    {
        /// <summary>
        /// This is the role string tests pass to the controllers so that they see this place.
        /// </summary>
        internal string Role { get { return "Zone" + Tag; } }

        internal StatScene()
        {
            // The 600 second limits are what window idle statuses are judged against in the tests,
            // so 700 seconds without activity is over the limit.
            Exec("UPDATE adm.Place SET SecurityRole = 'Zone{0}' WHERE ID = " + PlaceID
                 + "; UPDATE adm.WindowGroup SET MaxIdleTime = 600, MaxWaitingTime = 600, MaxProcessingTime = 600 WHERE ID = " + GroupID);
        }

        /// <summary>
        /// Each read creates a new connection type object.
        /// </summary>
        internal static IStoreConnectionType Store { get { return new StoreConnectionType(); } }

        static string At(DateTime moment)
        {
            // The escaped quotes wrap the text, so a moment at ten o'clock becomes a quoted
            // 'yyyy-MM-dd 10:00:00' literal ready for the SQL.
            return moment.ToString("\\'yyyy-MM-dd HH:mm:ss\\'");
        }

        static string Value(object value)
        {
            // null becomes an unquoted SQL NULL, and other values are also left unquoted, so only
            // numbers belong here.
            return value == null ? "NULL" : value.ToString();
        }

        internal int Window(int number, WindowState state, bool withOperator = false, long? ticketID = null, int lastActivitySeconds = 0)
        {
            // AddWindow creates the window in the group, and the update below sets its state,
            // operator, ticket and activity.
            int id = AddWindow(GroupID, number);
            // The scene's user is set only when withOperator is true. LastActivity is counted back
            // from the database clock, not from the test's DateTime.Now.
            Exec("UPDATE adm.Window SET StateID = " + (int)state + ", UserID = " + Value(withOperator ? (object)UserID : null) + ", CurrentTicketID = " + Value(ticketID)
                 + ", LastActivity = NOW() - INTERVAL " + lastActivitySeconds + " SECOND WHERE ID = " + id);
            return id;
        }

        internal long Ticket(TicketStatus state, DateTime created, int? windowID = null, string number = "A001")
        {
            // The scene's service is written as both original and current service, and a null
            // windowID becomes NULL.
            return Insert("INSERT INTO tic.Ticket (Number, CreateDate, OriginalServiceID, ServiceID, PlaceID, WindowGroupID, SectorID, WindowID, StateID) VALUES ('"
                          + number + "', " + At(created) + ", " + ServiceID + ", " + ServiceID + ", " + PlaceID + ", " + GroupID + ", " + SectorID + ", " + Value(windowID) + ", " + (int)state + ")");
        }

        internal void Action(long ticketID, int windowID, TicketAction action, DateTime at, int processingTime = 0, int idleTime = 0, bool withReason = false)
        {
            // Every row is written as the scene's user, and a refuse reason is added only when
            // withReason is true.
            Exec("INSERT INTO tic.TicketHistory (TicketID, CreateDate, ActionID, WindowID, UserID, ProcessingTime, IdleTime, RefuseReasonID) VALUES ("
                 + ticketID + ", " + At(at) + ", " + (int)action + ", " + windowID + ", " + UserID + ", " + processingTime + ", " + idleTime + ", " + Value(withReason ? (object)RefuseReasonID : null) + ")");
        }

        internal void WindowAction(int windowID, WindowState state, DateTime at)
        {
            Exec("INSERT INTO tic.WindowHistory (WindowID, UserID, StateID, CreateDate) VALUES (" + windowID + ", " + UserID + ", " + (int)state + ", " + At(at) + ")");
        }

        internal void QueueTime(long ticketID, int windowID, DateTime at, int seconds)
        {
            Exec("INSERT INTO tic.TicketQueueTime (TicketID, CreateDate, WindowGroupID, WindowID, QueueTime) VALUES (" + ticketID + ", " + At(at) + ", " + GroupID + ", " + windowID + ", " + seconds + ")");
        }

        internal void WorkTime(int windowID, DateTime start, DateTime end)
        {
            Exec("INSERT INTO tic.WindowWorkTime (WindowID, StartDate, EndDate) VALUES (" + windowID + ", " + At(start) + ", " + At(end) + ")");
        }

        /// <summary>Случайные прошедшие сутки: отчёты за них видят только строки своего теста</summary>
        internal static DateTime PastDay()
        {
            // Seeding from a new Guid's hash makes calls pick days independently. Next excludes
            // its upper bound, so the result is 0 to 9999 days after a fixed base day.
            return new DateTime(1990, 1, 1).AddDays(new Random(Guid.NewGuid().GetHashCode()).Next(0, 10000));
        }
    }
}
