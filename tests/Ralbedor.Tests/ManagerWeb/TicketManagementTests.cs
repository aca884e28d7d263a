/*
 * Checks the manager's ticket management page end to end. Tickets are made through KernelPlace,
 * then the manager finds, inspects, returns and refuses them through TicketManagementController,
 * and the effect is read back from tic.Ticket. A second test builds a role holding only the View
 * action of the Manager item, to show that zone pages open while ticket management is refused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Ralbedor.Kernel.Model;
using Ralbedor.Kernel.Model.Manager;
using Ralbedor.Kernel.Security.Model;
using Ralbedor.Manager.WebApp.Controllers;
using Ralbedor.Tests.Admin;
using Ralbedor.Tests.AdminWeb;
using Ralbedor.Tests.Kernel;
using Xunit;

namespace Ralbedor.Tests.ManagerWeb
{
    public class TicketManagementTests
    {
        [Fact]
        public void ManagerFindsTicketSeesHistoryReturnsItToQueueAndRefusesAnother()
        {
            var place = new KernelPlace();
            var called = place.Issue();
            var waiting = place.Issue();
            place.Login(place.Window1);
            place.Act(place.Window1, null, TicketAction.Next);
            Web.SignIn("manager", "manager");
            var page = Web.Controller(new TicketManagementController());
            Assert.Null(ZoneTests.Authorize(page, "Index"));

            // Find searches today's tickets by number. Single on the ID is needed because other
            // places' tickets can carry the same number.
            var found = ((List<TicketSummary>)page.Find(DateTime.Today, called.TicketNumber).Data).Single(item => item.ID == called.TicketID);
            Assert.Equal(new[] { "v" + place.Tag, "Окно 1" }, new[] { found.ServiceName, found.Location });
            // An unknown number yields an empty list rather than an error.
            Assert.Empty((List<TicketSummary>)page.Find(DateTime.Today, "Я999").Data);
            // The last history entry is the Next call made at Window1.
            Assert.Equal("Вызвать следующий", ((TicketInformation)page.History(called.TicketID).Data).HistoryItems.Last().ActionName);

            Assert.Equal(true, Web.Json(page.ReturnToQueue(called.TicketID), "ok"));
            // ReturnToQueue puts the ticket back in state 1 with no window, still in the place's
            // sector.
            Assert.Equal("1||" + place.SectorID, place.Scalar("SELECT CONCAT(StateID, '|', COALESCE(WindowID, ''), '|', SectorID) FROM tic.Ticket WHERE ID = " + called.TicketID));
            Assert.Equal(true, Web.Json(page.Refuse(waiting.TicketID), "ok"));
            // A second Refuse of the same ticket is answered with a message naming its number.
            Assert.Equal("Талон " + waiting.TicketNumber + " уже обслужили", Web.Json(page.Refuse(waiting.TicketID), "message"));
        }

        [Fact]
        public void ManagerWithoutTicketManagementIsRefused()
        {
            var role = Setup.Unique("Viewer");
            // The new role belongs to the Manager module and gets only the View action of the
            // Manager security item; @p0 is the unique role code.
            Setup.Exec("INSERT INTO sec.Role (ModuleId, Code, Name) SELECT Id, @p0, 'Наблюдатель' FROM sec.Module WHERE Code = 'Manager'; "
                       + "INSERT INTO sec.ActionRole (ActionId, RoleId) SELECT a.Id, r.Id FROM sec.\"Action\" a JOIN sec.SecurityItem i ON i.Id = a.SecurityItemId, sec.Role r "
                       + "WHERE i.Code = 'Manager' AND a.Code = 'View' AND r.Code = @p0 AND i.ModuleId = r.ModuleId", role);
            // The role's Id is read back by its code and given to a new user, who signs in with
            // the password set here.
            var user = Security.SignInTests.NewUser("pass", new Role { Id = Convert.ToInt32(Setup.Exec("SELECT Id FROM sec.Role WHERE Code = @p0", role)) });
            Web.SignIn(user.Login, "pass");

            Assert.Null(ZoneTests.Authorize(Web.Controller(new ZoneController()), "Index"));
            Assert.IsType<HttpUnauthorizedResult>(ZoneTests.Authorize(Web.Controller(new TicketManagementController()), "Index"));
        }
    }
}
