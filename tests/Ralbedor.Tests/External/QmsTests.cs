/*
 * Exercises the QMS side: QMSService.eventFired with hand-built notifications, plus QMSController
 * and TurnstileController calls. Each result is checked by reading back the tables those calls
 * write: tic.TicketRoute, ext.TicketAttribute, ext.DaltelixEvent, ext.TicketSubscription,
 * ext.TrackTicket and ext.PlaceLog. Tickets and routes come from the Ext helpers. The Theory
 * starts every leg at Custom so that the one leg an event touches stands out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralbedor.ExternalSystems.Controller;
using Ralbedor.ExternalSystems.Model;
using Ralbedor.ExternalSystems.Service;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Common.Ticket;
using Ralbedor.Tests.Admin;
using Xunit;
using static Ralbedor.Tests.External.Ext;

namespace Ralbedor.Tests.External
{
    public class QmsTests
    {
        /// <summary>Запрос ММС: пары "код", "параметры"</summary>
        static eventFiredRequest Request(long ticketID, params string[] codeAndParams)
        {
            // Codes and parameters alternate in codeAndParams. Length / 2 rounds down, so three
            // strings build one event and the odd last string is dropped.
            return new eventFiredRequest
            {
                eventFiredNotification = new eventFiredNotification
                {
                    ticketId = ticketID.ToString(),
                    @event = Enumerable.Range(0, codeAndParams.Length / 2)
                        .Select(i => new eventFiredNotificationEvent { code = codeAndParams[2 * i], @params = codeAndParams[2 * i + 1] }).ToArray()
                }
            };
        }

        [Fact]
        public void FirstEventCreatesTicketRouteAndRecordsPayments()
        {
            // The ticket has no attributes and no routes, so the first event itself has to create
            // both.
            long ticketID = Ticket(Place.SingleWindow);

            var result = new QMSService().eventFired(Request(ticketID, "Test_pmnt", "status=paid", "Med_pmnt", "status=waiting", "Dacto_pass", "status=failed"));

            Assert.True(result.IsSuccess);
            // Legs are read in the order bank, dactyloscopy, medical, testing. Med_pmnt waiting
            // puts the medical leg at WaitEvent, and the other legs end at Next.
            Assert.Equal(new[] { ToDo, ToDo, TicketRouteCompleteMode.WaitEvent, ToDo }, new[] { 3, 2, 32, 4 }.Select(group => Route(ticketID, group)).ToArray());
            // In CONCAT_WS order the columns are testing payment, medical payment, dactyloscopy
            // payment, dactyloscopy pass and bank payment. The values 4 and 3 match what other
            // tests read back as Paid and Waiting.
            Assert.Equal("4 3 4 1 3", Setup.Exec("SELECT CONCAT_WS(' ', Test_pmnt, Medicine_pmnt, Dactylography_pmnt, Dactylography_pass, Bank_pmnt) FROM ext.TicketAttribute WHERE TicketID = @p0", ticketID));
            // Each event is logged as "code=params; ", trailing separator included, and all events
            // go into one message row of EventType 1.
            Assert.Equal("Test_pmnt=status=paid; Med_pmnt=status=waiting; Dacto_pass=status=failed; ",
                         Setup.Exec("SELECT Message FROM ext.DaltelixEvent WHERE TicketID = @p0 AND EventType = 1", ticketID));
        }

        [Fact]
        public void EventForUnknownTicketIsReported()
        {
            // An unknown ticket is reported through TicketNotFound on the result rather than by an
            // exception.
            var result = new QMSService().eventFired(Request(long.MaxValue, "Test_pmnt", "status=paid"));

            Assert.True(result.TicketNotFound);
            Assert.False(result.IsSuccess);
        }

        [Theory]
        [InlineData("Dacto_pass", "status=passed", 2, TicketRouteCompleteMode.Archive)]
        [InlineData("Dacto_pass", "status=failed", 2, TicketRouteCompleteMode.Next)]
        [InlineData("Test_pmnt", "status=noneed", 4, TicketRouteCompleteMode.Archive)]
        [InlineData("Test_pmnt", "status=waiting", 4, TicketRouteCompleteMode.WaitEvent)]
        [InlineData("Test_pmnt", "status=paid", 4, TicketRouteCompleteMode.Next)]
        [InlineData("Test_pass", "status=interrupted", 4, TicketRouteCompleteMode.Next)]
        [InlineData("Test_pass", "status=success", 4, TicketRouteCompleteMode.Archive)]
        [InlineData("Test_pass", "status=failed", 4, TicketRouteCompleteMode.WaitEvent)]
        [InlineData("Med_pmnt", "status=noneed", 32, TicketRouteCompleteMode.Archive)]
        [InlineData("Med_pmnt", "status=waiting", 32, TicketRouteCompleteMode.WaitEvent)]
        [InlineData("Med_pmnt", "status=paid", 32, TicketRouteCompleteMode.Next)]
        [InlineData("Med_pass", "status=passed", 32, TicketRouteCompleteMode.Custom)]
        [InlineData("Med_pass", "status=interrupted", 32, TicketRouteCompleteMode.Archive)]
        public void RouteCompleteModeFollowsEvent(string code, string parameters, int toWindowGroupID, TicketRouteCompleteMode mode)
        {
            // Every leg starts at Custom. Only the Med_pass passed row expects Custom afterwards,
            // so that event leaves the medical leg reading Custom.
            var custom = TicketRouteCompleteMode.Custom;
            long ticketID = Ticket(Place.CommonBuffer, "Bank_pmnt = 4").Routes(custom, custom, custom, custom);

            new QMSService().eventFired(Request(ticketID, code, parameters));

            // Each row names the ToWindowGroupID of the leg it checks: 2 for dactyloscopy, 4 for
            // testing and 32 for medical.
            Assert.Equal(mode, Route(ticketID, toWindowGroupID));
        }

        [Fact]
        public void PaymentAtBankTerminalTakesTicketOutOfBankQueue()
        {
            // The ticket starts in window group 3 with Nzpp_pmnt 3.
            long ticketID = Ticket(Place.Bank, "Nzpp_pmnt = 3", windowGroupID: 3).Routes(Done, Done, Done, Done);

            new QMSService().eventFired(Request(ticketID, "NZPP_pmnt", "status=paid", "PI_requested", "status=bank_terminal"));

            // COALESCE prints a null WindowGroupID as '-', so "-4" means the ticket left its
            // window group and Nzpp_pmnt became 4.
            Assert.Equal("-4", Setup.Exec("SELECT CONCAT(COALESCE(t.WindowGroupID, '-'), a.Nzpp_pmnt) FROM tic.Ticket t JOIN ext.TicketAttribute a ON a.TicketID = t.ID WHERE t.ID = @p0", ticketID));
        }

        [Fact]
        public void TicketSubscribesToEventsAndUnsubscribes()
        {
            long ticketID = Ticket(Place.SingleWindow);
            var controller = new QMSController();

            controller.SubscribeTicket(new StoreConnectionType(), ticketID, new[] { "CLOSE", "HOLD", "UNHOLD" });
            // Only HOLD is removed, so GROUP_CONCAT sorted by EventType yields the two remaining
            // events.
            controller.UnSubscribeTicket(new StoreConnectionType(), ticketID, new[] { "HOLD" });

            Assert.Equal("CLOSE,UNHOLD", Setup.Exec("SELECT GROUP_CONCAT(EventType ORDER BY EventType) FROM ext.TicketSubscription WHERE TicketID = @p0", ticketID));
        }

        [Fact]
        public void CompletedTicketIsReportedUntilMarkedSent()
        {
            // GetCompletedTickets reports state 200 as TicketStatus.Archive.
            long ticketID = Ticket(Place.CommonBuffer, "Bank_pmnt = 4", stateID: 200);
            var controller = new QMSController();

            Assert.Equal(TicketStatus.Archive, controller.GetCompletedTickets(new StoreConnectionType(), DateTime.Today)[ticketID]);
            // After UpdateSentData the ticket drops out of the list, which is queried here with a
            // null date.
            controller.UpdateSentData(new StoreConnectionType(), ticketID, "DALTELIX");

            Assert.DoesNotContain(ticketID, controller.GetCompletedTickets(new StoreConnectionType(), null).Keys);
        }

        [Fact]
        public void TrackedTicketIsSavedAndMovedByTurnstilePassage()
        {
            long ticketID = Ticket(Place.SingleWindow).Routes(ToDo, Done, Done, Done);

            new QMSController().TrackTickets(new StoreConnectionType(), new List<TrackTicket> { new TrackTicket { TicketID = ticketID, Number = "А017", Flags = "bank;dact" } });
            // The passage runs after TrackTickets. The assertion reads Number, Flags and PlaceID
            // from the tracked row and expects place 1.
            new TurnstileController().BeginPassage(new StoreConnectionType(), ticketID, Turnstile(Place.SingleWindow, Place.BankBuffer));

            Assert.Equal("А017 bank;dact 1", Setup.Exec("SELECT CONCAT_WS(' ', Number, Flags, PlaceID) FROM ext.TrackTicket WHERE TicketID = @p0", ticketID));
        }

        [Fact]
        public void QueriesReadTicketPlaceInfoHistoryAndSuggestedOrder()
        {
            long ticketID = Ticket(Place.MedicalPhthisiatry, "Test_pmnt = 4, Medicine_pmnt = 3");
            // Two PlaceLog stays are added: a closed one in place 9, entered five minutes earlier
            // from place 1, and an open one in place 31, entered from 9. The history below returns
            // them in that order, and only the first has an ExitDate.
            Setup.Exec("INSERT INTO ext.PlaceLog (TicketID, PlaceID, FromPlaceID, EnterDate, ExitDate) VALUES (@p0, 9, 1, NOW() - INTERVAL 5 MINUTE, NOW()), (@p0, 31, 9, NOW(), NULL)", ticketID);
            long routedID = Ticket(Place.SingleWindow).Routes(ToDo, ToDo, ToDo, Done);
            var controller = new QMSController();

            Assert.Equal(Place.MedicalDermatovenerology, controller.GetTicketPlace(new StoreConnectionType(), ticketID));
            var info = controller.GetTicketInfo(new StoreConnectionType(), ticketID);
            Assert.Equal(new object[] { true, DaltelixPmnt.Paid, DaltelixPmnt.Waiting }, new object[] { info.HasRoutes, info.TestPmnt, info.MedicinePmnt });
            var history = controller.GetPlaceHistory(new StoreConnectionType(), ticketID);
            Assert.Equal(new[] { Place.CommonBuffer, Place.MedicalPhthisiatry }, history.Select(item => item.Place).ToArray());
            Assert.Equal(new[] { true, false }, history.Select(item => item.ExitDate.HasValue));
            // The ticket created above sits in MedicalPhthisiatry, so that place's count is at
            // least one.
            Assert.True(controller.GetPlaceLoaded(new StoreConnectionType()).Single(load => load.Place == Place.MedicalPhthisiatry).PeopleCount > 0);
            // routedID has its bank, dactyloscopy and medical legs open and its testing leg
            // archived. The expected suggestion is these four places in this order.
            Assert.Equal(new[] { Place.BankBuffer, Place.Bank, Place.Dactyloscopy, Place.MedicalNarcology }, controller.GetTicketOptimalLoad(new StoreConnectionType(), routedID).ToArray());
        }
    }
}
