#region using

using System;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Common.Ticket;
using Ralbedor.Kernel.Data;
using Ralbedor.Kernel.Exceptions;
using Ralbedor.Kernel.Model;
#endregion // using

namespace Ralbedor.Kernel.Action.Window {
    /// <summary>
    /// Вызов следующего талона из очереди окна
    /// </summary>
    internal class Next : BaseAction {
        private WindowData _data;

        #region Конструктор
        public Next() {
            _data = new WindowData();
        }
        #endregion // Конструктор

        #region Методы

        public override void Execute(IStoreConnection storeConnection, IWindowExecutionContext executionContext) {
            if (executionContext.WindowCurrentTicketID != null) {
                throw new WindowException(WindowException.YOU_WORKING_WITH_ANATHER_TICKET, executionContext.WindowCurrentTicketID.Value);
            }

            using (var reader = _data.Next(storeConnection, executionContext.CallingWindowID, executionContext.QueueType,
                executionContext.ServiceGroupID, executionContext.IsNewAlg)) {
                if (!reader.Read()) {
                    executionContext.IsQueueEmpty = true;
                    executionContext.Message = "Очередь пуста";
                    return;
                }

                executionContext.TicketID = reader.GetValue<long>("ID");
                executionContext.TicketNumber = reader.GetValue<string>("Number");
                executionContext.ServiceName = reader.GetValue<string>("ServiceName");
                executionContext.TicketServiceID = reader.GetValue<int>("ServiceID");
            }

            executionContext.TicketStatus = TicketStatus.WindowWaiting;
            executionContext.IsSuccess = true;
            executionContext.Message = string.Format("Талон № {0} приглашен к окну", executionContext.TicketNumber);
        }
        #endregion // Методы
    }
}
