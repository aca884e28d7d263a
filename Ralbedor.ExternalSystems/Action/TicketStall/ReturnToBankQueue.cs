/*
 * Kiosk action that puts a bank ticket back into its window group's queue. Execute validates and
 * parses the ticket ID, then asks the window queue controller for the least busy sector of the
 * group. It then calls BankServiceData.ReturnToQueue and answers with the sector's full name. It
 * follows the same checks and messages as the extended bank service action, but has no
 * extended-service branch.
 */
using Ralbedor.ExternalSystems.Data;
using Ralbedor.ExternalSystems.Model;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Controller;
using Ralbedor.Kernel.Model;
using System;
using System.ComponentModel.Composition;
using System.Data;

namespace Ralbedor.ExternalSystems.Action.TicketStall
{
    /// <summary>
    /// Вернуться в очередь банка
    /// </summary>
    [Export(typeof(ITicketStallAction))]
    public class ReturnToBankQueue : ITicketStallAction
    {
        private WindowQueueController _windowQueueController;
        private BankServiceData _data;

        public Guid SystemID
        {
            get { return new Guid("57DCA25D-62EF-480D-BBA3-0417541B2EEE"); }
        }

        public string Name
        {
            get { return "Возврат в очередь банка"; }
        }

        /// <summary>
        /// Both helpers are created once per instance and reused by every Execute call.
        /// </summary>
        public ReturnToBankQueue()
        {
            _windowQueueController = new WindowQueueController();
            _data = new BankServiceData();
        }

        public void Execute(IStoreConnection storeConnection, ITicketStallExecutionContext executionContext)
        {
            if (String.IsNullOrWhiteSpace(executionContext.EntityID))
            {
                throw new Exception("Для данного действия киоска необходимо передать идентификатор талона");
            }

            Int64 ticketID = 0;

            // A value that is not a valid Int64 (non-numeric or out of range) throws as an unknown
            // ticket; on success the ID is stored on the context before any lookup.
            if (!Int64.TryParse(executionContext.EntityID, out ticketID))
            {
                throw new Exception("Талон не найден");
            }

            executionContext.TicketID = ticketID;

            // -1 from the controller means no open window, and the action stops before
            // ReturnToQueue is called.
            Int32 sectorID = _windowQueueController.GetLessBusyWindowGroupSector(storeConnection, executionContext.WindowGroupID);

            if (sectorID == -1)
            {
                executionContext.IsSuccess = false;
                executionContext.ResultMessage = "Нет открытых окон";

                return;
            }

            String sectorFullname = String.Empty;

            // The returned row carries the sector FullName and the ticket PlaceID. A PlaceID other
            // than Place.Bank throws only after ReturnToQueue has run, and no row at all yields
            // the consult message.
            using (IDataReader reader = _data.ReturnToQueue(storeConnection, ticketID, executionContext.WindowGroupID, sectorID))
            {
                if (reader.Read())
                {
                    sectorFullname = Sql.GetValue<String>(reader, "FullName");

                    var placeID = Sql.GetValue<Int32>(reader, "PlaceID");

                    if (placeID != (Int32)Place.Bank)
                    {
                        throw new Exception("Вы не можете получить данную услугу");
                    }
                }
                else
                {
                    executionContext.IsSuccess = false;
                    executionContext.ResultMessage = "Обратитесь к консультанту";
                    return;
                }
            }

            executionContext.IsSuccess = true;
            executionContext.ResultMessage = String.Format("пройдите в {0}", sectorFullname);
        }
    }
}
