#region using

using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Common.Ticket;
using Ralbedor.Kernel.Data;
using Ralbedor.Kernel.Exceptions;
using Ralbedor.Kernel.Model;
#endregion // using

namespace Ralbedor.Kernel.Action.Window {
    /// <summary>
    /// Вызов талона из отложенных к окну
    /// </summary>
    internal class TakeHoldOver : BaseAction {
        private WindowData _data;

        #region Конструктор
        public TakeHoldOver() {
            _data = new WindowData();
        }
        #endregion // Конструктор

        #region Методы

        public override void Execute(IStoreConnection storeConnection, IWindowExecutionContext executionContext) {
            if (executionContext.WindowCurrentTicketID != null) {
                throw new WindowException(WindowException.YOU_WORKING_WITH_ANATHER_TICKET, executionContext.WindowCurrentTicketID.Value);
            }
            if (executionContext.TicketStatus != TicketStatus.WindowHoldOver) {
                throw new WindowWarningException(WindowWarningException.TICKET_PROCESSING_ANOTHER_OPERATOR, executionContext.TicketNumber);
            }

            _data.TakeHoldOver(storeConnection, executionContext.CallingWindowID, executionContext.TicketID.Value);
            executionContext.TicketStatus = TicketStatus.WindowWaiting;
            executionContext.IsSuccess = true;
            executionContext.Message = string.Format("Талон № {0} приглашен к окну из отложенных", executionContext.TicketNumber);
        }
        #endregion // Методы
    }
}
