/*
 * Checks the consumer app's infomat controller against the database. A newly inserted infomat is
 * listed as failed until it polls, its page shows the location taken from the group's place and
 * its own coordinates and floor, and ticket info names the next destination. A ticket in the
 * common buffer is sent through the turnstile, while a cabinet ticket is sent to its sector.
 */
using System;
using System.Web.Mvc;
using Ralbedor.Consumer.WebApp.Controllers;
using Ralbedor.ExternalSystems.Model;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Tests.Admin;
using Ralbedor.Tests.External;
using Xunit;

namespace Ralbedor.Tests.Consumer
{
    public class InfomatTests
    {
        [Fact]
        public void InfomatPageShowsItsPlaceLeavesFailureDashboardAndTellsWhereTicketGoes()
        {
            // The group is placed at place 1, whose name the page is expected to show.
            int groupID = Ext.Insert("INSERT INTO adm.InfomatGroup (Name, PlaceID) VALUES (@p0, 1)", Setup.Unique("Инфоматы "));
            int id = Ext.Insert("INSERT INTO adm.Infomat (Name, InfomatGroupID, CoordinateX, CoordinateY, Floor) VALUES (@p0, @p1, 10, 20, 2)", Setup.Unique("Инфомат "), groupID);
            var failures = new Ralbedor.Kernel.Admin.Controller.InfomatController();
            var infomat = App.Controller<InfomatController>();
            // A new infomat has reported no activity yet, so the admin failure list includes it.
            Assert.Contains(failures.GetFailureList(new StoreConnectionType()), item => item.ID == id);

            var settings = (InfomatSettings)Assert.IsType<ViewResult>(infomat.Infomat(id)).Model;
            Assert.Equal(new object[] { Setup.Exec("SELECT Name FROM adm.Place WHERE ID = 1"), 2, 10, 20 },
                         new object[] { settings.Location.PlaceName, settings.Location.Floor, settings.Location.X, settings.Location.Y });
            // A poll from the device counts as activity and takes it off the failure list.
            infomat.QueryInfomatInfo(id);
            Assert.DoesNotContain(failures.GetFailureList(new StoreConnectionType()), item => item.ID == id);

            var info = App.Json(infomat.GetTicketInfo(id, Ext.Ticket(Place.SingleWindow, windowGroupID: 1)));
            Assert.Contains("Регистрация", (string)info["InfomatLocationMessage"]);
            Assert.StartsWith("Пройдите в ", (string)info["NextAction"]);
            // An ID that no infomat has, -1, still returns the page, carrying a "not found"
            // message instead of throwing.
            Assert.Contains("не найден", (string)((ViewResult)App.Controller<InfomatController>().Infomat(-1)).ViewBag.Message);
        }

        [Fact]
        public void InfomatSendsPaidTestAndMedicineThroughTurnstileAndCabinetTicketToItsSector()
        {
            // Each call inserts a new group at the given place and an infomat in that group, and
            // returns the infomat's ID.
            Func<Place, int> infomatAt = place => Ext.Insert("INSERT INTO adm.Infomat (Name, InfomatGroupID) VALUES (@p0, @p1)", Setup.Unique("Инфомат "),
                Ext.Insert("INSERT INTO adm.InfomatGroup (Name, PlaceID) VALUES (@p0, @p1)", Setup.Unique("Инфоматы "), (int)place));

            var hall = App.Json(App.Controller<InfomatController>().GetTicketInfo(infomatAt(Place.CommonBuffer),
                Ext.Ticket(Place.CommonBuffer, "Dactylography_pass = 2, Test_pmnt = 4, Medicine_pmnt = 4")));
            var cabinet = App.Json(App.Controller<InfomatController>().GetTicketInfo(infomatAt(Place.MedicalBiomaterial),
                Ext.Ticket(Place.MedicalBiomaterial, "Medicine_pmnt = 4", windowGroupID: 33)));

            // The same controller call gives the turnstile instruction for the common-buffer
            // ticket and a sector instruction for the cabinet ticket.
            Assert.Equal("Пройдите через турникет и следите за вызовом на табло.", hall["NextAction"]);
            Assert.StartsWith("Пройдите в ", (string)cabinet["NextAction"]);
        }
    }
}
