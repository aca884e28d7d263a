#region using

using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Common.Ticket;
using Ralbedor.Kernel.Data;
using Ralbedor.Kernel.Exceptions;
using Ralbedor.Kernel.Model;
#endregion // using

namespace Ralbedor.Kernel.Action.Window {
    /// <summary>
    /// Начало обслуживания приглашенного к окну талона
    /// </summary>
    internal class Start : BaseAction {
        private WindowData _data;

        #region Конструктор
        public Start() {
            _data = new WindowData();
        }
        #endregion // Конструктор

        #region Методы

        public override void Execute(IStoreConnection storeConnection, IWindowExecutionContext executionContext) {
            if (executionContext.WindowCurrentTicketID == null) { throw new WindowException(WindowException.HAS_NOT_ACTIVE_TICKET); }
            if (executionContext.WindowCurrentTicketID.Value != executionContext.TicketID.Value) {
                throw new WindowException(WindowException.YOU_WORKING_WITH_ANATHER_TICKET, executionContext.WindowCurrentTicketID.Value);
            }
            if (executionContext.TicketStatus != TicketStatus.WindowWaiting) {
                throw new WindowException(WindowException.TICKET_HAVE_TO_WINDOW_WAITING_STATUS, executionContext.TicketID);
            }

            _data.Start(storeConnection, executionContext.TicketID.Value);
            executionContext.TicketStatus = TicketStatus.WindowProcessing;
            executionContext.IsSuccess = true;
            executionContext.Message = string.Format("Обслуживание талона № {0} начато", executionContext.TicketNumber);
        }
        #endregion // Методы
    }
}
