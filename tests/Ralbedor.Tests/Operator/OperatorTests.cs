using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.Web.Mvc;
using Ralbedor.Kernel.Common.Ticket;
using Ralbedor.Operator.WebApp.Models;
using Ralbedor.Tests.AdminWeb;
using Ralbedor.Tests.BusinessLogic;
using Xunit;

namespace Ralbedor.Tests.Operator
{
    public class OperatorTests
    {
        /// <summary>
        /// Builds the expected voice-box frame: three header bytes, the third being the UTF-8 byte
        /// length of the text, then the text. Cyrillic letters take two bytes each, so "Талон O001
        /// к окну 1" is 29 bytes. The cast keeps only the low byte, so texts of 256 bytes or more
        /// would give a wrong length.
        /// </summary>
        static byte[] Announcement(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            return new byte[] { 0xAF, 0x01, (byte)bytes.Length }.Concat(bytes).ToArray();
        }

        [Fact]
        public void OperatorOpensWorkplaceOfWindowOfHisZoneAndSignOutClosesIt()
        {
            var workplace = new Workplace();

            // Opening the workplace records the signed-in operator on window 1 with StateID 2, as
            // the query below checks.
            var view = Assert.IsType<ViewResult>(workplace.Open());

            var model = Assert.IsType<WindowModel>(view.Model);
            Assert.Equal(1, model.Window.Number);
            Assert.Contains(model.Window.RefuseReasons, reason => reason.Name == "r" + workplace.Place.Tag);
            Assert.True(view.ViewBag.CanCallAnyTicket);
            Assert.Equal("/Account/PreLogOff/" + workplace.Place.Window1, view.ViewBag.LogoffUrl);
            Assert.Equal("2|operator", workplace.Place.Scalar("SELECT CONCAT(w.StateID, '|', u.NtLogin) FROM adm.Window w JOIN tic.\"User\" u ON u.ID = w.UserID WHERE w.ID = " + workplace.Place.Window1));

            // PreLogOff is given a request that has a session.
            Web.AddSession();
            // Sign-out goes through the manager app's AccountController, not the operator one. It
            // moves window 1 back to StateID 1.
            Assert.IsType<RedirectResult>(Web.Controller(new Ralbedor.Manager.WebApp.Controllers.AccountController()).PreLogOff(workplace.Place.Window1));
            Assert.Equal(1, workplace.Place.Scalar("SELECT w.StateID FROM adm.Window w WHERE w.ID = " + workplace.Place.Window1));
        }

        [Fact]
        public void WorkplaceOfOtherZoneIsDeniedAndActionsNeedSignIn()
        {
            // A fresh random zone guarantees the operator holds no access to this window group.
            var workplace = new Workplace("z" + System.Guid.NewGuid().ToString("N"));

            // The view is taken while still signed in. The request is only reset afterwards, so
            // only the action call below runs anonymously.
            var view = Assert.IsType<ViewResult>(workplace.Open());
            Web.NewRequest(null);
            HttpContext.Current.User = new GenericPrincipal(new GenericIdentity(""), new string[0]); // так запрос без входа отмечает System.Web

            Assert.Equal("AccessDenied", view.ViewName);
            Assert.Equal("Окно относится к зоне, доступ к которой у пользователя не предоставлен.", view.ViewBag.Message);
            // Static Invoke skips the constructor's sign-in. The window belongs to the other zone
            // and the request is anonymous, so the authorize filter answers 401.
            Assert.IsType<HttpUnauthorizedResult>(Workplace.Invoke("PauseWindow", "WindowId", workplace.Place.Window1));
        }

        [Fact]
        public void ListsAndSearchShowSectorQueueCurrentTicketAndFoundNumber()
        {
            var workplace = new Workplace();
            var first = workplace.Place.Issue();
            var second = workplace.Place.Issue();
            workplace.Open();
            workplace.CallNext();

            // GetOtherTickets keeps issue order and still lists the called ticket. The second
            // ticket stays Walking.
            var sector = Assert.IsType<System.Collections.Generic.List<Ticket>>(workplace.Post("GetOtherTickets"));
            var window = Assert.IsType<OperatorViewModelJson>(workplace.Post("GetWindowTicketsWithCurrent"));
            var found = Assert.IsType<Ticket>(workplace.Post("FindTask", "search", "O002"));
            // A number that is not found still comes back as a Ticket, with ErrorMessage set
            // rather than an exception.
            var missing = Assert.IsType<Ticket>(workplace.Post("FindTask", "search", "O999"));

            Assert.Equal(new[] { first.TicketID, second.TicketID }, sector.Select(t => t.Id));
            Assert.Equal(TicketStatus.Walking, sector[1].Status);
            Assert.Equal("O001", window.CurrentTicket.TicketNumber);
            Assert.Equal(TicketStatus.WindowWaiting, window.CurrentTicket.Status);
            // The window list excludes the current ticket, so it is empty with only one ticket
            // called.
            Assert.Empty(window.Tickets);
            Assert.Equal(second.TicketID, found.Id);
            Assert.Equal("Талон с номером O999 не найден.", missing.ErrorMessage);
        }

        [Fact]
        public void CallNextAnnouncesTicketToVoiceBoxAndWindowDisplay()
        {
            var workplace = new Workplace();
            using (var display = WindowManagerTests.Device())
            using (var voiceBox = WindowManagerTests.Device())
            {
                // Window 1 is pointed at the local display device. The voice box is reached
                // through the monitor's port.
                workplace.Place.Exec("UPDATE adm.Window w SET w.IP = '127.0.0.1', w.Port = " + WindowManagerTests.Port(display)
                                     + ", w.WindowMonitorSystemID = '95933e7e-e84b-4ffb-8b48-4c257c2228c9' WHERE w.ID = " + workplace.Place.Window1);
                workplace.Place.Exec("UPDATE adm.Monitor m SET m.Port = " + WindowManagerTests.Port(voiceBox) + " WHERE m.ID = 'm{0}'");
                var issued = workplace.Place.Issue();
                workplace.Open();

                var ticket = workplace.CallNext();

                Assert.Equal(issued.TicketID, ticket.Id);
                Assert.Equal(TicketStatus.WindowWaiting, ticket.Status);
                Assert.Equal("2|" + workplace.Place.Window1, workplace.State(ticket.Id));
                // The voice box gets the announcement first. The display then gets two frames in
                // this order.
                Assert.Equal(Announcement("Талон O001 к окну 1"), WindowManagerTests.Receive(voiceBox));
                Assert.Equal(new byte[] { 0xFF, 0x42, 0xFF, 0xFF, 0x0F }, WindowManagerTests.Receive(display));
                // The second display frame carries ASCII text, not UTF-8, between its header and
                // trailer bytes.
                Assert.Equal(new byte[] { 0xFF, (byte)'S', (byte)'1' }.Concat(Encoding.ASCII.GetBytes("01 O001")).Concat(new byte[] { 0x0F }),
                             WindowManagerTests.Receive(display));
            }
        }

        [Fact]
        public void StartAndCompleteServeCalledTicket()
        {
            var workplace = new Workplace();
            workplace.Place.Issue();
            workplace.Open();
            var ticket = workplace.CallNext();

            var started = Assert.IsType<Ticket>(workplace.Post("StartTicket", "ticketId", ticket.Id));
            var state = workplace.State(ticket.Id);

            Assert.Equal(TicketStatus.WindowProcessing, started.Status);
            Assert.Equal("3|" + workplace.Place.Window1, state);
            // CompleteTicket returns false on success. The ticket moves to StateID 200 and keeps
            // its WindowID.
            Assert.Equal(false, workplace.Post("CompleteTicket", "ticketId", ticket.Id));
            Assert.Equal("200|" + workplace.Place.Window1, workplace.State(ticket.Id));
        }

        [Fact]
        public void RefuseKeepsReasonAndComment()
        {
            var workplace = new Workplace();
            workplace.Place.Issue();
            workplace.Open();
            var ticket = workplace.CallNext();

            var result = workplace.Post("CancelTicket", "ticketId", ticket.Id, "refusalCauseId", workplace.Place.RefuseReasonID, "refusalComment", "нет паспорта");

            // CancelTicket also returns false on success. The reason and comment are stored on the
            // history row that carries a RefuseReasonID.
            Assert.Equal(false, result);
            Assert.StartsWith("100|", workplace.State(ticket.Id));
            Assert.Equal(workplace.Place.RefuseReasonID + "|нет паспорта", workplace.Place.Scalar(
                "SELECT CONCAT(h.RefuseReasonID, '|', h.Comment) FROM tic.TicketHistory h WHERE h.RefuseReasonID IS NOT NULL AND h.TicketID = " + ticket.Id));
        }

        [Fact]
        public void HeldOverTicketIsListedAndTakenBack()
        {
            var workplace = new Workplace();
            workplace.Place.Issue();
            workplace.Open();
            var ticket = workplace.CallNext();
            workplace.Post("StartTicket", "ticketId", ticket.Id);

            // After suspending, the ticket is listed by GetWindowTickets as held over. Taking it
            // back returns it to StateID 2 on the same window.
            Assert.Equal(false, workplace.Post("SuspendTicket", "ticketId", ticket.Id));
            var held = Assert.IsType<System.Collections.Generic.List<Ticket>>(workplace.Post("GetWindowTickets")).Single();
            var taken = Assert.IsType<Ticket>(workplace.Post("InvokeSuspendedTicket", "ticketId", ticket.Id));

            Assert.Equal(TicketStatus.WindowHoldOver, held.Status);
            Assert.Equal(ticket.Id, held.Id);
            Assert.Equal(TicketStatus.WindowWaiting, taken.Status);
            Assert.Equal("2|" + workplace.Place.Window1, workplace.State(ticket.Id));
        }

        [Fact]
        public void TicketFoundByNumberIsCalledAndAnnounced()
        {
            var workplace = new Workplace();
            using (var voiceBox = WindowManagerTests.Device())
            {
                workplace.Place.Exec("UPDATE adm.Monitor m SET m.Port = " + WindowManagerTests.Port(voiceBox) + " WHERE m.ID = 'm{0}'");
                workplace.Place.Issue();
                var second = workplace.Place.Issue();
                workplace.Open();
                // Found by the second ticket's number, so InvokeTicket calls it ahead of the first
                // ticket in the queue.
                var found = (Ticket)workplace.Post("FindTask", "search", second.TicketNumber);

                var called = Assert.IsType<Ticket>(workplace.Post("InvokeTicket", "ticketId", found.Id));

                Assert.Equal(second.TicketID, called.Id);
                Assert.Equal("2|" + workplace.Place.Window1, workplace.State(second.TicketID));
                Assert.Equal(Announcement("Талон O002 к окну 1"), WindowManagerTests.Receive(voiceBox));
            }
        }

        [Fact]
        public void CalledTicketReturnsToQueue()
        {
            var workplace = new Workplace();
            workplace.Place.Issue();
            workplace.Open();
            var ticket = workplace.CallNext();

            Assert.Equal(false, workplace.Post("SuspendTicketToQueue", "ticketId", ticket.Id));
            // Returning to the queue clears WindowID. COALESCE in State turns that into "4|".
            Assert.Equal("4|", workplace.State(ticket.Id));
        }

        [Fact]
        public void CallIsRepeatedToVoiceBox()
        {
            var workplace = new Workplace();
            using (var voiceBox = WindowManagerTests.Device())
            {
                workplace.Place.Issue();
                workplace.Open();
                var ticket = workplace.CallNext();
                // The voice-box port is set only after CallNext, so the device receives only the
                // repeated call, not the first one.
                workplace.Place.Exec("UPDATE adm.Monitor m SET m.Port = " + WindowManagerTests.Port(voiceBox) + " WHERE m.ID = 'm{0}'");

                // Unlike the other ticket actions, CallTicket returns true.
                Assert.Equal(true, workplace.Post("CallTicket", "ticketId", ticket.Id));
                Assert.Equal(Announcement("Талон O001 к окну 1"), WindowManagerTests.Receive(voiceBox));
            }
        }

        [Fact]
        public void WindowIsPausedAndResumed()
        {
            var workplace = new Workplace();
            workplace.Open();

            // Pausing sets window StateID 3. Starting again sets 5, not the 2 seen after opening.
            Assert.Equal(true, workplace.Post("PauseWindow"));
            Assert.Equal(3, workplace.Place.Scalar("SELECT w.StateID FROM adm.Window w WHERE w.ID = " + workplace.Place.Window1));
            Assert.Equal(true, workplace.Post("StartWindow"));
            Assert.Equal(5, workplace.Place.Scalar("SELECT w.StateID FROM adm.Window w WHERE w.ID = " + workplace.Place.Window1));
        }

        [Fact]
        public void HelpIsShown()
        {
            // Built only for its side effects: app start-up, the zone and prefix updates, and the
            // sign-in that the static Invoke below relies on.
            new Workplace();

            var help = Assert.IsType<PartialViewResult>(Workplace.Invoke("Help"));

            Assert.Equal("~/Views/Shared/Help.cshtml", help.ViewName);
        }

        [Fact]
        public void ActingOnServedTicketShowsKernelMessage()
        {
            var workplace = new Workplace();
            workplace.Place.Issue();
            workplace.Open();
            var ticket = workplace.CallNext();
            workplace.Post("StartTicket", "ticketId", ticket.Id);
            workplace.Post("CompleteTicket", "ticketId", ticket.Id);

            // A second completion on a served ticket yields the kernel's message as ErrorMessage,
            // with IsException false.
            var result = Assert.IsType<Ticket>(workplace.Post("CompleteTicket", "ticketId", ticket.Id));

            Assert.Equal("Действие невозможно. Нет активных талонов", result.ErrorMessage);
            Assert.False(result.IsException);
        }
    }
}
