/*
 * Covers turnstile passage through TurnstileService and TurnstileController: whether a ticket may
 * pass, what the turnstile's monitor shows, and where the ticket ends up once the passage
 * completes. GetDisplayInfo hands the monitor the passage case once, and PassageComplete moves the
 * ticket into the place, window group and sector picked for its route. Failure tests check the
 * case kind and message returned for tickets with no route through the turnstile, tickets in the
 * wrong zone, and archived, refused or unknown tickets. The status and settings calls cover the
 * turnstile itself.
 */
using System;
using System.Linq;
using Ralbedor.ExternalSystems.Controller;
using Ralbedor.ExternalSystems.Model;
using Ralbedor.ExternalSystems.Service;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Tests.Admin;
using Xunit;
using static Ralbedor.Tests.External.Ext;

namespace Ralbedor.Tests.External
{
    public class TurnstileTests
    {
        [Fact]
        public void TicketPassesIntoDactyloscopySectorAndMovesThereOnCompletion()
        {
            // A new sector in place 2, with one window of group 2 in state 2, gives the
            // dactyloscopy leg a sector to be assigned.
            int sectorID = Insert("INSERT INTO adm.Sector (FullName, PlaceID) VALUES (@p0, 2)", Setup.Unique("Сектор "));
            Insert("INSERT INTO adm.Window (WindowGroupID, Number, SectorID, WindowShowModeID, StateID) VALUES (2, 1, @p0, 1, 2)", sectorID);
            // Only the dactyloscopy leg is at Next, so the turnstile into Dactyloscopy lies on
            // this ticket's route.
            long ticketID = Ticket(Place.CommonBuffer, "Daltelix_pmnt = 4").Routes(Done, ToDo, Done, Done);
            string turnstileID = Turnstile(Place.CommonBuffer, Place.Dactyloscopy, WindowGroupType.Dact);
            var service = new TurnstileService();

            Assert.True(service.BeginPassage(turnstileID, ticketID));
            // The display info is read once and kept: the next read returns Idle, and its Message
            // is compared with the sector name after PassageComplete.
            var shown = service.GetDisplayInfo(turnstileID + "m");
            Assert.Equal("case14xxx", shown.Kind);
            Assert.Equal(TurnstileDisplayCase.Idle, service.GetDisplayInfo(turnstileID + "m").Kind);
            // BeginPassage alone leaves the ticket's place at 9; the ticket moves only on
            // PassageComplete.
            Assert.Equal(9, Setup.Exec("SELECT PlaceID FROM tic.Ticket WHERE ID = @p0", ticketID));

            service.PassageComplete(turnstileID, ticketID);

            // The sector is read from the route row after completion, since the service is the one
            // that picks it.
            var routeSector = Convert.ToInt32(Setup.Exec("SELECT ToSectorID FROM tic.TicketRoute WHERE TicketID = @p0 AND ToWindowGroupID = 2", ticketID));
            // The monitor message is the last space-separated word of the chosen sector's
            // FullName.
            Assert.Equal(shown.Message, ((string)Setup.Exec("SELECT FullName FROM adm.Sector WHERE ID = @p0", routeSector)).Split(' ').Last());
            // Completion moves the ticket to place 2, window group 2 and the route's sector in one
            // step.
            Assert.Equal("2 2 " + routeSector, Setup.Exec("SELECT CONCAT(PlaceID, ' ', WindowGroupID, ' ', SectorID) FROM tic.Ticket WHERE ID = @p0", ticketID));
            // An open PlaceLog stay in place 2 is expected, entered from place 9.
            Assert.Equal(9L, Convert.ToInt64(Setup.Exec("SELECT FromPlaceID FROM ext.PlaceLog WHERE TicketID = @p0 AND PlaceID = 2 AND ExitDate IS NULL", ticketID)));
            Assert.Equal(15, Convert.ToInt32(Setup.Exec("SELECT ActionID FROM tic.TicketHistory WHERE TicketID = @p0 AND WindowGroupID = 2", ticketID)));
            // A successful TurnstileLog row of activity type 4 carries the same case kind the
            // monitor showed.
            Assert.Equal("case14xxx", Setup.Exec("SELECT CaseKind FROM ext.TurnstileLog WHERE TicketID = @p0 AND TurnstileActivityType = 4 AND IsSuccessful", ticketID));
        }

        [Fact]
        public void TicketWhoseRouteDoesNotLeadThroughTurnstileIsSentToExit()
        {
            // Every leg is archived, so no leg leads through this turnstile.
            long ticketID = Ticket(Place.CommonBuffer, "Daltelix_pmnt = 4").Routes(Done, Done, Done, Done);

            var result = new TurnstileController().BeginPassage(new StoreConnectionType(), ticketID, Turnstile(Place.CommonBuffer, Place.Dactyloscopy, WindowGroupType.Dact));

            Assert.False(result.IsSuccess);
            // The refused ticket is directed to Place.Exit with case26.
            Assert.Equal(Place.Exit, result.GoTo);
            Assert.Equal("case26", result.CaseKind);
        }

        [Fact]
        public void TicketOutsideTurnstilePlaceIsToldToReturnToItsZone()
        {
            int placeID = Insert("INSERT INTO adm.Place (Name) VALUES (@p0)", Setup.Unique("Зона "));
            long ticketID = Ticket(Place.Bank).Routes(ToDo, Done, Done, Done);
            // The ticket is moved to a fresh place that is not the turnstile's from-place.
            Setup.Exec("UPDATE tic.Ticket SET PlaceID = @p1 WHERE ID = @p0", ticketID, placeID);

            var result = new TurnstileController().BeginPassage(new StoreConnectionType(), ticketID, Turnstile(Place.SingleWindow, Place.BankBuffer));

            Assert.False(result.IsSuccess);
            Assert.Equal("case08xxx", result.CaseKind);
            // The message names the ticket's current zone, read from adm.Place.
            Assert.Equal("Вернитесь в зону " + Setup.Exec("SELECT Name FROM adm.Place WHERE ID = @p0", placeID), result.Message);
        }

        [Theory]
        [InlineData(200, "case28")]
        [InlineData(100, "case29")]
        [InlineData(0, "case27")]
        public void ArchivedRefusedAndUnknownTicketsAreNotLetThrough(int stateID, string caseKind)
        {
            // State 0 is not a real ticket: long.MaxValue is used as an id with no row, which
            // gives case27.
            long ticketID = stateID == 0 ? long.MaxValue : Ticket(Place.SingleWindow, stateID: stateID).Routes(ToDo, Done, Done, Done);
            string turnstileID = Turnstile(Place.SingleWindow, Place.BankBuffer);

            var result = new TurnstileController().BeginPassage(new StoreConnectionType(), ticketID, turnstileID);

            // MonitorID is filled in even on refusal, so the monitor can show the case.
            Assert.Equal(new object[] { false, caseKind, turnstileID + "m" }, new object[] { result.IsSuccess, result.CaseKind, result.MonitorID });
        }

        [Fact]
        public void UnknownTurnstileIsAnError()
        {
            long ticketID = Ticket(Place.SingleWindow).Routes(ToDo, Done, Done, Done);

            // ThrowsAny followed by a name check matches the exception by its type name only.
            var error = Assert.ThrowsAny<Exception>(() => new TurnstileService().BeginPassage(Setup.Unique("ts"), ticketID));

            Assert.Equal("TurnstileNotFoundException", error.GetType().Name);
        }

        [Fact]
        public void TurnstileGoesOutOfOrderAndBackAndItsMonitorReportsActivity()
        {
            string turnstileID = Turnstile(Place.SingleWindow, Place.BankBuffer);
            var controller = new TurnstileController();
            // status reads the current TurnstileStatusID afresh on each call.
            Func<object> status = () => Setup.Exec("SELECT TurnstileStatusID FROM adm.Turnstile WHERE ID = @p0", turnstileID);

            // TurnstileLifeless sets status 4, and TurnstileWorking sets status 3.
            controller.TurnstileLifeless(new StoreConnectionType(), turnstileID);
            Assert.Equal(4, status());
            controller.TurnstileWorking(new StoreConnectionType(), turnstileID);
            Assert.Equal(3, status());
            controller.RefreshTurnstileMonitorActivity(new StoreConnectionType(), turnstileID + "m");
            Assert.NotNull(Setup.Exec("SELECT LastActivityMonitor FROM adm.Turnstile WHERE ID = @p0", turnstileID));

            var byTurnstile = controller.GetSettingsByTurnstileID(new StoreConnectionType(), turnstileID);
            var byMonitor = controller.GetSettingsByMonitorID(new StoreConnectionType(), turnstileID + "m");
            Assert.Equal(turnstileID + "m", byTurnstile.MonitorID);
            // The returned name is the group's name from Ext.Turnstile, not the turnstile's own
            // Name column, which holds its id.
            Assert.StartsWith("Турникеты ", byTurnstile.Name);
            // Lookups by monitor id and by turnstile id give the same name and monitor.
            Assert.Equal(new[] { byTurnstile.Name, byTurnstile.MonitorID }, new[] { byMonitor.Name, byMonitor.MonitorID });
        }
    }
}
