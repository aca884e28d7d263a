/*
 * Creates the external-system rows the tests need directly in the database through Setup.Exec: a
 * ticket with an optional ext.TicketAttribute row, a four-leg route in tic.TicketRoute, and a
 * turnstile inside a fresh turnstile group. Ticket returns the new id, and Routes, an extension on
 * that id, returns it again, so tests can chain Ticket(...).Routes(...). Route reads one leg's
 * complete mode back, which lets tests see what a service changed. A turnstile's monitor id is the
 * turnstile id plus "m", and tests rebuild it the same way.
 */
using System;
using Ralbedor.ExternalSystems.Model;
using Ralbedor.Kernel.Common.Ticket;
using Ralbedor.Tests.Admin;

namespace Ralbedor.Tests.External
{
    /// <summary>Строки внешних систем для тестов: талон с маршрутом ДАЛТЕЛИКС и признаками, турникет между местами.</summary>
    static class Ext
    {
        public const TicketRouteCompleteMode Done = TicketRouteCompleteMode.Archive, ToDo = TicketRouteCompleteMode.Next;

        public static int Insert(string sql, params object[] args)
        {
            // The id is selected in the same command as the insert, because MySQL keeps
            // LAST_INSERT_ID() per connection.
            return Convert.ToInt32(Setup.Exec(sql + "; SELECT LAST_INSERT_ID()", args));
        }

        /// <summary>Талон в месте; attributes — присваивания признаков ДАЛТЕЛИКС (например "Daltelix_pmnt = 3"), null — талон без признаков</summary>
        public static long Ticket(Place place, string attributes = null, int stateID = 1, int? windowGroupID = null)
        {
            long id = Convert.ToInt64(Setup.Exec("INSERT INTO tic.Ticket (Number, OriginalServiceID, ServiceID, PlaceID, StateID, WindowGroupID) "
                                                 + "VALUES (@p0, 0, 0, @p1, @p2, @p3); SELECT LAST_INSERT_ID()", Setup.Unique("T").Substring(0, 8), (int)place, stateID, windowGroupID));
            // The row is inserted empty and then updated with the caller's text pasted verbatim
            // into the SET clause, so that text must be valid SQL assignments; columns it does not
            // name keep their defaults.
            if (attributes != null)
                Setup.Exec("INSERT INTO ext.TicketAttribute (TicketID) VALUES (@p0); UPDATE ext.TicketAttribute SET " + attributes + " WHERE TicketID = @p0", id);
            return id;
        }

        /// <summary>Маршрут талона, как его создаёт первое событие ДАЛТЕЛИКС: банк, дактилоскопия, медосмотр, тестирование</summary>
        public static long Routes(this long ticketID, TicketRouteCompleteMode bank, TicketRouteCompleteMode dact, TicketRouteCompleteMode med,
                                  TicketRouteCompleteMode test, int? testSectorID = null)
        {
            // One row per leg, in parameter order: bank 1→3, dactyloscopy 3→2, medical 2→32,
            // testing 2→4. Only the testing leg takes a sector. Route finds legs by these
            // ToWindowGroupID values.
            Setup.Exec("INSERT INTO tic.TicketRoute (TicketID, FromWindowGroupID, ToWindowGroupID, CompleteModeID, ToSectorID) VALUES "
                   + "(@p0, 1, 3, @p1, NULL), (@p0, 3, 2, @p2, NULL), (@p0, 2, 32, @p3, NULL), (@p0, 2, 4, @p4, @p5)",
                   ticketID, (int)bank, (int)dact, (int)med, (int)test, testSectorID);
            return ticketID;
        }

        public static TicketRouteCompleteMode Route(long ticketID, int toWindowGroupID)
        {
            return (TicketRouteCompleteMode)Convert.ToInt32(Setup.Exec("SELECT CompleteModeID FROM tic.TicketRoute WHERE TicketID = @p0 AND ToWindowGroupID = @p1", ticketID, toWindowGroupID));
        }

        /// <summary>Турникет новой группы турникетов; его табло — идентификатор турникета с суффиксом "m"</summary>
        public static string Turnstile(Place from, Place to, WindowGroupType? windowGroup = null)
        {
            string id = Setup.Unique("ts");
            // Every call creates its own group, which holds the from and to places and the
            // optional window group. The settings name that turnstile tests read comes from this
            // group's name.
            int groupID = Insert("INSERT INTO adm.TurnstileGroup (Name, FromPlaceID, ToPlaceID, WindowGroupID) VALUES (@p0, @p1, @p2, @p3)",
                                 Setup.Unique("Турникеты "), (int)from, (int)to, (int?)windowGroup);
            Setup.Exec("INSERT INTO adm.Turnstile (ID, Name, TurnstileGroupID, MonitorID) VALUES (@p0, @p0, @p1, @p2)", id, groupID, id + "m");
            return id;
        }
    }
}
