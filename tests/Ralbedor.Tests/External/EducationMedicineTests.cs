/*
 * Checks the education and medicine controllers. Assigning a class and seat to a ticket in testing
 * sets the ticket's window and seat and logs an event of type 2, while bad input or a ticket
 * outside testing returns a specific status. The private asynchronous registration is invoked once
 * by reflection. A recorded analysis turns a refused medical passage into an accepted one.
 */
using System;
using Ralbedor.ExternalSystems.Controller;
using Ralbedor.ExternalSystems.Model;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Tests.Admin;
using Xunit;
using static Ralbedor.Tests.External.Ext;

namespace Ralbedor.Tests.External
{
    public class EducationMedicineTests
    {
        /// <summary>Класс (окно группы тестирования) с неповторяющимся номером</summary>
        static int ClassNumber(out int windowID)
        {
            // Random.Next excludes the upper bound, so numbers run from 1000 to int.MaxValue - 1.
            int number = new Random().Next(1000, int.MaxValue);
            // The class is a window of group 4 in sector 401, so its number identifies the window
            // assigned to the ticket.
            windowID = Insert("INSERT INTO adm.Window (WindowGroupID, Number, SectorID, WindowShowModeID) VALUES (4, @p0, 401, 1)", number);
            return number;
        }

        [Fact]
        public void ClassAndSeatAreAssignedToTicketInTesting()
        {
            int windowID;
            int number = ClassNumber(out windowID);
            long ticketID = Ticket(Place.TestBuffer, "Test_pmnt = 4", windowGroupID: 4);

            // Ticket ID, class number and seat are all passed as strings and parsed by the
            // controller.
            var status = new EducationController().SetClassAndPlace(new StoreConnectionType(), ticketID.ToString(), number.ToString(), "12");

            Assert.Equal(EducationRegistrationStatus.Ok, status);
            // The ticket's WindowID becomes the class window, and the seat is stored in
            // ClassPlace.
            Assert.Equal(windowID + " 12", Setup.Exec("SELECT CONCAT(t.WindowID, ' ', a.ClassPlace) FROM tic.Ticket t JOIN ext.TicketAttribute a ON a.TicketID = t.ID WHERE t.ID = @p0", ticketID));
            Assert.Equal("Назначен класс " + number + " и место 12", Setup.Exec("SELECT Message FROM ext.DaltelixEvent WHERE TicketID = @p0 AND EventType = 2", ticketID));
        }

        [Fact]
        public void TicketIsSentToEducationServiceAsynchronouslyByNewController()
        {
            // The method is non-public, hence the reflection; the test passes when the call
            // returns, since Invoke rethrows any exception wrapped in TargetInvocationException.
            var registerAsync = typeof(EducationController).GetMethod("RegistrationTicketAsync", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

            registerAsync.Invoke(new EducationController(), new object[] { Ticket(Place.TestBuffer) });
        }

        [Fact]
        public void ClassIsNotAssignedForWrongInputOrTicketOutsideTesting()
        {
            int windowID;
            string number = ClassNumber(out windowID).ToString();
            string outside = Ticket(Place.Dactyloscopy, windowGroupID: 2).ToString();
            var controller = new EducationController();
            Func<string, string, string, EducationRegistrationStatus> assign = (ticket, classNumber, seat) => controller.SetClassAndPlace(new StoreConnectionType(), ticket, classNumber, seat);

            // Each assert varies one input: a malformed ticket, a class or seat that is not a
            // number, a negative class, an unknown ticket, and finally valid input for a ticket
            // outside testing.
            Assert.Equal(EducationRegistrationStatus.WrongTicketNumber, assign("T1", number, "1"));
            Assert.Equal(EducationRegistrationStatus.WrongClass, assign(outside, "first", "1"));
            Assert.Equal(EducationRegistrationStatus.WrongClassPlace, assign(outside, number, "first"));
            Assert.Equal(EducationRegistrationStatus.WrongClass, assign(outside, "-" + number, "1"));
            Assert.Equal(EducationRegistrationStatus.TicketNotFound, assign(long.MaxValue.ToString(), number, "1"));
            Assert.Equal(EducationRegistrationStatus.TicketWrongPlace, assign(outside, number, "1"));
            // The refused ticket keeps no window, yet an event of type 2 is still logged for it.
            Assert.Equal(DBNull.Value, Setup.Exec("SELECT WindowID FROM tic.Ticket WHERE ID = @p0", outside));
            Assert.NotNull(Setup.Exec("SELECT ID FROM ext.DaltelixEvent WHERE TicketID = @p0 AND EventType = 2", outside));
        }

        [Fact]
        public void RecordedAnalysisLetsTicketIntoMedicalZone()
        {
            int number = new Random().Next(1000, int.MaxValue);
            // An open window of group 32 in sector 503, so the medical zone can serve the ticket.
            Insert("INSERT INTO adm.Window (WindowGroupID, Number, SectorID, WindowShowModeID, StateID) VALUES (32, @p0, 503, 1, 2)", number);
            // Only the third route step, the medical one, is left to do.
            long ticketID = Ticket(Place.CommonBuffer, "Medicine_pmnt = 4").Routes(Done, Done, ToDo, Done);
            string turnstileID = Turnstile(Place.CommonBuffer, Place.MedicalDermatovenerology, WindowGroupType.MedicalDermatovenerology);
            var turnstile = new TurnstileController();

            // Without a recorded analysis the passage is refused with case06.
            Assert.Equal("case06", turnstile.BeginPassage(new StoreConnectionType(), ticketID, turnstileID).CaseKind);
            new MedicineController().SetSuccessOfAnalysis(new StoreConnectionType(), ticketID);
            // After SetSuccessOfAnalysis the same passage is accepted with case16xxx, and an event
            // of type 3 records the analysis.
            var result = turnstile.BeginPassage(new StoreConnectionType(), ticketID, turnstileID);

            Assert.Equal(new object[] { true, "case16xxx" }, new object[] { result.IsSuccess, result.CaseKind });
            Assert.Equal("Сдан анализ мочи", Setup.Exec("SELECT Message FROM ext.DaltelixEvent WHERE TicketID = @p0 AND EventType = 3", ticketID));
        }
    }
}
