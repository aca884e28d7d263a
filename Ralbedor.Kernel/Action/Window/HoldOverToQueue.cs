#region using

using System;
using System.Data;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Common.Ticket;
using Ralbedor.Kernel.Data;
using Ralbedor.Kernel.Exceptions;
using Ralbedor.Kernel.Model;
#endregion // using

namespace Ralbedor.Kernel.Action.Window {
    public class HoldOverToQueue : BaseAction {
        private WindowData _data;
        
        #region Конструктор
        public HoldOverToQueue() {
            _data = new WindowData();
        }
        #endregion // Конструктор

        #region Методы

        public override void Execute(IStoreConnection storeConnection, IWindowExecutionContext executionContext) {
            int? windowID = null;
            var resultStatus = TicketStatus.WindowHoldOver;

            if (executionContext.WindowCurrentTicketID == null) { throw new WindowException(WindowException.HAS_NOT_ACTIVE_TICKET); }
            if (executionContext.WindowCurrentTicketID.Value != executionContext.TicketID.Value) {
                throw new WindowException(WindowException.YOU_WORKING_WITH_ANATHER_TICKET, executionContext.WindowCurrentTicketID.Value);
            }
            if (executionContext.TicketStatus != TicketStatus.WindowWaiting) {
                throw new WindowException(WindowException.TICKET_HAVE_TO_WINDOW_WAITING_STATUS, executionContext.TicketID); 
            }

            if (executionContext.QueueType == WindowQueueType.SingleServiceByQueue) {
                windowID = executionContext.CallingWindowID;
            }

            var holdOverCount = 0;
            var maxHoldOverCount = 0;
            var holdOverMinutes = 0;

            using (var holdOverInfo = _data.GetHoldOverInfo(storeConnection, executionContext.TicketID.Value)) {
                holdOverInfo.Read();
                holdOverCount = holdOverInfo.GetValue<int>("HoldOverCount");
                maxHoldOverCount = holdOverInfo.GetValue<int>("MaxHoldOverCount");
                holdOverMinutes = holdOverInfo.GetValue<int>("HoldOverMinutes");
            }

            holdOverCount++;
            if (holdOverCount > maxHoldOverCount) { resultStatus = TicketStatus.Refused; }

            _data.HoldOver(storeConnection, executionContext.TicketID.Value, 
                resultStatus, windowID, holdOverCount, holdOverMinutes, 0);
            executionContext.TicketStatus = resultStatus;
            executionContext.IsSuccess = true;
            if (resultStatus == TicketStatus.WindowHoldOver) {
                executionContext.Message = string.Format("Талон № {0} отложен в очередь", executionContext.TicketNumber);
            } 
            else {
                executionContext.Message = string.Format("Талону № {0} отказано в обслуживании", executionContext.TicketNumber);
            }
        }
        #endregion // Методы
    }
}
