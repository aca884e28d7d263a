/*
 * Tests for admin tools that work with logs and test data: the trace viewer, the device
 * registration log and the turnstile test tool. Each test writes its own uniquely named row,
 * either through the trace listener or by direct SQL. It then checks that the tool lists that row
 * and, where the tool clears data, that the row is gone afterwards.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Ralbedor.Kernel.Admin.Controller;
using Ralbedor.Kernel.Common.Data;
using Xunit;

namespace Ralbedor.Tests.Admin
{
    public class ToolTests
    {
        [Fact]
        public void TraceViewerFindsMessageByCategoryAndTextPageByPage()
        {
            var text = Setup.Unique("trace ");
            // This listener comes from the kernel trace namespace and writes to the log database;
            // the viewer created after it is the admin controller of the same name.
            var listener = new Ralbedor.Kernel.Common.Trace.TraceController("connectionString=RalbedorLogConnectionString");
            // Trace.Listeners is process-wide, so the listener is removed in finally to keep later
            // tracing from other tests out of the log database.
            Trace.Listeners.Add(listener);
            try
            {
                Trace.TraceError(text);
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
            var viewer = new Ralbedor.Kernel.Admin.Controller.TraceController();

            var categories = viewer.GetCategoryList(new StoreLogConnectionType());
            // The first entry, ID 0, is the catch-all category, so the Error category is picked by
            // name.
            var error = categories.Single(item => item.Name == "Error");
            // int.MaxValue as the upper ID bound and null as the lower one leave the range open,
            // so only the category and the text filter narrow the result to this one message.
            var found = Assert.Single(viewer.GetList(new StoreLogConnectionType(), error.ID, int.MaxValue, null, text, 20));

            Assert.Equal(new object[] { 0, "Все категории" }, new object[] { categories[0].ID, categories[0].Name });
            Assert.Equal(new object[] { text, "Error" }, new object[] { found.Message, found.CategoryName });
            // The recorded method name ends with the test method that called Trace.TraceError.
            Assert.EndsWith(nameof(TraceViewerFindsMessageByCategoryAndTextPageByPage), found.MethodName);
            // Bounds one above and one below the message's ID still return it. With the upper
            // bound equal to its ID nothing comes back, so that bound is exclusive, and the next
            // page can start below the last ID shown.
            Assert.Single(viewer.GetList(new StoreLogConnectionType(), 0, found.ID + 1, found.ID - 1, text, 20));
            Assert.Empty(viewer.GetList(new StoreLogConnectionType(), 0, found.ID, null, text, 20));
        }

        [Fact]
        public void DeviceLogListsRegistrationsUntilCleared()
        {
            var device = Setup.Unique("device");
            Setup.Exec("INSERT INTO log.DeviceLog (DeviceID, IP, Port) VALUES (@p0, '127.0.0.1', 9000)", device);
            var controller = new DeviceLogController();

            var item = controller.GetList(new StoreLogConnectionType()).Single(entry => entry.DeviceID == device);
            // The item is read before Clear so its IP and Port can still be compared afterwards.
            controller.Clear(new StoreLogConnectionType());

            Assert.Equal(new object[] { "127.0.0.1", 9000 }, new object[] { item.IP, item.Port });
            Assert.DoesNotContain(controller.GetList(new StoreLogConnectionType()), entry => entry.DeviceID == device);
        }

        [Fact]
        public void TurnstileTestToolListsTodaysTicketsAndClearsTheirExternalData()
        {
            var number = Setup.Unique("Т");
            // The ticket is inserted directly with zero service and place IDs; LAST_INSERT_ID in
            // the same command returns the new ticket's ID.
            var ticketID = Convert.ToInt64(Setup.Exec("INSERT INTO tic.Ticket (Number, OriginalServiceID, ServiceID, PlaceID, StateID) VALUES (@p0, 0, 0, 0, 1); SELECT LAST_INSERT_ID()", number));
            Setup.Exec("INSERT INTO ext.TicketAttribute (TicketID) VALUES (@p0)", ticketID);
            var tool = new TurnstileTestController();

            Assert.Contains(tool.GetActiveTickets(new StoreConnectionType()), ticket => ticket.ID == ticketID && ticket.Number == number);
            // ClearExtShema must delete the ticket's ext.TicketAttribute row, which the count
            // afterwards confirms.
            tool.ClearExtShema(new StoreConnectionType(), ticketID);

            Assert.Equal(0, Convert.ToInt32(Setup.Exec("SELECT COUNT(*) FROM ext.TicketAttribute WHERE TicketID = @p0", ticketID)));
        }
    }
}
