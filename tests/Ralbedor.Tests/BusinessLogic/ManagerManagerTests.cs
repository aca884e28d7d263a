/*
 * A window operator calls one of two tickets, then a manager logs the window out and refuses the
 * other ticket. The test checks that the window is freed and that the called ticket ends with a
 * system refusal. It also checks that the waiting ticket ends with a service refusal and that the
 * called ticket's history lists issue, call and cancellation.
 */
using System;
using System.Linq;
using Ralbedor.Kernel.BusinessLogic;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Controller;
using Ralbedor.Kernel.Model;
using Ralbedor.Tests.Kernel;
using Xunit;

namespace Ralbedor.Tests.BusinessLogic
{
    public class ManagerManagerTests
    {
        [Fact]
        public void ManagerClosesWindowWithItsTicketAndRefusesAnotherTicket()
        {
            var place = new KernelPlace();
            var called = place.Issue();
            var waiting = place.Issue();
            var managerLogin = "mgr" + place.Tag;
            new UserController().UpdateRegistration(new StoreConnectionType(), managerLogin, "Менеджер " + place.Tag);
            var window = new WindowManager();
            window.Login(place.Window1, "u" + place.Tag, null);
            window.Execute(null, place.Window1, TicketAction.Next, "u" + place.Tag);
            var manager = new ManagerManager();

            manager.Logout(place.Window1, managerLogin);
            Assert.True(manager.ExecuteAction(TicketAction.ManagerRefuse, waiting.TicketID, managerLogin));

            // After the manager's logout the window has state 1 and an empty current ticket.
            Assert.Equal("1|", place.Scalar("SELECT CONCAT(w.StateID, '|', COALESCE(w.CurrentTicketID, '')) FROM adm.Window w WHERE w.ID = " + place.Window1));
            Assert.Equal("Отказ системы", manager.GetTicketsList(DateTime.Today, called.TicketID.ToString()).Single().StateName);
            // A search by number can match tickets of other places with the same number, so the
            // waiting ticket is picked out by ID.
            Assert.Equal("Отказ в обслуживании", manager.GetTicketsList(DateTime.Today, waiting.TicketNumber).Single(n => n.ID == waiting.TicketID).StateName);
            Assert.Equal(new[] { "Группа окон из киоска", "Вызвать следующий", "Отмена обслуживания" },
                manager.GetTicketHistory(called.TicketID).HistoryItems.Select(n => n.ActionName).ToArray());
        }
    }
}
