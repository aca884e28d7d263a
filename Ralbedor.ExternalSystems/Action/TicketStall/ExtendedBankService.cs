/*
 * Kiosk action that routes a bank ticket to a sector and records the requested service on it.
 * Execute parses the ticket ID from the context and then picks a sector. For a first visit it asks
 * the window queue controller; for an extended service it scans the busy-count rows from
 * BankServiceData. It then calls SetService and answers with the sector's full name. Bad input and
 * a non-bank place throw, while no open window or no returned row set IsSuccess to false with a
 * message.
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
    /// Дополнительная услуга банка
    /// </summary>
    [Export(typeof(ITicketStallAction))]
    public class ExtendedBankService : ITicketStallAction
    {
        private BankServiceData _data;

        public Guid SystemID
        {
            get { return new Guid("2A93C3A7-8759-4884-A883-E1A9718759A0"); }
        }
        
        public string Name
        {
            get { return "Дополнительная услуга банка"; }
        }

        public ExtendedBankService()
        {
            _data = new BankServiceData();
        }

        public void Execute(IStoreConnection storeConnection, ITicketStallExecutionContext executionContext)
        {
            if (String.IsNullOrWhiteSpace(executionContext.EntityID))
            {
                throw new Exception("Для данного действия киоска необходимо передать идентификатор талона");
            }

            Int64 ticketID = 0;

            // A value that is not a valid Int64 (non-numeric or out of range) is treated as an
            // unknown ticket and throws.
            if (!Int64.TryParse(executionContext.EntityID, out ticketID))
            {
                throw new Exception("Талон не найден");
            }

            // The ticket ID is stored on the context before any lookup, so it stays set even when
            // the action fails later.
            executionContext.TicketID = ticketID;

            String sectorFullname = String.Empty;
            Int32 sectorID = -1;
            // Starts at Int32.MaxValue so the first row read always becomes the current minimum;
            // sectorID keeps -1 when no rows arrive.
            Int32 minCount = Int32.MaxValue;

            // Only a setting value of exactly 1 selects the new algorithm; the flag is passed
            // through to the busy-sector query.
            Boolean isNewAlgorithm = SettingController.GetIntValueByKey("BusyAlghoritm") == 1;

            // Если это не продление услуги, то назначить сектор с наименьшим количеством пользователей
            if (!executionContext.IsServiceExtended)
            {
                var queueController = new WindowQueueController();
                sectorID = queueController.GetLessBusyWindowGroupSector(storeConnection, executionContext.WindowGroupID);
            }
            // В противном случае найти наменее занятый сектор с оказанием услуги
            else
            {
                using (var reader = _data.GetBusyExtendedSector(storeConnection, executionContext.WindowGroupID, executionContext.ServiceID, isNewAlgorithm))
                {
                    while (reader.Read())
                    {
                        var tempSectorID = Sql.GetValue<Int32>(reader, "SectorID");
                        var tempCnt = Sql.GetValue<Int32>(reader, "Cnt");

                        // Strict less-than keeps the first sector seen on ties. Example: rows
                        // (SectorID 5, Cnt 3), (7, 1), (9, 1) end with sector 7 and minCount 1.
                        if (tempCnt < minCount)
                        {
                            sectorID = tempSectorID;
                            minCount = tempCnt;
                        }
                    }
                }
            }

            // -1 covers both an empty busy-sector result and the same value coming back from the
            // queue controller.
            if (sectorID == -1)
            {
                executionContext.IsSuccess = false;
                executionContext.ResultMessage = "Нет открытых окон";
                return;
            }



            // SetService is expected to return one row holding the sector FullName and the ticket
            // PlaceID.
            using (var reader = _data.SetService(storeConnection, ticketID, executionContext.WindowGroupID, executionContext.ServiceID, sectorID))
            {
                if (reader.Read())
                {
                    sectorFullname = Sql.GetValue<String>(reader, "FullName");

                    var placeID = Sql.GetValue<Int32>(reader, "PlaceID");

                    // The place check runs only after SetService has already been called.
                    if (placeID != (Int32)Place.Bank)
                    {
                        throw new Exception("Вы не можете получить данную услугу");
                    }
                }
                else
                {
                    // No row back from SetService is reported as a soft failure, not an exception.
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
