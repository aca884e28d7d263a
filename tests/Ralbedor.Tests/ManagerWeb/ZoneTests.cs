/*
 * Checks the manager's zone pages and holds helpers shared with ReportTests and
 * TicketManagementTests. Scene builds a StatScene, puts its place into the Reception security role
 * and signs the manager in. Authorize runs a controller's AuthorizeAttribute filters by hand for
 * one action, and Json unwraps a ContentResult into dictionaries and arrays. The tests cover
 * sign-in redirects, the zone, sector and window views, the window detail JSON and forcing a
 * window closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using System.Web.Security;
using Ralbedor.Kernel.Common.Ticket;
using Ralbedor.Kernel.Common.Window;
using Ralbedor.Kernel.Model;
using Ralbedor.Kernel.Statistics.Model;
using Ralbedor.Manager.WebApp.Controllers;
using Ralbedor.Tests.AdminWeb;
using Ralbedor.Tests.Statistics;
using Xunit;

namespace Ralbedor.Tests.ManagerWeb
{
    /// <summary>Зоны, участки и окна так, как их видит вошедший менеджер manager зоны Reception</summary>
    [Collection("Statistics")]
    public class ZoneTests
    {
        /// <summary>Место теста в зоне Reception; менеджер вошёл в приложение</summary>
        internal static StatScene Scene()
        {
            var scene = new StatScene();
            // Setting SecurityRole to Reception is what places the scene's place in the manager's
            // zone.
            scene.Exec("UPDATE adm.Place SET SecurityRole = 'Reception' WHERE ID = " + scene.PlaceID);
            Web.SignIn("manager", "manager");
            return scene;
        }

        static ZoneController Zone()
        {
            return Web.Controller(new ZoneController());
        }

        /// <summary>Итог проверки полномочий, объявленных на контроллере, для его действия action</summary>
        internal static ActionResult Authorize(Controller controller, string action)
        {
            // Builds the authorization context from the controller's own context and the
            // descriptor of the named action, as MVC does before running an action.
            var context = new AuthorizationContext(controller.ControllerContext,
                new ReflectedControllerDescriptor(controller.GetType()).FindAction(controller.ControllerContext, action));
            // Only class-level AuthorizeAttribute filters run, inherited ones included. A null
            // Result afterwards means every filter let the request through.
            foreach (IAuthorizationFilter filter in controller.GetType().GetCustomAttributes(typeof(AuthorizeAttribute), true))
                filter.OnAuthorization(context);
            return context.Result;
        }

        internal static dynamic Json(ActionResult result)
        {
            var content = Assert.IsType<ContentResult>(result);
            Assert.Equal("application/json", content.ContentType);
            // MaxJsonLength is raised to int.MaxValue for large report payloads. DeserializeObject
            // returns objects as dictionaries and arrays as object[].
            return new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.DeserializeObject(content.Content);
        }

        [Fact]
        public void ManagerSignsInToTheZonesAndOut()
        {
            Web.NewRequest(null);
            var signIn = Web.Controller(new AccountController()).Login(new Ralbedor.Kernel.Security.Model.User { Login = "manager", Password = "manager" }, "http://example.org/zones");
            Assert.Equal("/", Assert.IsType<RedirectResult>(signIn).Url);
            Web.NewRequest(null);
            signIn = Web.Controller(new AccountController()).Login(new Ralbedor.Kernel.Security.Model.User { Login = "manager", Password = "manager" }, "http://127.0.0.1/Zone/Index");
            Assert.Equal("http://127.0.0.1/Zone/Index", Assert.IsType<RedirectResult>(signIn).Url);
            Web.SignIn("manager", "manager");
            Assert.Null(Authorize(Zone(), "Index"));

            // A session is added before Logout. The next request then carries the forms cookie
            // from the logout response, so the check runs with the cookie Logout left.
            Web.AddSession();
            Assert.Equal("/", Assert.IsType<RedirectResult>(Web.Controller(new AccountController()).Logout()).Url);
            Web.NewRequest(HttpContext.Current.Response.Cookies.Get(FormsAuthentication.FormsCookieName));
            Assert.IsType<HttpUnauthorizedResult>(Authorize(Zone(), "Index"));
        }

        [Fact]
        public void ZonesShowTheManagersPlacesWithTheirLoad()
        {
            var scene = Scene();
            scene.Login(scene.Window1);
            scene.Issue();

            Place place = ((List<Place>)Assert.IsType<ViewResult>(Zone().Index()).Model).Single(p => p.ID == scene.PlaceID);

            // WindowCount counts both of the place's windows, ActiveWindowCount only the logged-in
            // Window1, and Waiting the one issued ticket.
            Assert.Equal(2, place.WindowCount);
            Assert.Equal(1, place.ActiveWindowCount);
            Assert.Equal(1, place.Waiting);
        }

        [Fact]
        public void ZoneShowsItsSectorsOrGoesStraightToItsOnlySector()
        {
            var scene = Scene();
            // With a single sector, Sectors redirects straight to the Windows action for it; once
            // a second sector is inserted, it renders the list instead.
            var redirect = Assert.IsType<RedirectToRouteResult>(Zone().Sectors(scene.PlaceID));
            Assert.Equal("Windows", redirect.RouteValues["action"]);
            Assert.Equal(scene.SectorID, redirect.RouteValues["sectorID"]);

            int second = scene.Insert("INSERT INTO adm.Sector (FullName, PlaceID) VALUES ('t{0}', " + scene.PlaceID + ")");
            var view = Assert.IsType<ViewResult>(Zone().Sectors(scene.PlaceID));

            Assert.Equal(new[] { scene.SectorID, second }, ((List<PlaceSector>)view.Model).Select(s => s.ID));
            Assert.Equal("p" + scene.Tag, view.ViewBag.Header);
        }

        [Fact]
        public void SectorShowsItsWindowsWithStateAndCurrentTicket()
        {
            var scene = Scene();
            // An opened window is created with the M001 ticket, in WindowProcessing, as its
            // current ticket.
            int window = scene.Window(5, WindowState.Opened, true, scene.Ticket(TicketStatus.WindowProcessing, DateTime.Now, number: "M001"));

            var view = Assert.IsType<ViewResult>(Zone().Windows(scene.PlaceID, scene.SectorID));

            PlaceWindow shown = ((List<PlaceWindow>)view.Model).Single(w => w.ID == window);
            Assert.Equal(WindowState.Opened, shown.Status);
            Assert.Equal("u" + scene.Tag, shown.Login);
            Assert.Equal("M001", shown.TicketNumber);
            Assert.Equal(new[] { "p" + scene.Tag, "s" + scene.Tag }, (string[])view.ViewBag.Names);
        }

        [Fact]
        public void WindowDetailAndHistoryComeAsJsonWithNamedActions()
        {
            var scene = Scene();
            long ticket = scene.Ticket(TicketStatus.WindowProcessing, DateTime.Now, number: "M002");
            int window = scene.Window(6, WindowState.Opened, true, ticket);
            scene.Exec("UPDATE tic.Ticket SET WindowID = " + window + " WHERE ID = " + ticket);
            scene.Action(ticket, window, TicketAction.Complete, DateTime.Now, processingTime: 70);
            DateTime day = StatScene.PastDay().AddHours(10);
            scene.WindowAction(window, WindowState.Paused, day);

            // 70 for the processing time shows as 01:10 in ProcessingTimeAverage, and the Complete
            // action heads the history.
            var detail = Json(Zone().WindowDetail(window));

            Assert.Equal("M002", detail["TicketNumber"]);
            Assert.Equal("Обслуживание", detail["WorkflowStatus"]["Name"]);
            Assert.Equal("01:10", detail["ProcessingTimeAverage"]);
            Assert.Equal(1, detail["Completed"]);
            Assert.Equal("Завершение обслуживания", detail["History"][0]["Action"]["Name"]);
            // The pause is recorded on a past day, so GetWindowHistory is asked for that date.
            Assert.Equal("Перерыв", Json(Zone().GetWindowHistory(window, day.Date))[0]["Action"]["Name"]);
        }

        [Fact]
        public void ManagerForceClosesAnOperatorsWindow()
        {
            var scene = Scene();
            scene.Login(scene.Window1);
            long ticket = scene.Issue().TicketID;
            scene.Act(scene.Window1, null, TicketAction.Next);

            // LogoutWindow closes Window1 while it holds a called ticket. The window returns to
            // state 1 with no current ticket, the ticket ends in SystemRefuse, and the manager is
            // sent back to Windows.
            var redirect = Assert.IsType<RedirectToRouteResult>(Zone().LogoutWindow(scene.Window1, scene.PlaceID, scene.SectorID));

            Assert.Equal("Windows", redirect.RouteValues["action"]);
            Assert.Equal("1|", scene.Scalar("SELECT CONCAT(StateID, '|', COALESCE(CurrentTicketID, '')) FROM adm.Window WHERE ID = " + scene.Window1));
            Assert.Equal((int)TicketStatus.SystemRefuse, Convert.ToInt32(scene.Scalar("SELECT StateID FROM tic.Ticket WHERE ID = " + ticket)));
        }
    }
}
