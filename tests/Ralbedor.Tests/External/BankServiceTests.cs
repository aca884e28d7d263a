/*
 * Runs kiosk bank services through TicketStallController the way the kiosk manager does, and reads
 * the ticket's queue fields back. Returning a bank ticket puts it back in the queue of the place's
 * sector with its service cleared. An extended service goes to an open sector serving it. A ticket
 * outside the bank is refused and left unchanged.
 */
using System;
using Ralbedor.ExternalSystems.Model;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Controller;
using Ralbedor.Kernel.Model;
using Ralbedor.Tests.Kernel;
using Ralbedor.Tests.Admin;
using Xunit;
using static Ralbedor.Tests.External.Ext;

namespace Ralbedor.Tests.External
{
    public class BankServiceTests
    {
        /// <summary>
        /// Service codes passed to AddService to create each kind of bank service.
        /// </summary>
        const string ReturnToBankQueue = "57dca25d-62ef-480d-bba3-0417541b2eee", ExtendedBankService = "2a93c3a7-8759-4884-a883-e1a9718759a0";

        /// <summary>Действие киоска над талоном ticketID, как его выполняет TicketStallManager</summary>
        static ITicketStallExecutionContext Execute(KernelPlace place, int serviceID, long ticketID)
        {
            // EntityID carries the ticket ID as a string.
            var context = new TicketStallExecutionContext { TicketStallID = place.TicketStallID, ServiceID = serviceID, EntityID = ticketID.ToString() };
            new TicketStallController().Execute(new StoreConnectionType(), context);
            return context;
        }

        static string Queue(long ticketID)
        {
            // Returns "ServiceID WindowGroupID SectorID StateID"; MySQL's CONCAT_WS skips NULLs,
            // so a ticket with no service, group or sector reads "0 1".
            return (string)Setup.Exec("SELECT CONCAT_WS(' ', ServiceID, WindowGroupID, SectorID, StateID) FROM tic.Ticket WHERE ID = @p0", ticketID);
        }

        [Fact]
        public void TicketReturnsToBankQueueInLeastBusySector()
        {
            var place = new KernelPlace();
            int serviceID = place.AddService(ReturnToBankQueue, 1, null);
            // A bank ticket in state 3, which the return is expected to change to state 1.
            long ticketID = Ticket(Place.Bank, stateID: 3);

            var context = Execute(place, serviceID, ticketID);

            Assert.True(context.IsSuccess);
            Assert.Equal("пройдите в s" + place.Tag, context.ResultMessage);
            // Service 0, the place's group and sector, and state 1 mean the ticket waits again in
            // the place's queue.
            Assert.Equal("0 " + place.GroupID + " " + place.SectorID + " 1", Queue(ticketID));
        }

        [Fact]
        public void ExtendedServiceGoesToOpenSectorServingIt()
        {
            var place = new KernelPlace();
            int serviceID = place.AddService(ExtendedBankService, 1, null);
            // Marks the new service as extended.
            place.Exec("UPDATE adm.Service SET IsExtended = 1 WHERE ID = " + serviceID);
            // Logging window 1 in opens the place's sector, which the extended service needs.
            place.Login(place.Window1);
            long ticketID = Ticket(Place.Bank);

            var context = Execute(place, serviceID, ticketID);

            Assert.Equal("пройдите в s" + place.Tag, context.ResultMessage);
            Assert.Equal(serviceID + " " + place.GroupID + " " + place.SectorID + " 1", Queue(ticketID));
        }

        [Fact]
        public void BankServiceIsRefusedToTicketOutsideBank()
        {
            var place = new KernelPlace();
            int serviceID = place.AddService(ExtendedBankService, 1, null);
            long ticketID = Ticket(Place.SingleWindow);

            // The refusal is a plain Exception carrying the message shown to the customer.
            var error = Assert.Throws<Exception>(() => Execute(place, serviceID, ticketID));

            Assert.Equal("Вы не можете получить данную услугу", error.Message);
            // The ticket's queue fields are left as they were.
            Assert.Equal("0 1", Queue(ticketID));
        }
    }
}
