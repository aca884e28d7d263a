/*
 * Issues a ticket in a window group and sends the customer to a specific window. It checks for a
 * least busy sector in the group and fails early with a message if there is none. Otherwise it
 * generates the number, picks the least busy window of the same group and creates the ticket with
 * both the sector and the window. The window number read back from the new ticket row is
 * zero-padded and placed into the result message.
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
    [Export(typeof(ITicketStallAction))]
    public class AssignmentToWindow : ITicketStallAction {
        private TicketStallData _data;
        private WindowQueueController _windowQueueController;

        #region Конструктор
        public AssignmentToWindow() {
            _data = new TicketStallData();
            _windowQueueController = new WindowQueueController();
        }
        #endregion // Конструктор

        #region Свойства

        public System.Guid SystemID {
            get { return new System.Guid("1B912F28-C04A-44EC-93F1-21471F0B18A7"); }
        }

        public string Name { 
            get { return "Назначение на группу окон"; }
        }

        #endregion // Свойства

        #region Методы

        public void Execute(IStoreConnection storeConnection, ITicketStallExecutionContext executionContext) {
            #region Выдача талона

            // The sentinel is checked before GenerateNextNumber, so a failed request uses up no
            // ticket number.
            var lessBusySectorID = _windowQueueController.GetLessBusyWindowGroupSector(storeConnection, executionContext.WindowGroupID);
            if (lessBusySectorID == -1) {
                executionContext.IsSuccess = false;
                executionContext.ResultMessage = "Нет открытых окон";
                return;
            }

            executionContext.GenerateNextNumber(storeConnection);

            // The window is chosen in a separate controller call, also from WindowGroupID, and it
            // is passed to CreateTicket together with the sector found above.
            var lessBusyWindowID = _windowQueueController.GetLessBusyWindow(storeConnection, executionContext.WindowGroupID);
            var windowNumber = 0;
            
            using (var ticketReader = _data.CreateTicket(storeConnection, executionContext.TicketNumber, executionContext.ServiceID,
                executionContext.WindowGroupID, lessBusyWindowID, executionContext.PlaceID, lessBusySectorID)
            ) {
                ticketReader.Read();
                executionContext.TicketID = ticketReader.GetValue<long>("ID");
                // The window number comes from the created ticket row and not from the controller
                // result.
                windowNumber = ticketReader.GetValue<int>("WindowNumber");
                executionContext.CreateDate = ticketReader.GetValue<System.DateTime>("CreateDate");
            }

            var sWindowNumber = windowNumber.ToString();
            // PadLeft only widens, so 7 becomes "007" while 1234 stays "1234".
            sWindowNumber = sWindowNumber.PadLeft(3, '0');
            executionContext.IsSuccess = true;
            // The type and the padded number are joined with no space, so type "К" with window 7
            // gives "К007".
            executionContext.ResultMessage = string.Format("Пройдите в {0}, в {1}{2}", executionContext.WindowGroupName, executionContext.WindowGroupType, sWindowNumber);
            #endregion // Выдача талона
        }

        #endregion // Методы
    }
}
