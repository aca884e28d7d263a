/*
 * Carries a ticket's place, status, window assignment, creation date, routes and payment
 * attributes as freely settable properties, and derives from them one flag that reports whether
 * any payment is still pending.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Ralbedor.Kernel.Common.Ticket;

namespace Ralbedor.ExternalSystems.Model
{
    public class TicketExecutionContext
    {
        #region [ Etc. ]

        /// <summary>
        /// Получить или задать местоположение талона
        /// </summary>
        public Place TicketPlace { get; set; }

        public string TicketPlaceName { get; set; }

        public TicketStatus TicketStatus { get; set; }

        public int? TicketWindowGroupID { get; set; }

        public int? TicketWindowNumber { get; set; }

        public DateTime TicketCreateDate { get; set; }

        public string TicketSectorFullName { get; set; }

        public List<TicketRoute> TicketRoutes { get; set; }

        public TicketRoute BankRoute { get; set; }

        public TicketRoute DactRoute { get; set; }

        public TicketRoute MedRoute { get; set; }

        public TicketRoute TestRoute { get; set; }

        public List<WindowGroupType> NotPaidServices { get; set; }

        public AdditionalAttributesDaltelix NZPPPaid {get;set;}

        public AdditionalAttributesDaltelix DALTELIXServicePaid {get;set;}

        public AdditionalAttributesDaltelix DMSPaid {get;set;}

        public bool NarcologyAnalysis { get; set; }

        public bool HaveSomeNotPaid
        {
            get
            {
                // True as soon as any of the three payment attributes equals Waiting or
                // NotPaidServices has at least one entry; a null list counts as empty, so with no
                // Waiting attribute and a null list the result is false rather than an exception.
                return NZPPPaid == AdditionalAttributesDaltelix.Waiting || 
                       DALTELIXServicePaid == AdditionalAttributesDaltelix.Waiting || 
                       DMSPaid == AdditionalAttributesDaltelix.Waiting ||
                       (NotPaidServices != null && NotPaidServices.Any());
            }
        }

        #endregion [ Etc. ]
    }
}
