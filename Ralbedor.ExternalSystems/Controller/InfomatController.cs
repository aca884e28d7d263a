/*
 * Reads kiosk (infomat) data through InfomatData and turns multi-result-set readers into model
 * objects. Each public method opens its own connection from the given connection type. It reads
 * the result sets in a fixed order with NextResult and disposes reader and connection before
 * returning. Required rows that are missing raise an exception: a plain Exception,
 * InfomatNotFoundException or TicketNotFoundException, depending on which row is absent. Optional
 * result sets simply leave defaults in place.
 */
using Ralbedor.ExternalSystems.Data;
using Ralbedor.ExternalSystems.Exceptions;
using Ralbedor.ExternalSystems.Model;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Common.Ticket;
using System;
using System.Data;

namespace Ralbedor.ExternalSystems.Controller
{
    /// <summary>
    /// Контроллер для работы с инфоматом
    /// </summary>
    public class InfomatController
    {
        /// <summary>
        /// Слой доступа к данным инфомата
        /// </summary>
        private InfomatData _data;

        /// <summary>
        /// Создание экземпляра объекта
        /// </summary>
        public InfomatController()
        {
            _data = new InfomatData();
        }

        /// <summary>
        /// Получение настроек инфомата
        /// </summary>
        /// <param name="connectionType">Тип подключения</param>
        /// <param name="infomatID">Идентификатор инфомата</param>
        /// <returns>Настройки инфомата</returns>
        public InfomatSettings GetSettings(IStoreConnectionType connectionType, Int32 infomatID)
        {
            InfomatSettings settings = new InfomatSettings();

            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                using (IDataReader reader = _data.GetSettings(connection, infomatID))
                {
                    // No settings row throws a plain Exception carrying the ID; a missing place
                    // row further down throws InfomatNotFoundException instead.
                    if (!reader.Read())
                    {
                        throw new Exception("Инфомат с таким идентификатором не найден. ID - " + infomatID);
                    }

                    settings.InfomatGroupID = Sql.GetValue<Int32>(reader, "InfomatGroupID");
                    // Coordinates, floor and place come from the first result set; the place name
                    // is filled in from the second.
                    settings.Location = new InfomatLocation()
                    {
                        X = Sql.GetValue<Int32>(reader, "CoordinateX"),
                        Y = Sql.GetValue<Int32>(reader, "CoordinateY"),
                        Floor = Sql.GetValue<Int32>(reader, "Floor"),
                        Place = (Place)Sql.GetValue<Int32>(reader, "PlaceID")
                    };

                    // The second result set must hold a row with the place name.
                    reader.NextResult();

                    if (!reader.Read())
                    {
                        throw new InfomatNotFoundException(infomatID);
                    }

                    settings.Location.PlaceName = Sql.GetValue<String>(reader, "Name");
                }
            }

            return settings;
        }

        /// <summary>
        /// Обновление активности инфомата
        /// </summary>
        /// <param name="connectionType">Тип подключения</param>
        /// <param name="infomatID">Идентификатор инфомата</param>
        public String UpdateLastActivity(IStoreConnectionType connectionType, Int32 infomatID)
        {
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                using (IDataReader reader = _data.UpdateLastActivity(connection, infomatID))
                {
                    // The status is taken from the first row of the reader returned by the update
                    // call.
                    reader.Read();

                    return Sql.GetValue<String>(reader, "Status");
                }
            }
        }

        /// <summary>
        /// Получение контекста по номеру талона
        /// </summary>
        /// <param name="connectionType">Тип подключения</param>
        /// <param name="ticketID">Индентификатор талона</param>
        /// <param name="infomatID">Идентификатор инфомата</param>
        /// <returns>Контекст инфомата</returns>
        public InfomatExecutionContext LoadContext(IStoreConnectionType connectionType, Int64 ticketID, Int32 infomatID)
        {
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                // The context is filled from three result sets: the ticket row, its reserved
                // routes and the infomat's own place.
                InfomatExecutionContext context = new InfomatExecutionContext();

                using (IDataReader reader = _data.LoadContext(connection, ticketID, infomatID))
                {
                    if (!reader.Read())
                    {
                        throw new TicketNotFoundException(ticketID);
                    }

                    // Window number and window group are read as nullable and stay null when the
                    // columns are null.
                    context.TicketWindowNumber = Sql.GetValue<Int32?>(reader, "WindowNumber");
                    context.TicketWindowGroupID = Sql.GetValue<Int32?>(reader, "WindowGroupID");
                    context.TicketStatus = (TicketStatus)Sql.GetValue<Int32>(reader, "StateID");
                    context.TicketStatusName = Sql.GetValue<String>(reader, "TicketStatusName");
                    context.TicketPlace = (Place)Sql.GetValue<Int32>(reader, "PlaceID");
                    context.TicketPlaceName = Sql.GetValue<String>(reader, "PlaceName");
                    context.TicketSectorFullName = Sql.GetValue<String>(reader, "SectorFullName");
                    context.TicketServiceName = Sql.GetValue<String>(reader, "ServiceName");
                    context.TicketNumber = Sql.GetValue<String>(reader, "TicketNumber");

                    // Проверка талона
                    if (Sql.GetValue<Int32?>(reader, "ExtTicketID").HasValue)
                    {
                        // Payment and pass fields are read only when ExtTicketID is not null;
                        // otherwise HasDaltelixEvents stays false and these fields keep their
                        // defaults.
                        context.HasDaltelixEvents = true;
                        context.TestPmnt = (DaltelixPmnt)Sql.GetValue<Int32>(reader, "Test_pmnt");
                        context.MedicinePmnt = (DaltelixPmnt)Sql.GetValue<Int32>(reader, "Medicine_pmnt");
                        context.NzppPmnt = (DaltelixPmnt)Sql.GetValue<Int32>(reader, "Nzpp_pmnt");
                        context.DaltelixPmnt = (DaltelixPmnt)Sql.GetValue<Int32>(reader, "Daltelix_pmnt");
                        context.DmsPmnt = (DaltelixPmnt)Sql.GetValue<Int32>(reader, "Dms_pmnt");
                        context.DactylographyPass = (DaltelixPass)Sql.GetValue<Int32>(reader, "Dactylography_pass");
                        context.TestPass = (DaltelixPass)Sql.GetValue<Int32>(reader, "Test_pass");
                        context.MedicinePass = (DaltelixPass)Sql.GetValue<Int32>(reader, "Medicine_pass");
                        context.BankPmnt = (DaltelixPmnt)Sql.GetValue<Int32>(reader, "Bank_pmnt");
                        context.DactylographyPmnt = (DaltelixPmnt)Sql.GetValue<Int32>(reader, "Dactylography_pmnt");
                        context.AnalysisOfUrine = Sql.GetValue<Boolean>(reader, "AnalysisOfrine");
                        context.TicketPlaceOfClass = Sql.GetValue<Int32>(reader, "ClassPlace");
                    }

                    // The second result set holds one row per reserved route, keyed by
                    // ToWindowGroupID.
                    reader.NextResult();

                    while (reader.Read())
                    {
                        WindowGroupType windowGroupType = (WindowGroupType)Sql.GetValue<Int32>(reader, "ToWindowGroupID");

                        // Only Test and MedicalDermatovenerology set flags; other groups are
                        // ignored, and repeated rows just set the same flag again.
                        switch (windowGroupType)
                        {
                            case WindowGroupType.Test:
                                context.IsTestRouteReserved = true;
                                break;
                            case WindowGroupType.MedicalDermatovenerology:
                                context.IsMedicineRouteReserved = true;
                                break;
                            default:
                                break;
                        }
                    }

                    reader.NextResult();

                    // The third result set is optional; without a row, InfomatPlace keeps its
                    // default.
                    if (reader.Read())
                    {
                        context.InfomatPlace = (Place)Sql.GetValue<Int32>(reader, "PlaceID");
                    }
                }

                return context;
            }
        }

        /// <summary>
        /// Получение истории талона
        /// </summary>
        /// <param name="connectionType">Тип подключения</param>
        /// <param name="ticketID">Идентификатор талона</param>
        /// <returns>История талона</returns>
        public InfomatTicketInfo GetTicketHistory(IStoreConnectionType connectionType, Int64 ticketID)
        {
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                using (IDataReader reader = _data.GetTicketHistory(connection, ticketID))
                {
                    InfomatTicketInfo info = new InfomatTicketInfo();

                    // The first result set is required, and an empty one throws
                    // TicketNotFoundException.
                    if (!reader.Read())
                    {
                        throw new TicketNotFoundException(ticketID);
                    }

                    info.Service = Sql.GetValue<String>(reader, "ServiceName");
                    info.Number = Sql.GetValue<String>(reader, "Number");
                    info.State = Sql.GetValue<String>(reader, "StateName");
                    info.Stage = Sql.GetValue<String>(reader, "Stage");
                    info.Place = Sql.GetValue<String>(reader, "Place");
                    info.PlaceEnum = (Place)Sql.GetValue<Int32>(reader, "PlaceID");
                    info.PlaceColor = Sql.GetValue<String>(reader, "PlaceColor");
                    info.Sector = Sql.GetValue<String>(reader, "Sector");
                    // The ticket counts as having Daltelix events when TicketExtID is not null.
                    info.HasDALTELIXEvents = Sql.GetValue<Int32?>(reader, "TicketExtID").HasValue;

                    Int32? windowNumber = Sql.GetValue<Int32?>(reader, "WindowNumber");

                    // Window numbers are padded to two digits: 7 gives "07", 12 stays "12" and 123
                    // stays "123"; null stays null.
                    info.WindowNumber = windowNumber.HasValue ? windowNumber.Value.ToString("00") : null;

                    reader.NextResult();

                    // In the second result set, each row becomes one activity log entry, appended
                    // to History in reader order.
                    while (reader.Read())
                    {
                        InfomatTicketActivityLog log = new InfomatTicketActivityLog();

                        log.Place = Sql.GetValue<String>(reader, "Place");
                        log.PlaceColor = Sql.GetValue<String>(reader, "PlaceColor");
                        // A null sector becomes empty, and ordinary spaces become non-breaking
                        // spaces (U+00A0) so text layout does not wrap the sector name between
                        // words.
                        log.Sector = (Sql.GetValue<String>(reader, "Sector") ?? String.Empty).Replace(' ', '\u00A0');
                        log.Status = Sql.GetValue<String>(reader, "StateName");
                        log.ActionDate = Sql.GetValue<DateTime>(reader, "CreateDate");
                        log.ServiceName = Sql.GetValue<String>(reader, "ServiceName");
                        log.FIO = Sql.GetValue<String>(reader, "FIO");

                        // windowNumber is reused for each log row and formatted the same way as
                        // the ticket's.
                        windowNumber = Sql.GetValue<Int32?>(reader, "WindowNumber");


                        log.WindowNumber = windowNumber.HasValue ? windowNumber.Value.ToString("00") : null;

                        info.History.Add(log);
                    }

                    reader.NextResult();

                    // In the third result set, the ticket is active only when a row exists and
                    // IsActive equals 1; with no row the result is false and no column is read.
                    info.IsActive = reader.Read() && Sql.GetValue<Int32>(reader, "IsActive") == 1;

                    return info;
                }
            }
        }
    }
}
