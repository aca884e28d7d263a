/*
 * Builds the ticket lists shown on queue monitors and picks the least loaded window or sector of a
 * window group. A monitor's registered settings decide which list it shows: tickets routed to its
 * window, tickets of its window, or tickets of its sector. The two pickers read counts from
 * WindowQueueData, choosing a query variant by the BusyAlghoritm setting, and then pick by a scan
 * in memory. Each public method opens a connection from the supplied connection type and reads
 * multi-result-set readers in a fixed order, so the result sets must arrive in exactly the
 * sequence the code consumes them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Ralbedor.Kernel.Data;
using Ralbedor.Kernel.Exceptions;
using Ralbedor.Kernel.Model;
using Ralbedor.Kernel.Common.Data;
using System.Text;
using System.Diagnostics;
using Ralbedor.Kernel.Common.Ticket;

namespace Ralbedor.Kernel.Controller
{
    /// <summary>
    /// Управляет отображением очереди в разных форматах.
    /// </summary>
    public class WindowQueueController
    {
        #region -- Constructor --

        private WindowQueueData _data;

        public WindowQueueController()
        {
            _data = new WindowQueueData();
        }

        #endregion

        #region -- TVF functions --

        /// <summary>
        /// Возвращает настройки монитора
        /// </summary>
        /// <param name="monitorID">Уникальный идентификатор монитора</param>
        /// <returns></returns>
        internal WindowGroupMonitorInfo GetMonitorSettings(IStoreConnectionType connectionType, string monitorID)
        {
            // Filled field by field from the single settings row.
            WindowGroupMonitorInfo info = new WindowGroupMonitorInfo();

            using (var connection = connectionType.CreateConnection())
            {
                using (var reader = _data.GetMonitorSettings(connection, monitorID))
                {
                    // A monitor ID without a row is an error here, not an empty result:
                    // MonitorNotRegisteredException carries the ID back to the caller.
                    if (!reader.Read())
                        throw new Exceptions.MonitorNotRegisteredException(monitorID);

                    info.ID = Sql.GetValue<string>(reader, "ID");
                    info.SectorID = Sql.GetValue<int>(reader, "SectorID");
                    info.SectorFullName = Sql.GetValue<string>(reader, "SectorFullName");
                    info.SectorFirstName = Sql.GetValue<string>(reader, "SectorFirstName");
                    info.SectorLastName = Sql.GetValue<string>(reader, "SectorLastName");
                    info.PlaceName = Sql.GetValue<string>(reader, "PlaceName");
                    // WindowID and WindowNumber may be null for monitors not tied to one window.
                    // GetList reads WindowID only in the two window-based modes.
                    info.WindowID = Sql.GetValue<int?>(reader, "WindowID");
                    // The stored MonitorQueueModeID number is cast straight to the enum. A number
                    // with no matching member still casts, and it then matches no case in
                    // GetList's switch.
                    info.DisplayType = (WindowGroupMonitorType)Sql.GetValue<int>(reader, "MonitorQueueModeID");
                    info.WindowNumber = Sql.GetValue<int?>(reader, "WindowNumber");
                    info.Code = Sql.GetValue<string>(reader, "Code");
                    info.MonitorTypeID = Sql.GetValue<int>(reader, "MonitorTypeID");
                    info.PlaceID = Sql.GetValue<int>(reader, "PlaceID");
                }
            }

            return info;
        }

        // Отдает финальные параметры отображения для комбинации MonitorTypeID и PlaceID, переданные в параметрах
        public List<Model.QueueAttribute> GetMonitorAttributes(IStoreConnectionType connectionType, int monitorTypeID, int placeID)
        {
            List<Model.QueueAttribute> list = new List<QueueAttribute>();

            using (var connection = connectionType.CreateConnection())
            {
                using (var reader = _data.GetAttributes(connection, monitorTypeID, placeID))
                {
                    // Rows become Name/Value pairs in the order the query returns them; repeated
                    // names are kept as separate entries.
                    while (reader.Read())
                    {
                        list.Add(new QueueAttribute()
                                     {
                                         Name = Sql.GetValue<string>(reader, "Name")
                                         , Value = Sql.GetValue<string>(reader, "Value")
                                     });
                    }
                }
            }

            return list;
        }

        public List<QueueTicket> GetList(IStoreConnectionType connectionType, string monitorID)
        {
            List<QueueTicket> list = new List<QueueTicket>();

            using (var connection = connectionType.CreateConnection())
            {
                // The display mode in the monitor's settings picks which list is built.
                var info = GetMonitorSettings(connection, monitorID);

                // A mode with no case here leaves the list empty.
                switch (info.DisplayType)
                {
                    // Both window-based modes read WindowID.Value, which throws
                    // InvalidOperationException when the monitor has no window.
                    case WindowGroupMonitorType.WindowRoute:
                        list = _windowGetListFromRoute(connection, info.WindowID.Value, info.SectorID);
                        break;
                    case WindowGroupMonitorType.Window:
                        list = _windowGetList(connection, info.WindowID.Value);
                        break;
                    case WindowGroupMonitorType.Sector:
                        list = _sectorGetList(connection, info.SectorID);
                        break;
                }
            }

            return list;
        }

        public int? GetLessBusyWindow(IStoreConnectionType connectionType, int windowGroupID)
        {
            // Maps window ID to load. It starts with each window's completed-people count, and the
            // people count of every waiting ticket for that window is added on top.
            var windowLoad = new Dictionary<int, int>();
            // minLoad starts at Int32.MaxValue so that any real load replaces it. windowId stays 0
            // until then.
            int minLoad = Int32.MaxValue, windowId = 0;
            using (var connection = connectionType.CreateConnection())
            {
                // Алгоритм определения свободного окна с учетом времени, затраченного на обработку талонов
                var busyAlghoritm = SettingController.GetIntValueByKey("BusyAlghoritm") == 1;
                // The flag is true only when the BusyAlghoritm setting equals exactly 1.
                using (var reader = _data.GetWindowsInfo(connection, windowGroupID, busyAlghoritm))
                {
                    // список окон
                    while (reader.Read())
                    {
                        // The first result set lists the windows; Dictionary.Add throws if it
                        // repeats a window ID.
                        windowLoad.Add(Sql.GetValue<int>(reader, "ID"), Sql.GetValue<int>(reader, "PeopleCompleted"));
                    }
                    // список талонов
                    reader.NextResult();
                    // The second result set lists tickets. A ticket whose window is not in the
                    // first set adds to no load.
                    while (reader.Read())
                    {
                        var ticketWindowId = Sql.GetValue<int>(reader, "WindowID");
                        if (windowLoad.ContainsKey(ticketWindowId)) windowLoad[ticketWindowId] += Sql.GetValue<int>(reader, "PeopleCount");
                    }
                }
            }

            // выбираем активное окно с самой минимальной нагрузкой
            if (windowLoad.Count > 0)
            {
                // The strict comparison keeps the first window enumerated among equal loads.
                // Example: window 5 with 2 completed and 1 waiting gives 3, window 7 with 0 and 1
                // gives 1, so window 7 is returned.
                foreach (var item in windowLoad)
                {
                    if (minLoad > item.Value)
                    {
                        minLoad = item.Value;
                        windowId = item.Key;
                    }
                }

                return windowId;
            }

            // A group with no windows gives null rather than a window ID.
            return null;
        }

        /// <summary>
        /// Returns the sector with the most windows per queued ticket, or -1 when the group has no
        /// sectors. A sector whose value is zero is returned as soon as it is met.
        /// </summary>
        public int GetLessBusyWindowGroupSector(IStoreConnectionType connectionType, int windowGroupID)
        {
            // Window count per sector. The next map holds per-sector load: first the ticket count,
            // later replaced by windows per ticket.
            var sectorWindowCount = new Dictionary<int, int>();
            var sectorWindowLoad = new Dictionary<int, double>();
            var maxWindowsPerTicket = -1.0;
            var sectorId = 0;
            // Collects the counts into a single trace line, written just before a sector is
            // returned but not on the -1 path.
            var debugString = new StringBuilder();

            using (var connection = connectionType.CreateConnection())
            {
                // Алгоритм определения свободного окна с учетом времени, затраченного на обработку талонов
                var busyAlghoritm = SettingController.GetIntValueByKey("BusyAlghoritm") == 1;
                using (var reader = _data.GetSectorInfo(connection, windowGroupID, busyAlghoritm))
                {
                    // список секторов
                    debugString.Append("Количество окон в секторах:");
                    while (reader.Read())
                    {
                        var sectorID = Sql.GetValue<int>(reader, "SectorID");
                        var windowCount = Sql.GetValue<int>(reader, "WindowCount");
                        sectorWindowCount.Add(sectorID, windowCount);
                        // debug
                        debugString.Append("SectorID=");
                        debugString.Append(sectorID);
                        debugString.Append("-");
                        debugString.Append(windowCount);
                        debugString.Append(",");
                        // Every sector starts at 0.0, so a sector with no ticket rows keeps a zero
                        // value.
                        sectorWindowLoad.Add(sectorID, 0.0);
                    }

                    // With no sectors, -1 is returned before anything is traced.
                    if (sectorWindowLoad.Count == 0) return -1;


                    // список тикетов 
                    debugString.Append("Количество талонов в секторах:");
                    reader.NextResult();
                    // The second result set holds the ticket count per sector. The value is
                    // assigned, not added, and sectors missing from the first set are skipped.
                    while (reader.Read())
                    {
                        var sectorID = Sql.GetValue<int>(reader, "SectorID");
                        var sectorTickets = Sql.GetValue<int>(reader, "SectorTickets");
                        if (sectorWindowLoad.ContainsKey(sectorID))
                        {
                            // debug
                            debugString.Append("SectorID=");
                            debugString.Append(sectorID);
                            debugString.Append("-");
                            debugString.Append(sectorTickets);
                            debugString.Append(",");
                            sectorWindowLoad[sectorID] = (double)sectorTickets;
                        }
                    }

                    // список резерв. тикетов 
                    debugString.Append("Количество резерв. талонов в секторах:");
                    reader.NextResult();
                    // The third result set holds reserved tickets; these are added to the count
                    // set from the second result set.
                    while (reader.Read())
                    {
                        var sectorID = Sql.GetValue<int>(reader, "SectorID");
                        var sectorTickets = Sql.GetValue<int>(reader, "SectorTickets");
                        if (sectorWindowLoad.ContainsKey(sectorID))
                        {
                            // debug
                            debugString.Append("SectorID=");
                            debugString.Append(sectorID);
                            debugString.Append("-");
                            debugString.Append(sectorTickets);
                            debugString.Append(",");
                            sectorWindowLoad[sectorID] += sectorTickets;
                        }
                    }

                    // The keys are copied to a list first because the loop writes back into the
                    // dictionary. Each non-zero count becomes windows per ticket in double
                    // arithmetic: 3 windows and 6 tickets give 0.5.
                    foreach (var item in sectorWindowLoad.Keys.ToList())
                    { if (sectorWindowLoad[item] > 0) sectorWindowLoad[item] = sectorWindowCount[item] / sectorWindowLoad[item]; } // окон на чел.
                }

                foreach (var item in sectorWindowLoad)
                {
                    // A zero value returns that sector at once, ahead of any ratio comparison.
                    if (item.Value == 0)
                    {
                        Trace.TraceInformation(debugString.ToString());
                        return item.Key;
                    }
                    // Otherwise the highest windows-per-ticket ratio wins. For example, 0.5
                    // against 2 windows over 2 tickets, which is 1.0, picks the second sector. On
                    // a tie, the sector met first is kept.
                    if (item.Value > maxWindowsPerTicket)
                    {
                        maxWindowsPerTicket = item.Value;
                        sectorId = item.Key;
                    }
                }
            }

            Trace.TraceInformation(debugString.ToString());
            return sectorId;
        }

        #endregion

        #region -- Private Methods --

        /// <summary>
        /// ЗАполняет список талонов для окна напрямую
        /// </summary>
        private List<QueueTicket> _windowGetList(IStoreConnection connection, int windowID)
        {
            List<QueueTicket> resultList = new List<QueueTicket>();

            using (var reader = _data.WindowGetList(connection, windowID))
            {
                while (reader.Read())
                {
                    // Only number and status are filled; window number and elapsed time stay unset
                    // in this mode.
                    resultList.Add(new QueueTicket()
                                 {

                                     Number = Sql.GetValue<string>(reader, "Number"),
                                     Status = (Common.Ticket.TicketStatus)Sql.GetValue<int>(reader, "StateID"),

                                 });
                }

            }

            return resultList;
        }

        /// <summary>
        /// ЗАполняет список талонов для сектора, сортировка - по времени создания талона.
        /// </summary>
        private List<QueueTicket> _sectorGetList(IStoreConnection connection, int sectorID)
        {
            List<QueueTicket> resultList = new List<QueueTicket>();

            using (var reader = _data.SectorGetList(connection, sectorID))
            {
                // The first result set is a single row with the server's current date. It is the
                // reference for every elapsed time, so the client clock plays no part.
                reader.Read();
                DateTime serverDate = Sql.GetValue<DateTime>(reader, "ServerDate");
                reader.NextResult();

                // Two further result sets are appended in turn to the same list; their rows are
                // not merged or re-sorted.
                _fillSectorList(reader, resultList, serverDate);

                reader.NextResult();
                _fillSectorList(reader, resultList, serverDate);
            }

            return resultList;
        }

        /// <summary>
        /// Appends every remaining row of the reader's current result set to the list. It does not
        /// move on to the next result set; the caller does that.
        /// </summary>
        private void _fillSectorList(IDataReader reader, List<QueueTicket> list, DateTime serverDate)
        {
            while (reader.Read())
            {
                // A null window number stays null instead of becoming text.
                int? windowNumber = Sql.GetValue<int?>(reader, "WindowNumber");
                // ElapsedTime is server date minus order date: an order at 10:00 read when the
                // server time is 10:12 gives 12 minutes.
                list.Add(new QueueTicket()
                    {
                        Number = Sql.GetValue<string>(reader, "Number"),
                        Status = (Common.Ticket.TicketStatus)Sql.GetValue<int>(reader, "StateID"),
                        WindowNumber = windowNumber.HasValue ? windowNumber.ToString() : null,
                        ElapsedTime = serverDate.Subtract(Sql.GetValue<DateTime>(reader, "OrderDate"))
                    });
            }
        }

        /// <summary>
        /// Формирует список талонов идущих в заданное окно с учетом маршрута
        /// </summary>
        private List<QueueTicket> _windowGetListFromRoute(IStoreConnectionType connectionType, int windowID, int sectorID)
        {
            List<QueueTicket> resultList = new List<QueueTicket>();

            using (var connection = connectionType.CreateConnection())
            {
                using (var reader = _data.WindowGetFromRoute(connection, windowID, sectorID))
                {
                    // Same layout as the sector query: a server-date row first, then the ticket
                    // rows.
                    reader.Read();
                    DateTime serverDate = Sql.GetValue<DateTime>(reader, "ServerDate");
                    reader.NextResult();

                    while (reader.Read())
                    {
                        // ExtNumber is read as an integer and stored as text. Each row also gets
                        // its elapsed time against the server date.
                        resultList.Add(new QueueTicket()
                        {
                            Number = Sql.GetValue<string>(reader, "Number"),
                            ExtNumber = Sql.GetValue<int>(reader, "ExtNumber").ToString(),
                            Status = (Common.Ticket.TicketStatus)Sql.GetValue<int>(reader, "StateID"),
                            ElapsedTime = serverDate.Subtract(Sql.GetValue<DateTime>(reader, "OrderDate"))
                        });
                    }
                }
            }

            return resultList;
        }

        #endregion
    }
}
