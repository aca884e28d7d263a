/*
 * Checks the turnstiles controller and the turnstile logic behind it. One part covers the device
 * and monitor pages, where the monitor ID is the turnstile ID plus "m". Another covers hardware
 * requests that change turnstile status and pass a ticket along its route. The helper builds a
 * turnstile into the dactyloscopy zone with a ticket whose only open route step leads through it.
 * Answers are "1" for accepted and "0" for refused.
 */
using System;
using System.Web.Mvc;
using Ralbedor.Consumer.WebApp.Controllers;
using Ralbedor.Consumer.WebApp.Models;
using Ralbedor.ExternalSystems.Model;
using Ralbedor.Tests.Admin;
using Xunit;
using static Ralbedor.Tests.External.Ext;

namespace Ralbedor.Tests.Consumer
{
    public class TurnstilesTests
    {
        /// <summary>Турникет в зону дактилоскопии с открытым окном и талон, чей маршрут ведёт туда</summary>
        static long TicketToDactyloscopy(out string turnstileID)
        {
            // A new sector at place 2 with one window, so the zone behind the turnstile has a
            // window to serve the ticket.
            int sectorID = Insert("INSERT INTO adm.Sector (FullName, PlaceID) VALUES (@p0, 2)", Setup.Unique("Сектор "));
            Insert("INSERT INTO adm.Window (WindowGroupID, Number, SectorID, WindowShowModeID, StateID) VALUES (2, 1, @p0, 1, 2)", sectorID);
            turnstileID = Turnstile(Place.CommonBuffer, Place.Dactyloscopy, WindowGroupType.Dact);
            // Only the second route step is left to do, the one this turnstile serves.
            return Ticket(Place.CommonBuffer, "Daltelix_pmnt = 4").Routes(Done, ToDo, Done, Done);
        }

        static object PlaceOf(long ticketID)
        {
            return Setup.Exec("SELECT PlaceID FROM tic.Ticket WHERE ID = @p0", ticketID);
        }

        [Fact]
        public void DevicePageAndMonitorPageShowTurnstileGroupAndMonitorReportsActivity()
        {
            string turnstileID = Turnstile(Place.SingleWindow, Place.BankBuffer);
            var turnstiles = App.Controller<TurnstilesController>();

            var device = (TurnstileModel)Assert.IsType<ViewResult>(turnstiles.Device(turnstileID, 5)).Model;
            var display = Assert.IsType<ViewResult>(turnstiles.Display(turnstileID + "m"));
            var message = App.Json(turnstiles.Message(turnstileID + "m"));

            Assert.StartsWith("Турникеты ", device.TicketGroupGroupName);
            // The ticket ID given to the device page comes back in ViewBag as a long.
            Assert.Equal(new object[] { turnstileID, 5L }, new object[] { device.TurnstileId, turnstiles.ViewBag.TicketID });
            Assert.Equal("Index", display.ViewName);
            Assert.Equal(new[] { device.TicketGroupGroupName, turnstileID + "m" }, new[] { ((TurnstileModel)display.Model).TicketGroupGroupName, ((TurnstileModel)display.Model).TurnstileId });
            Assert.Equal(TurnstileDisplayCase.Idle, message["kind"]);
            // Polling the monitor message records the monitor's activity time.
            Assert.NotEqual(DBNull.Value, Setup.Exec("SELECT LastActivityMonitor FROM adm.Turnstile WHERE ID = @p0", turnstileID));
        }

        [Fact]
        public void HardwareReportsTurnstileStateAndPassesTicketByItsRoute()
        {
            string turnstileID;
            long ticketID = TicketToDactyloscopy(out turnstileID);
            var turnstiles = App.Controller<TurnstilesController>();
            // Re-reads the status on each call, so every assert sees the state after the request
            // before it.
            Func<object> status = () => Setup.Exec("SELECT TurnstileStatusID FROM adm.Turnstile WHERE ID = @p0", turnstileID);

            // "timeout" and "online" each change the stored status, and both are acknowledged with
            // "1".
            Assert.Equal("1", turnstiles.IncomingRequest("timeout", turnstileID, "", "", ""));
            Assert.Equal(4, status());
            Assert.Equal("1", turnstiles.IncomingRequest("online", turnstileID, "", "", ""));
            Assert.Equal(3, status());

            // Confirming a ticket whose route leads here is accepted, and the monitor switches to
            // case14xxx.
            Assert.Equal("1", turnstiles.IncomingRequest("confirm", turnstileID, "", ticketID.ToString(), "1"));
            Assert.Equal("case14xxx", App.Json(turnstiles.Message(turnstileID + "m"))["kind"]);
            // The passage event completes the route step and moves the ticket to place 2.
            Assert.Equal("1", turnstiles.IncomingRequest("event", turnstileID, "", ticketID.ToString(), "1"));
            Assert.Equal(2, PlaceOf(ticketID));
            // The same ticket confirmed again is refused, because its route step is done.
            Assert.Equal("0", turnstiles.IncomingRequest("confirm", turnstileID, "", ticketID.ToString(), "1"));
        }

        [Fact]
        public void DevicePageStartsAndCompletesPassageByTicketRoute()
        {
            string turnstileID;
            long ticketID = TicketToDactyloscopy(out turnstileID);
            long elsewhere = Ticket(Place.CommonBuffer, "Daltelix_pmnt = 4").Routes(Done, Done, Done, Done);
            var turnstiles = App.Controller<TurnstilesController>();

            // A ticket with every route step done gets empty data and is not let through.
            Assert.Equal("", turnstiles.StartPass(turnstileID, elsewhere).Data);
            Assert.Equal("0", turnstiles.StartPass(turnstileID, ticketID).Data);
            // StartPass moves the ticket to place 9 for the passage, and CompletePass moves it on
            // to place 2.
            Assert.Equal(9, PlaceOf(ticketID));
            Assert.Equal("", turnstiles.CompletePass(turnstileID, ticketID).Data);
            Assert.Equal(2, PlaceOf(ticketID));
        }

        [Fact]
        public void OffroadTicketPassesWithoutCheck()
        {
            var turnstiles = App.Controller<TurnstilesController>();

            // Ticket numbers of this form are accepted for both confirm and event, even on
            // turnstile IDs that exist in no table.
            Assert.Equal("1", turnstiles.IncomingRequest("confirm", Setup.Unique("ts"), "", "900000000001", "1"));
            Assert.Equal("1", turnstiles.IncomingRequest("event", Setup.Unique("ts"), "", "900000000002", "0"));
        }

        [Fact]
        public void InvalidTicketIdIsAnsweredWithZero()
        {
            string turnstileID = Turnstile(Place.SingleWindow, Place.BankBuffer);

            // A ticket ID that is not a number, here beginning with a Cyrillic letter, is refused
            // with "0".
            Assert.Equal("0", App.Controller<TurnstilesController>().IncomingRequest("confirm", turnstileID, "", "А001", "1"));
        }
    }
}
