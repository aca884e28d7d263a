/*
 * Issues a ticket for a service within a window group. It asks the window queue controller for the
 * least busy sector of the context's window group and stops with an unsuccessful result if none is
 * found. Otherwise it advances the ticket number on the context and creates the ticket row through
 * TicketStallData with no window assigned. It then copies the new ticket's ID, creation time and
 * sector name back into the same context, which carries both the inputs and the results.
 */
#region using

using System;
using System.ComponentModel.Composition;

using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Controller;
using Ralbedor.Kernel.Data;
using Ralbedor.Kernel.Model;

#endregion // using

namespace Ralbedor.Kernel.Action.TicketStall {
    /// <summary>
    /// Выдача талона на сектор
    /// </summary>
    [Export(typeof(ITicketStallAction))]
    internal class AssignmentToSector : ITicketStallAction {
        private TicketStallData _data;
        private WindowQueueController _windowQueueController;

        #region Конструктор
        /// <summary>
        /// Each instance builds its own data and controller objects, so nothing is shared between
        /// instances of this action.
        /// </summary>
        public AssignmentToSector() {
            _data = new TicketStallData();
            _windowQueueController = new WindowQueueController();
        }
        #endregion // Конструктор

        #region Свойства

        public System.Guid SystemID {
            get { return new System.Guid("57C40CC7-7ED6-4BBF-8BFB-F87103FF5348"); }
        }

        public string Name { 
            get { return "Назначение на группу окон"; }
        }

        #endregion // Свойства

        #region Методы

        public void Execute(IStoreConnection storeConnection, ITicketStallExecutionContext executionContext) {
            #region Выдача талона

            var lessBusySectorID = _windowQueueController.GetLessBusyWindowGroupSector(storeConnection, executionContext.WindowGroupID);
            // The -1 result is checked before GenerateNextNumber, so a request that fails here
            // uses up no ticket number.
            if (lessBusySectorID == -1) {
                executionContext.IsSuccess = false;
                executionContext.ResultMessage = "Нет открытых окон";
                return;
            }

            // This must run before CreateTicket, because CreateTicket reads
            // executionContext.TicketNumber, which this call fills.
            executionContext.GenerateNextNumber(storeConnection);
            
            var windowGroupSectorFullName = string.Empty;

            // The window argument is null, so the ticket is bound to the sector only and not to a
            // particular window.
            using (var ticketReader = _data.CreateTicket(storeConnection, executionContext.TicketNumber, executionContext.ServiceID,
                executionContext.WindowGroupID, null, executionContext.PlaceID, lessBusySectorID)
            ) {
                ticketReader.Read();
                windowGroupSectorFullName = ticketReader.GetValue<string>("SectorFullName");
                executionContext.TicketID = ticketReader.GetValue<long>("ID");
                executionContext.CreateDate = ticketReader.GetValue<System.DateTime>("CreateDate");
            }

            executionContext.IsSuccess = true;
            // For example, a SectorFullName of "Сектор 2" gives the message "пройдите в Сектор 2".
            executionContext.ResultMessage = string.Format("пройдите в {0}", windowGroupSectorFullName);
            #endregion // Выдача талона
        }

        #endregion // Методы
    }
}
