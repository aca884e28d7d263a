#region using

using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Common.Ticket;
using Ralbedor.Kernel.Data;
using Ralbedor.Kernel.Exceptions;
using Ralbedor.Kernel.Model;
#endregion // using

namespace Ralbedor.Kernel.Action.Window {
    /// <summary>
    /// Отказ в обслуживании талона окна с указанием причины
    /// </summary>
    internal class Refuse : BaseAction {
        private WindowData _data;

        #region Конструктор
        public Refuse() {
            _data = new WindowData();
        }
        #endregion // Конструктор

        #region Методы

        public override void Execute(IStoreConnection storeConnection, IWindowExecutionContext executionContext) {
            if (executionContext.WindowCurrentTicketID == null) { throw new WindowException(WindowException.HAS_NOT_ACTIVE_TICKET); }
            if (executionContext.WindowCurrentTicketID.Value != executionContext.TicketID.Value) {
                throw new WindowException(WindowException.YOU_WORKING_WITH_ANATHER_TICKET, executionContext.WindowCurrentTicketID.Value);
            }
            if (executionContext.ActionParameter != null && !(executionContext.ActionParameter is RefuseParameter)) {
                throw new InvalidActionParameterException(typeof(RefuseParameter).Name);
            }

            _data.Refuse(storeConnection, executionContext.TicketID.Value);
            executionContext.TicketStatus = TicketStatus.Refused;
            executionContext.IsSuccess = true;
            executionContext.Message = string.Format("Талону № {0} отказано в обслуживании", executionContext.TicketNumber);
        }

        public override void ExecutionCompleted(IStoreConnection connection, IWindowExecutionContext context, int ticketHistoryID) {
            var parameter = context.ActionParameter as RefuseParameter;
            if (parameter != null) {
                _data.RefuseComplete(connection, ticketHistoryID, parameter.TicketRefuseReasonID, parameter.Comment);
            }
        }
        #endregion // Методы
    }
}
