#region using

using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Common.Ticket;
using Ralbedor.Kernel.Data;
using Ralbedor.Kernel.Exceptions;
using Ralbedor.Kernel.Model;
#endregion // using

namespace Ralbedor.Kernel.Action.Window {
    public class CallTicket : BaseAction {
        private WindowData _data;
        
        #region Конструктор
        public CallTicket() {
            _data = new WindowData();
        }
        #endregion // Конструктор

        #region Методы

        public override void Execute(IStoreConnection storeConnection, IWindowExecutionContext executionContext) {

            #region Анализ данных

            if (executionContext.WindowCurrentTicketID != null) {
                throw new WindowException(
                    WindowException.YOU_WORKING_WITH_ANATHER_TICKET, executionContext.WindowCurrentTicketID.Value
                );
            }

            if (executionContext.TicketStatus == TicketStatus.Refused) {
                throw new WindowException(WindowException.TICKET_REFUSED, executionContext.TicketNumber);
            }

            if (executionContext.TicketStatus == TicketStatus.Archive
                || (executionContext.TicketWindowGroupID == null && !executionContext.IsNewAlg)) {
                throw new WindowWarningException(WindowWarningException.TICKET_COMPLETED, executionContext.TicketNumber);
            }

            if (executionContext.TicketStatus != TicketStatus.Walking && executionContext.TicketStatus != TicketStatus.WindowHoldOver) {
                throw new WindowWarningException(WindowWarningException.TICKET_PROCESSING_ANOTHER_OPERATOR, executionContext.TicketNumber);
            }

            if (executionContext.TicketWindowGroupID != executionContext.CallingWindowGroupID && !executionContext.IsNewAlg) {
                throw new WindowException(WindowException.DIFFERENT_WORKGROUP, executionContext.TicketWindowGroupID.Value, executionContext.CallingWindowGroupID);
            }

            if (executionContext.CallingWindowSectorID != executionContext.TicketSectorID) {
                throw new WindowException(
                    WindowException.DIFFERENT_SECTOR, executionContext.TicketSectorID, executionContext.CallingWindowSectorID
                );
            }
            #endregion // Анализ данных

            _data.CallTicket(storeConnection, executionContext.TicketID.Value, executionContext.CallingWindowID);
            executionContext.TicketStatus = TicketStatus.WindowWaiting;
            executionContext.IsSuccess = true;
            executionContext.Message = "Талон успешно приглашен к окну";
        }
        #endregion // Методы
    }
}
