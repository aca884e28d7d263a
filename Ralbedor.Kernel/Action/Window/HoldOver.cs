#region using

using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Common.Ticket;
using Ralbedor.Kernel.Data;
using Ralbedor.Kernel.Exceptions;
using Ralbedor.Kernel.Model;
#endregion // using

namespace Ralbedor.Kernel.Action.Window {
    internal class HoldOver : BaseAction {
        private WindowData _data;

        #region Конструктор
        public HoldOver() {
            _data = new WindowData();
        }
        #endregion // Конструктор

        #region Методы

        public override void Execute(IStoreConnection storeConnection, IWindowExecutionContext executionContext) {
            var resultStatus = TicketStatus.WindowHoldOver;

            if (executionContext.WindowCurrentTicketID == null) { throw new WindowException(WindowException.HAS_NOT_ACTIVE_TICKET); }
            if (executionContext.WindowCurrentTicketID.Value != executionContext.TicketID.Value) {
                throw new WindowException(WindowException.YOU_WORKING_WITH_ANATHER_TICKET, executionContext.WindowCurrentTicketID.Value);
            }
            if (executionContext.TicketStatus != TicketStatus.WindowProcessing) {
                throw new WindowException(WindowException.TICKET_HAVE_TO_WINDOW_PROCESSING_STATUS, executionContext.TicketID);
            }

            _data.HoldOver(storeConnection, executionContext.TicketID.Value, 
                resultStatus, executionContext.CallingWindowID, 0, 0, executionContext.ProcessingTime);
            executionContext.TicketStatus = TicketStatus.WindowHoldOver;
            executionContext.IsSuccess = true;
            executionContext.Message = string.Format("Талон № {0} отложен", executionContext.TicketNumber);
        }
        #endregion // Методы
    }
}
