/*
 * Holds, for one turnstile pass, the ticket's service, current and previous place, status, window,
 * payment states and routes, together with the turnstile's from and to places and target window
 * group, and reports whether anything remains unpaid.
 */
using System;
using System.Collections.Generic;
using Ralbedor.Kernel.Common.Ticket;

namespace Ralbedor.ExternalSystems.Model
{
    /// <summary>
    /// Контекст выполнения турникета
    /// </summary>
    internal class TurnstileExecutionContext
    {
        #region [ Properties ]

        internal int TicketServiceID { get; set; }

        internal Place TicketPlace { get; set; }

        /// <summary>
        /// Nullable, unlike TicketPlace, so a ticket with no earlier place can be represented.
        /// </summary>
        internal Place? TicketOldPlace { get; set; }

        internal TicketStatus TicketStatus { get; set; }

        internal int? TicketWindowGroupID { get; set; }

        internal int? TicketWindowNumber { get; set; }

        internal int? TicketWindowID { get; set; }

        internal DaltelixPmnt TicketDaltelixPmnt { get; set; }

        internal DaltelixPmnt TicketNzppPmnt { get; set; }

        internal DaltelixPmnt TicketDmsPmnt { get; set; }

        internal int? MaxPeople { get; set; }

        internal DateTime TicketCreateDate { get; set; }

        internal string TicketSectorFullName { get; set; }

        internal string TurnstileMonitorID { get; set; }

        internal Place TurnstileFromPlace { get; set; }

        internal Place TurnstileToPlace { get; set; }

        internal WindowGroupType? TurnstileToWindowGroup { get; set; }

        internal List<TicketRoute> TicketRoutes { get; set; }

        internal TicketRoute BankRoute { get; set; }

        internal TicketRoute DactRoute { get; set; }

        internal TicketRoute MedRoute { get; set; }

        internal TicketRoute TestRoute { get; set; }

        internal List<WindowGroupType> NotPaidServices { get; set; }

        internal bool NarcologyAnalysis { get; set; }

        internal string PlaceName { get; set; }

        internal bool TestInterrupted { get; set; }

        internal bool HasNotPaidServices
        {
            get
            {
                // True when NotPaidServices has any entry or any of the three payment states is
                // Waiting; unlike HaveSomeNotPaid in TicketExecutionContext, the list is read
                // without a null check, so it must be assigned before this property is read or a
                // NullReferenceException is thrown.
                return NotPaidServices.Count>0 ||
                       TicketDaltelixPmnt == DaltelixPmnt.Waiting ||
                       TicketNzppPmnt == DaltelixPmnt.Waiting ||
                       TicketDmsPmnt == DaltelixPmnt.Waiting;
            }
        }

        #endregion [ Properties ]

    }
}
