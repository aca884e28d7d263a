/*
 * Checks InfomatController against a place, an infomat group and an infomat inserted directly,
 * plus a ticket built with the Ext helpers. The first test reads the infomat's settings, records
 * its activity, and loads the ticket context and history. It compares each field with a value
 * traced back to the setup rows. The second test covers the failure paths: long.MaxValue is used
 * as an id with no ticket row, and an infomat whose group points at place -1 makes GetSettings
 * throw InfomatNotFoundException.
 */
using System;
using Ralbedor.ExternalSystems.Controller;
using Ralbedor.ExternalSystems.Exceptions;
using Ralbedor.ExternalSystems.Model;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Tests.Admin;
using Xunit;
using static Ralbedor.Tests.External.Ext;

namespace Ralbedor.Tests.External
{
    public class InfomatTests
    {
        [Fact]
        public void InfomatReadsItsSettingsReportsActivityAndLooksUpTicket()
        {
            string placeName = Setup.Unique("Зона ");
            // The place id is cast to Place so it can be compared with the Place-typed fields of
            // settings and context.
            var place = (Place)Insert("INSERT INTO adm.Place (Name, Color) VALUES (@p0, '#00aa00')", placeName);
            int groupID = Insert("INSERT INTO adm.InfomatGroup (Name, PlaceID) VALUES (@p0, @p1)", Setup.Unique("Инфоматы "), (int)place);
            int infomatID = Insert("INSERT INTO adm.Infomat (Name, InfomatGroupID, CoordinateX, CoordinateY, Floor) VALUES (@p0, @p1, 10, 20, 2)", Setup.Unique("Инфомат "), groupID);
            // Only the testing leg is left at Next, with sector 400, and the medical leg is
            // archived. That is why the context below expects IsTestRouteReserved true and
            // IsMedicineRouteReserved false.
            long ticketID = Ticket(place, "Test_pmnt = 4, ClassPlace = 7").Routes(Done, Done, Done, ToDo, 400);
            // Exactly one history row is added, so GetTicketHistory must return a single item
            // named after this place.
            Setup.Exec("INSERT INTO tic.TicketHistory (TicketID, ActionID, StateID, PlaceID) VALUES (@p0, 11, 1, @p1)", ticketID, (int)place);
            string number = (string)Setup.Exec("SELECT Number FROM tic.Ticket WHERE ID = @p0", ticketID);
            var controller = new InfomatController();

            var settings = controller.GetSettings(new StoreConnectionType(), infomatID);
            // Coordinates 10 and 20 and floor 2 come from the infomat row inserted above.
            Assert.Equal(new object[] { groupID, 10, 20, 2, place, placeName },
                         new object[] { settings.InfomatGroupID, settings.Location.X, settings.Location.Y, settings.Location.Floor, settings.Location.Place, settings.Location.PlaceName });
            Assert.Equal("Active", controller.UpdateLastActivity(new StoreConnectionType(), infomatID));
            Assert.IsType<DateTime>(Setup.Exec("SELECT LastActivity FROM adm.Infomat WHERE ID = @p0", infomatID));

            var context = controller.LoadContext(new StoreConnectionType(), ticketID, infomatID);
            // Test_pmnt = 4 reads back as DaltelixPmnt.Paid, and ClassPlace = 7 reads back as
            // TicketPlaceOfClass. The status name is taken from tic.TicketState for state 1, the
            // state Ticket gives by default.
            Assert.Equal(new object[] { number, place, placeName, Setup.Exec("SELECT Name FROM tic.TicketState WHERE ID = 1"), true, DaltelixPmnt.Paid, 7, true, false, place },
                         new object[] { context.TicketNumber, context.TicketPlace, context.TicketPlaceName, context.TicketStatusName, context.HasDaltelixEvents,
                                        context.TestPmnt, context.TicketPlaceOfClass, context.IsTestRouteReserved, context.IsMedicineRouteReserved, context.InfomatPlace });

            var info = controller.GetTicketHistory(new StoreConnectionType(), ticketID);
            // PlaceColor is the '#00aa00' stored with the place.
            Assert.Equal(new object[] { number, placeName, "#00aa00", true, true }, new object[] { info.Number, info.Place, info.PlaceColor, info.HasDALTELIXEvents, info.IsActive });
            Assert.Equal(placeName, Assert.Single(info.History).Place);
        }

        [Fact]
        public void UnknownTicketAndInfomatWithoutPlaceAreReported()
        {
            int groupID = Insert("INSERT INTO adm.InfomatGroup (Name, PlaceID) VALUES (@p0, -1)", Setup.Unique("Инфоматы "));
            int infomatID = Insert("INSERT INTO adm.Infomat (Name, InfomatGroupID) VALUES (@p0, @p1)", Setup.Unique("Инфомат "), groupID);
            var controller = new InfomatController();

            // LoadContext reports the unknown ticket even though the infomat it is given has no
            // usable place.
            Assert.Throws<TicketNotFoundException>(() => controller.LoadContext(new StoreConnectionType(), long.MaxValue, infomatID));
            Assert.Throws<TicketNotFoundException>(() => controller.GetTicketHistory(new StoreConnectionType(), long.MaxValue));
            var error = Assert.Throws<InfomatNotFoundException>(() => controller.GetSettings(new StoreConnectionType(), infomatID));
            // The message text is compared literally, so changing its wording breaks this test.
            Assert.Equal("Инфомат с идентификатором " + infomatID + " не найден", error.Message);
        }
    }
}
