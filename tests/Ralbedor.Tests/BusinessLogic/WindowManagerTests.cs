/*
 * Runs WindowManager's operator window workflow against a KernelPlace and checks both the database
 * state and the UDP packets sent to window displays and the voice box. The helpers open loopback
 * UDP sockets on free ports. Their port numbers are written into adm.Window or adm.Monitor, so the
 * packets the manager sends reach the test. Each Receive waits at most five seconds. The display
 * tests pick the display type through WindowMonitorSystemID and compare the packets byte for byte.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Ralbedor.Kernel.Action.Window;
using Ralbedor.Kernel.BusinessLogic;
using Ralbedor.Kernel.Common.Ticket;
using Ralbedor.Kernel.Model;
using Ralbedor.Tests.Kernel;
using Xunit;

namespace Ralbedor.Tests.BusinessLogic
{
    public class WindowManagerTests
    {
        internal static UdpClient Device()
        {
            // Port 0 lets the OS choose a free port, so tests running at the same time do not
            // collide.
            var device = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            // If no packet arrives, Receive throws after five seconds instead of blocking the run.
            device.Client.ReceiveTimeout = 5000;
            return device;
        }

        internal static int Port(UdpClient device)
        {
            return ((IPEndPoint)device.Client.LocalEndPoint).Port;
        }

        internal static byte[] Receive(UdpClient device)
        {
            IPEndPoint from = null;
            return device.Receive(ref from);
        }

        static void Ok(WindowActionResult result)
        {
            // The manager's message becomes the failure text.
            Assert.True(result.IsSuccess, result.Message);
        }

        [Fact]
        public void OperatorServesHoldsReturnsAndRefusesTicketsAndPausesWindow()
        {
            var place = new KernelPlace();
            var manager = new WindowManager();
            var login = "u" + place.Tag;
            place.Exec("UPDATE adm.Queue q SET q.QueuePrefix = 'W' WHERE q.ID = " + place.QueueID); // номер талона ищется по всем местам
            var first = place.Issue();
            var second = place.Issue();
            manager.Login(place.Window1, login, "Оператор " + place.Tag);
            // Every action is taken on Window1 by the same login; only the ticket ID, the action
            // and its parameter vary.
            System.Func<long?, TicketAction, object, WindowActionResult> act = (id, action, parameter) => manager.Execute(id, place.Window1, action, login, parameter);

            var settings = manager.GetWindowSettings(place.Window1);
            Assert.Equal(1, settings.Number);
            Assert.Equal(2, manager.GetSectorList(place.Window1).Count);
            // Next calls the earliest issued ticket, which stays WindowWaiting until Start.
            Assert.Equal(first.TicketID, act(null, TicketAction.Next, null).TicketID);
            Assert.Equal(first.TicketID, manager.GetWindowList(place.Window1).Single().TicketID);
            Assert.Equal(TicketStatus.WindowWaiting, manager.GetCurrentActiveTicket(place.Window1).Status);
            Ok(act(first.TicketID, TicketAction.Start, null));
            // HoldOver parks the ticket in the window's hold-over list, and TakeHoldOver brings it
            // back so it can be started again and completed.
            Ok(act(first.TicketID, TicketAction.HoldOver, null));
            Assert.Equal(first.TicketID, manager.GetWindowHoldOverList(place.Window1).Single().TicketID);
            Ok(act(first.TicketID, TicketAction.TakeHoldOver, null));
            Ok(act(first.TicketID, TicketAction.Start, null));
            Ok(act(first.TicketID, TicketAction.Complete, null));

            // The number carries the W prefix set above, which keeps it apart from the T-numbered
            // tickets of other places.
            var found = manager.FindTicketByNumber(place.Window1, second.TicketNumber);
            Ok(act(found.TicketID, TicketAction.CallTicket, null));
            // HoldOverToQueue returns the called ticket to the queue, so the next Next gets it
            // again. ManagerRefuse in between is rejected because the operator is not a manager.
            Ok(act(second.TicketID, TicketAction.HoldOverToQueue, null));
            Assert.Equal("Данное действие доступно только для менеджеров.", act(second.TicketID, TicketAction.ManagerRefuse, null).Message);
            Assert.Equal(second.TicketID, act(null, TicketAction.Next, null).TicketID);
            // The refuse reason is looked up by its per-place name among the window settings.
            var reason = new RefuseParameter { TicketRefuseReasonID = settings.RefuseReasons.Single(n => n.Name == "r" + place.Tag).ID };
            Ok(act(second.TicketID, TicketAction.Refuse, reason));
            // Rows are ordered by ID, so the first value belongs to the completed ticket and the
            // second to the refused one.
            Assert.Equal("200|100", place.Scalar("SELECT GROUP_CONCAT(t.StateID ORDER BY t.ID SEPARATOR '|') FROM tic.Ticket t WHERE t.ID IN (" + first.TicketID + ", " + second.TicketID + ")"));

            Assert.True(manager.Pause(place.Window1));
            // A second Pause on an already paused window returns false.
            Assert.False(manager.Pause(place.Window1));
            Assert.True(manager.Resume(place.Window1));
            manager.Logout(place.Window1, login);
            // Joins the window's final state with its WindowHistory states in row order.
            Assert.Equal("1|2,3,5,1", place.Scalar("SELECT CONCAT(w.StateID, '|', (SELECT GROUP_CONCAT(h.StateID ORDER BY h.ID) FROM tic.WindowHistory h WHERE h.WindowID = w.ID)) FROM adm.Window w WHERE w.ID = " + place.Window1));
        }

        [Fact]
        public void WindowBoundToUnknownDisplayTypeCallsAndShowsItsTicket()
        {
            var place = new KernelPlace();
            // A random WindowMonitorSystemID matches no display type, yet the call must still
            // succeed and the ticket must become current.
            place.Exec("UPDATE adm.Window w SET w.IP = '127.0.0.1', w.Port = 5000, w.WindowMonitorSystemID = '" + System.Guid.NewGuid() + "' WHERE w.ID = " + place.Window1);
            var ticket = place.Issue();
            var manager = new WindowManager();
            manager.Login(place.Window1, "u" + place.Tag, null);

            Ok(manager.Execute(null, place.Window1, TicketAction.Next, "u" + place.Tag));
            Assert.Equal(ticket.TicketID, manager.GetCurrentActiveTicket(place.Window1).TicketID);
        }

        [Fact]
        public void CalledTicketIsAnnouncedAndShownOnWindowDisplay()
        {
            var place = new KernelPlace();
            using (var display = Device())
            using (var voiceBox = Device())
            {
                // The display socket is bound to Window2, and the monitor's Port points at the
                // voice box socket.
                place.Exec("UPDATE adm.Window w SET w.IP = '127.0.0.1', w.Port = " + Port(display) + ", w.WindowMonitorSystemID = '95933e7e-e84b-4ffb-8b48-4c257c2228c9' WHERE w.ID = " + place.Window2);
                place.Exec("UPDATE adm.Monitor m SET m.Port = " + Port(voiceBox) + " WHERE m.ID = 'm{0}'");
                place.Issue();
                var manager = new WindowManager();
                manager.Login(place.Window2, "u" + place.Tag, null);

                Assert.True(manager.Execute(null, place.Window2, TicketAction.Next, "u" + place.Tag).IsSuccess);

                // The voice packet is three header bytes, the third holding the UTF-8 byte count,
                // followed by the announcement text naming window 2.
                var voice = Receive(voiceBox);
                var text = Encoding.UTF8.GetBytes("Талон T001 к окну 2");
                Assert.Equal(new byte[] { 0xAF, 0x01, (byte)text.Length }.Concat(text), voice);
                Assert.Equal(new byte[] { 0xFF, 0x42, 0xFF, 0xFF, 0x0F }, Receive(display));
                // The second display packet carries, as ASCII between framing bytes, the window
                // number padded to two digits and then the ticket number.
                Assert.Equal(new byte[] { 0xFF, (byte)'S', (byte)'1' }.Concat(Encoding.ASCII.GetBytes("02 T001")).Concat(new byte[] { 0x0F }), Receive(display));
            }
        }

        [Fact]
        public void ZenonDisplayShowsWindowNumberAtLoginAndCurrentTicketAndIsClearedAtLogout()
        {
            var place = new KernelPlace();
            using (var display = Device())
            {
                place.Exec("UPDATE adm.Window w SET w.IP = '127.0.0.1', w.Port = " + Port(display) + ", w.WindowMonitorSystemID = 'b0a16f95-3723-477f-9a59-f0f1b0779262' WHERE w.ID = " + place.Window1);
                // Number 12 and show mode 2 set what the packets below render.
                place.Exec("UPDATE adm.Window w SET w.Number = 12, w.WindowShowModeID = 2 WHERE w.ID = " + place.Window1);
                place.Issue();
                var manager = new WindowManager();
                manager.Login(place.Window1, "u" + place.Tag, null);
                // Login alone sends a packet, and only its first body row is compared.
                Assert.Equal(new byte[] { 24, 60, 0, 0, 0, 0, 0, 0 }, Receive(display).Skip(8).Take(8));
                manager.Execute(null, place.Window1, TicketAction.Next, "u" + place.Tag);
                // The packet sent by the call itself is discarded; the one examined below is sent
                // when GetCurrentActiveTicket runs.
                Receive(display);

                manager.GetCurrentActiveTicket(place.Window1);
                var packet = Receive(display);
                manager.Logout(place.Window1, "u" + place.Tag);
                var cleared = Receive(display);

                // заголовок, 16 строк по 8 знакомест ("12 " + " " + "T001"), контрольная сумма
                Assert.Equal(8 + 128 + 1, packet.Length);
                Assert.Equal(new byte[] { 0xE0, 0x00, 0xFF, 0, 0, 0x80, (byte)'a', (byte)'_' }, packet.Take(8));
                Assert.Equal(new byte[] { 24, 60, 0, 0, 0, 60, 60, 24 }, packet.Skip(8).Take(8));
                Assert.Equal(new byte[] { 126, 126, 0, 0, 0, 60, 60, 126 }, packet.Skip(8 + 15 * 8).Take(8));
                // The last byte is the sum of the 128 body bytes modulo 256.
                Assert.Equal((byte)(packet.Skip(8).Take(128).Sum(n => n) % 256), packet[136]);
                // Logout sends the same header with the body and the checksum all zero.
                Assert.Equal(packet.Take(8).Concat(new byte[129]), cleared);
            }
        }
    }
}
