/*
 * Kiosk action that only checks the passed claim identifier. An empty value asks the visitor to
 * scan a passport. A value that parses as Int64 returns with the context untouched. Anything else
 * sets IsSuccess to false with an incorrect-identifier message. Nothing is read from or written to
 * the store.
 */
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Model;
using System;
using System.ComponentModel.Composition;

namespace Ralbedor.ExternalSystems.Action.TicketStall
{
    /// <summary>
    /// Получить патент
    /// </summary>
    [Export(typeof(ITicketStallAction))]
    public class GetPatent : ITicketStallAction
    {
        public Guid SystemID
        {
            get { return new Guid("A58FF7D6-AA5B-4A94-8FD9-274BFB8AD7A6"); }
        }
        
        public string Name
        {
            get { return "Получить патент"; }
        }

        public void Execute(IStoreConnection storeConnection, ITicketStallExecutionContext executionContext)
        {
            if (String.IsNullOrWhiteSpace(executionContext.EntityID))
            {
                executionContext.IsSuccess = false;
                executionContext.ResultMessage = "Отсканируйте паспорт";

                return;
            }

            Int64 claimID = 0;

            if (Int64.TryParse(executionContext.EntityID, out claimID))
            {
                return;
            }

            executionContext.IsSuccess = false;
            executionContext.ResultMessage = "Указан не корректный идентификатор заявления";
        }
    }
}
