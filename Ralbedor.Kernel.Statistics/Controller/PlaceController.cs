/*
 * Builds queue statistics for display: a header for a place or sector, lists of places, sectors
 * and windows with their counters, one window's action history for a day, and one window's
 * details. Each public method opens its own connection from the given connection type, gets a
 * reader from the PlaceData object, reads it, and disposes both before returning. The list and
 * detail methods read the first result set to create the objects, then call NextResult and read
 * later sets in a fixed order, so that order must match what the data layer returns. Durations
 * come from the database as whole seconds and are turned into TimeSpan values. _fillWindowStatus
 * is shared by the window list and the window details to derive each window's state and idle
 * classification from the current row.
 */
namespace Ralbedor.Kernel.Statistics.Controller
{
    #region СИСТЕМНЫЕ ССЫЛКИ НА СБОРКИ
    using System;
    using System.Data;
    using System.Collections.Generic;

    using Ralbedor.Kernel.Model;
    using Ralbedor.Kernel.Common;
    using Ralbedor.Kernel.Exceptions;
    using Ralbedor.Kernel.Common.Data;
    using Ralbedor.Kernel.Common.Ticket;
    using Ralbedor.Kernel.Common.Window;
    using Ralbedor.Kernel.Statistics.Data;
    using Ralbedor.Kernel.Statistics.Model;
    #endregion




    /// <summary>
    /// Holds no per-call state: every method creates and disposes its own connection and reader, so
    /// a single instance can serve repeated calls.
    /// </summary>
    public class PlaceController
    {
        #region ПРИВАТНЫЕ ПОЛЯ КЛАССА
        /// <summary>
        /// Data-access object created once by the constructor; every query in this class goes
        /// through it, and each of its methods returns a reader positioned before the first result
        /// set.
        /// </summary>
        private PlaceData _data;
        #endregion




        /// <summary>Конструктор класса</summary>
        public PlaceController()
        {
            _data = new PlaceData();
        }




        /// <summary>Получить заголовок для статистики по заданному месту (опционально - по заданному разделу)</summary>
        /// <param name="connectionType">тип подключения к БД</param>
        /// <param name="placeID">код заданного места</param>
        /// <param name="sectorID">код заданного раздела</param>
        /// <returns>Заголовок статистики по заданному месту (опционально - по заданному разделу)</returns>
        public string[] GetStatisticHeader(IStoreConnectionType connectionType, int placeID, int? sectorID)
        {
            // The using blocks dispose the reader and then the connection, including when one of
            // the not-found exceptions below is thrown.
            using (IStoreConnection conn = connectionType.CreateConnection())
            using (IDataReader reader = _data.GetStatisticHeader(conn, placeID, sectorID))
            {
                // The first result set holds the place row; no row means the place ID is unknown,
                // which is reported as PlaceNotFoundException rather than as an empty array.
                if (!reader.Read())
                    throw new PlaceNotFoundException(placeID);
                string placeName = reader.GetValue<string>("Name");

                // The array length tells the caller which header was built: with placeID 5 and
                // sectorID 12 it is { place name, sector full name }, and with sectorID null it is
                // just { place name }.
                if (sectorID != null)
                {
                    // Moves to the second result set, which holds the sector row; the boolean from
                    // NextResult is not checked, and a missing sector is detected by the Read that
                    // follows.
                    reader.NextResult();
                    // The cast unwraps the nullable sectorID, which is non-null in this branch.
                    if (!reader.Read())
                        throw new SectorNotFoundException((int)sectorID);
                    return new string[] { placeName, reader.GetValue<string>("FullName") };
                }
                else
                    return new string[] { placeName };
            }
        }




        /// <summary>Получить список мест</summary>
        /// <param name="connectionType">тип подключения к БД</param>
        /// <param name="managerRoles">список ролей текущего пользователя</param>
        /// <returns>Список мест</returns>
        public List<Place> GetList(IStoreConnectionType connectionType, List<string> managerRoles)
        {
            // The dictionary indexes the same Place instances that go into the list, so later
            // result sets keyed by PlaceID update the objects that are returned, while the list
            // keeps the order of the first result set.
            Dictionary<int, Place> placeHashTable = new Dictionary<int, Place>();
            List<Place> placeList = new List<Place>();

            using (IStoreConnection conn = connectionType.CreateConnection())
            using (IDataReader reader = _data.GetList(conn, managerRoles))
            {
                #region READING PLACE DATA
                // PLACE
                while (reader.Read())
                {
                    int placeID = reader.GetValue<int>("ID");
                    Place place = new Place()
                    {
                        ID = placeID,
                        Name = reader.GetValue<string>("Name"),
                    };
                    placeList.Add(place);
                    // Dictionary.Add throws ArgumentException if the first result set repeats a
                    // place ID.
                    placeHashTable.Add(placeID, place);
                }

                // SECTOR COUNT
                reader.NextResult();
                while (reader.Read())
                {
                    int placeID = reader.GetValue<int>("PlaceID");
                    // The indexer throws KeyNotFoundException if a later set names a PlaceID
                    // absent from the first set; a place missing from a later set keeps the
                    // default value of that property.
                    placeHashTable[placeID].SectorCount = reader.GetValue<int>("SectorCount");
                }


                // WINDOW COUNT
                reader.NextResult();
                // This set and the next two all carry a column named WindowCount, so only their
                // position separates the total, queue-access and paused counts; reordering the
                // queries would silently swap these values.
                while (reader.Read())
                {
                    int id = reader.GetValue<int>("PlaceID");
                    placeHashTable[id].WindowCount = reader.GetValue<int>("WindowCount");
                }


                // WINDOW COUNT (WithQueueAccess)
                reader.NextResult();
                while (reader.Read())
                {
                    int id = reader.GetValue<int>("PlaceID");
                    // Count of windows with queue access, stored as ActiveWindowCount.
                    placeHashTable[id].ActiveWindowCount = reader.GetValue<int>("WindowCount");
                }


                // WINDOW COUNT COUNT (OnPaused)
                reader.NextResult();
                while (reader.Read())
                {
                    int id = reader.GetValue<int>("PlaceID");
                    // Count of paused windows for each place.
                    placeHashTable[id].WindowOnPaused = reader.GetValue<int>("WindowCount");
                }


                // Processing
                reader.NextResult();
                while (reader.Read())
                {
                    int id = reader.GetValue<int>("PlaceID");
                    // One row holds both the completed count and the average processing time for
                    // the place.
                    placeHashTable[id].Completed = reader.GetValue<int>("Completed");
                    // The average arrives as whole seconds; for example 125 becomes a TimeSpan of
                    // 00:02:05.
                    placeHashTable[id].ProcessingTimeAverage = new TimeSpan(0, 0, reader.GetValue<int>("ProcessingTimeAverage"));
                }
                

                // Refused
                reader.NextResult();
                while (reader.Read())
                {
                    int id = reader.GetValue<int>("PlaceID");
                    // Refused count per place, read from the seventh result set.
                    placeHashTable[id].Refused = reader.GetValue<int>("Refused");
                }


                // Waiting
                reader.NextResult();
                while (reader.Read())
                {
                    int id = reader.GetValue<int>("PlaceID");
                    // Count of tickets waiting at each place.
                    placeHashTable[id].Waiting = reader.GetValue<int>("Waiting");
                }


                // Processing
                reader.NextResult();
                while (reader.Read())
                {
                    int id = reader.GetValue<int>("PlaceID");
                    // Count of tickets being processed at each place.
                    placeHashTable[id].Processing = reader.GetValue<int>("Processing");
                }


                // Passived
                reader.NextResult();
                while (reader.Read())
                {
                    int id = reader.GetValue<int>("PlaceID");
                    // Passived count exists only for places; sector and window rows do not carry
                    // it.
                    placeHashTable[id].Passived = reader.GetValue<int>("Passived");
                }


                // WaitingTimeAverage
                reader.NextResult();
                while (reader.Read())
                {
                    int id = reader.GetValue<int>("PlaceID");
                    // Last result set: the average waiting time in seconds, converted the same way
                    // as the processing average.
                    placeHashTable[id].WaitingTimeAverage = new TimeSpan(0, 0, reader.GetValue<int>("WaitingTimeAverage"));
                }
                #endregion
            }

            // Places are returned in first-set order with whatever counters the later sets
            // supplied.
            return placeList;
        }




        /// <summary>Получить список разделов для заданного места</summary>
        /// <param name="connectionType">тип подключения к БД</param>
        /// <param name="placeID">код места, у которого необходимо считать список разделов</param>
        /// <param name="managerRoles">список ролей текущего пользователя</param>
        /// <returns>Список разделов для заданного места</returns>
        public List<PlaceSector> GetSectorList(IStoreConnectionType connectionType, int placeID, List<string> managerRoles)
        {
            // List and dictionary hold the same PlaceSector objects, following the same pattern as
            // GetList: the list keeps order and the dictionary gives lookup by SectorID.
            List<PlaceSector> sectorList = new List<PlaceSector>();
            Dictionary<int, PlaceSector> sectorHashTable = new Dictionary<int, PlaceSector>();

            using (IStoreConnection conn = connectionType.CreateConnection())
            using (IDataReader reader = _data.GetSectorList(conn, placeID, managerRoles))
            {
                #region READING PLACE DATA
                // PLACE
                while (reader.Read())
                {
                    int sectorID = reader.GetValue<int>("ID");
                    PlaceSector sector = new PlaceSector()
                    {
                        ID = sectorID,
                        Name = reader.GetValue<string>("Name"),
                    };
                    sectorList.Add(sector);
                    // A repeated sector ID in the first result set makes Dictionary.Add throw.
                    sectorHashTable.Add(sectorID, sector);
                }


                // WINDOW COUNT
                reader.NextResult();
                // Sectors have no sector-count set, so the window counts start at the second
                // result set and every later set sits one position earlier than in GetList.
                while (reader.Read())
                {
                    int sectorID = reader.GetValue<int>("SectorID");
                    // Like GetList, an unknown SectorID in any later set throws
                    // KeyNotFoundException.
                    sectorHashTable[sectorID].WindowCount = reader.GetValue<int>("WindowCount");
                }


                // WINDOW COUNT (WithQueueAccess)
                reader.NextResult();
                while (reader.Read())
                {
                    int sectorID = reader.GetValue<int>("SectorID");
                    // Second WindowCount column in a row, here meaning windows with queue access.
                    sectorHashTable[sectorID].ActiveWindowCount = reader.GetValue<int>("WindowCount");
                }
                

                // WINDOW COUNT COUNT (OnPaused)
                reader.NextResult();
                while (reader.Read())
                {
                    int sectorID = reader.GetValue<int>("SectorID");
                    // Third WindowCount column, here meaning paused windows.
                    sectorHashTable[sectorID].WindowOnPaused = reader.GetValue<int>("WindowCount");
                }


                // Processing
                reader.NextResult();
                while (reader.Read())
                {
                    int sectorID = reader.GetValue<int>("SectorID");
                    sectorHashTable[sectorID].Completed = reader.GetValue<int>("Completed");
                    // Seconds to TimeSpan; for example 60 becomes one minute.
                    sectorHashTable[sectorID].ProcessingTimeAverage = new TimeSpan(0, 0, reader.GetValue<int>("ProcessingTimeAverage"));
                }
                

                // Refused
                reader.NextResult();
                while (reader.Read())
                {
                    int sectorID = reader.GetValue<int>("SectorID");
                    // Refused count per sector.
                    sectorHashTable[sectorID].Refused = reader.GetValue<int>("Refused");
                }


                // Waiting
                reader.NextResult();
                while (reader.Read())
                {
                    int sectorID = reader.GetValue<int>("SectorID");
                    // Waiting count per sector.
                    sectorHashTable[sectorID].Waiting = reader.GetValue<int>("Waiting");
                }


                // Processing
                reader.NextResult();
                while (reader.Read())
                {
                    int sectorID = reader.GetValue<int>("SectorID");
                    // Processing count per sector.
                    sectorHashTable[sectorID].Processing = reader.GetValue<int>("Processing");
                }


                // Total
                reader.NextResult();
                while (reader.Read())
                {
                    int sectorID = reader.GetValue<int>("SectorID");
                    // Total is taken from the AllInSector column and exists only for sectors, in
                    // place of the Passived set that places have.
                    sectorHashTable[sectorID].Total = reader.GetValue<int>("AllInSector");
                }


                // WaitingTimeAverage
                reader.NextResult();
                while (reader.Read())
                {
                    int sectorID = reader.GetValue<int>("SectorID");
                    // Average waiting time per sector, in seconds.
                    sectorHashTable[sectorID].WaitingTimeAverage = new TimeSpan(0, 0, reader.GetValue<int>("WaitingTimeAverage"));
                }
                #endregion
            }

            // Sectors are returned in first-set order.
            return sectorList;
        }




        /// <summary>Получить список окон для заданного раздела</summary>
        /// <param name="connectionType">тип подключения к БД</param>
        /// <param name="sectorID">код заданного раздела</param>
        /// <param name="managerRoles">список ролей текущего пользователя</param>
        /// <returns>Список окон для заданного раздела</returns>
        public List<PlaceWindow> GetSectorWindowList(IStoreConnectionType connectionType, int sectorID, List<string> managerRoles)
        {
            List<PlaceWindow> windowList = new List<PlaceWindow>();
            // Indexes the created windows by ID so that the aggregate sets can update them.
            Dictionary<int, PlaceWindow> windowHashTable = new Dictionary<int, PlaceWindow>();

            using (IStoreConnection conn = connectionType.CreateConnection())
            using (IDataReader reader = _data.GetSectorWindowList(conn, sectorID, managerRoles))
            {
                #region READING WINDOWS SET
                // The first result set has one row per window with its current state; the
                // aggregate sets follow it.
                while (reader.Read())
                {
                    int id = reader.GetValue<int>("ID");

                    PlaceWindow window = new PlaceWindow()
                    {
                        ID = id,
                        Name = reader.GetValue<int>("Name").ToString(),
                        Login = reader.GetValue<string>("Login"),
                        TicketNumber = reader.GetValue<string>("TicketNumber"),
                        WorkingTime = new TimeSpan(0, 0, reader.GetValue<int>("WorkTime")),
                        TicketService = reader.GetValue<string>("TicketService"),
                        TotalTimeInStatus = new TimeSpan(0, 0, reader.GetValue<int>("LastActivity")),
                    };
                    
                    // Must run while the reader is still on this row, because it reads state and
                    // threshold columns from it.
                    _fillWindowStatus(reader, window);

                    windowList.Add(window);
                    // A repeated window ID in the first result set makes Dictionary.Add throw.
                    windowHashTable.Add(id, window);
                }
                #endregion

                #region READING WINDOWS DATA
                // Processing
                reader.NextResult();
                while (reader.Read())
                {
                    int windowID = reader.GetValue<int>("WindowID");
                    // Unlike the place and sector lists, rows for windows not in the first set are
                    // skipped here, so a stray WindowID does not raise KeyNotFoundException.
                    if (windowHashTable.ContainsKey(windowID))
                    {
                        windowHashTable[windowID].Completed = reader.GetValue<int>("Completed");
                        // Average processing seconds for this window, converted to a TimeSpan.
                        windowHashTable[windowID].ProcessingTimeAverage = new TimeSpan(0, 0, reader.GetValue<int>("ProcessingTimeAverage"));
                    }
                }

                // Refused
                reader.NextResult();
                while (reader.Read())
                {
                    int windowID = reader.GetValue<int>("WindowID");
                    // Refused count for windows present in the first set.
                    if (windowHashTable.ContainsKey(windowID))
                        windowHashTable[windowID].Refused = reader.GetValue<int>("Refused");
                }


                // Waiting
                reader.NextResult();
                while (reader.Read())
                {
                    int windowID = reader.GetValue<int>("WindowID");
                    // Waiting count for windows present in the first set.
                    if (windowHashTable.ContainsKey(windowID))
                        windowHashTable[windowID].Waiting = reader.GetValue<int>("Waiting");
                }
                
                
                // Hold overed
                reader.NextResult();
                while (reader.Read())
                {
                    int windowID = reader.GetValue<int>("WindowID");
                    // HoldOvered is read only for windows; places and sectors have no such set.
                    if (windowHashTable.ContainsKey(windowID))
                        windowHashTable[windowID].HoldOvered = reader.GetValue<int>("HoldOvered");
                }

                
                // Processing
                reader.NextResult();
                while (reader.Read())
                {
                    int windowID = reader.GetValue<int>("WindowID");
                    // Processing count for windows present in the first set.
                    if (windowHashTable.ContainsKey(windowID))
                        windowHashTable[windowID].Processing = reader.GetValue<int>("Processing");
                }
               

                // WaitingTimeAverage
                reader.NextResult();
                while (reader.Read())
                {
                    int windowID = reader.GetValue<int>("WindowID");
                    // Last set: average waiting time per window, in seconds.
                    if (windowHashTable.ContainsKey(windowID))
                        windowHashTable[windowID].WaitingTimeAverage = new TimeSpan(0, 0, reader.GetValue<int>("WaitingTimeAverage"));
                }
                #endregion
            }


            // Windows come back in first-set order.
            return windowList;
        }




        /// <summary>Получить историю заданного окна за заданный день</summary>
        /// <param name="connectionType">тип подключения к БД</param>
        /// <param name="windowID">код заданного окна</param>
        /// <param name="date">Дата, за которую необходимо получить историю</param>
        /// <returns>История заданного окна за заданный день</returns>
        public List<PlaceWindowHistoryItem> GetWindowHistory(IStoreConnectionType connectionType, int windowID, DateTime date) {
            List<PlaceWindowHistoryItem> windowHistory = new List<PlaceWindowHistoryItem>();

            using (IStoreConnection conn = connectionType.CreateConnection()) 
            using (IDataReader reader = _data.GetWindowHistory(conn, windowID, date)) {
                // A single result set is read here, one row per history event.
                while (reader.Read()) {
                    // Decides how the shared WindowAction column is read: a value of 1 marks a
                    // window action and any other value is treated as a ticket action.
                    int historyType = reader.GetValue<int>("HistoryType");
                    PlaceWindowHistoryItem item = new PlaceWindowHistoryItem() {
                        CreateDate = reader.GetValue<DateTime>("CreateDate"),
                        Login = reader.GetValue<string>("NTLogin"),
                        TicketNumber = reader.GetValue<string>("TicketNumber"),
                        IdleTime = new TimeSpan(0, 0, reader.GetValue<int>("IdleTime")),
                        RefuseActionReason = reader.GetValue<string>("ActionRefuseReason"),
                        RefuseActionComment = reader.GetValue<string>("ActionComment"),
                    };

                    if (historyType == 1) { // WINDOW ACTION
                        // The WindowAction number is read as a WindowState; values the switch does
                        // not list leave item.Action at its default.
                        switch ((WindowState)reader.GetValue<int>("WindowAction"))
                        {
                            case WindowState.Closed:
                                item.Action = PlaceWindowAction.Close;
                                break;
                            case WindowState.ClosedBySystem:
                                item.Action = PlaceWindowAction.SystemClose;
                                break;
                            case WindowState.Opened:
                                item.Action = PlaceWindowAction.Open;
                                break;
                            case WindowState.Paused:
                                item.Action = PlaceWindowAction.Paused;
                                break;
                            case WindowState.Resume:
                                item.Action = PlaceWindowAction.Resume;
                                break;
                        }
                    } else {
                        // IsTicketAction is set for every non-window row, even when the action
                        // value is not one listed in the switch below.
                        item.IsTicketAction = true;
                        // The same WindowAction column is read here as a TicketAction value;
                        // values that are not listed leave Action unchanged.
                        switch ((TicketAction)reader.GetValue<int>("WindowAction"))
                        {
                            case TicketAction.CallTicket:
                                item.Action = PlaceWindowAction.Call;
                                break;
                            case TicketAction.Complete:
                                item.Action = PlaceWindowAction.Complete;
                                break;
                            case TicketAction.HoldOver:
                                // TicketAction.HoldOver becomes
                                // PlaceWindowAction.HoldOverToWindow.
                                item.Action = PlaceWindowAction.HoldOverToWindow;
                                break;
                            case TicketAction.HoldOverToQueue:
                                item.Action = PlaceWindowAction.HoldOverToQueue;
                                break;
                            case TicketAction.ManagerHoldOverToQueue:
                                item.Action = PlaceWindowAction.ManagerHoldOverToQueue;
                                break;
                            case TicketAction.ManagerRefuse:
                                item.Action = PlaceWindowAction.ManagerRefuse;
                                break;
                            case TicketAction.Next:
                                item.Action = PlaceWindowAction.Next;
                                break;
                            case TicketAction.Refuse:
                                item.Action = PlaceWindowAction.Refuse;
                                break;
                            case TicketAction.Start:
                                item.Action = PlaceWindowAction.Start;
                                break;
                            case TicketAction.TakeHoldOver:
                                item.Action = PlaceWindowAction.TakeHoldOver;
                                break;
                        }
                    }
                    // Rows are added in reader order, so the history keeps whatever order the
                    // query returns.
                    windowHistory.Add(item);
                }
            }

            return windowHistory;
        }




        /// <summary>Получить данные о заданном окне</summary>
        /// <param name="connectionType">тип подключения к БД</param>
        /// <param name="windowID">код заданного окна</param>
        /// <returns>Данные о заданном окне</returns>
        public PlaceWindowDetails GetWindowDetails(IStoreConnectionType connectionType, int windowID) 
        {
            // AllowServices is created before reading, so it is an empty list rather than null
            // when the window has no service rows.
            PlaceWindowDetails details = new PlaceWindowDetails()
            {
                AllowServices = new List<PlaceWindowService>()
            };

            using (IStoreConnection conn = connectionType.CreateConnection())
            using (IDataReader reader = _data.GetWindowDetails(conn, windowID))
            {
                #region READ WINDOW DETAILS
                // No row in the first result set means the window is not registered, which is
                // reported with WindowNotRegisteredException.
                if (!reader.Read())
                    throw new WindowNotRegisteredException(windowID);

                // The ID is taken from the argument, not from the reader.
                details.ID = windowID;
                details.Number = reader.GetValue<int>("Number");
                details.WindowType = reader.GetValue<string>("WindowType");
                details.FullSectorName = reader.GetValue<string>("SectorFullName");
                details.OperatorName = reader.GetValue<string>("OperatorName");
                details.PlaceName = reader.GetValue<string>("PlaceName");

                details.TicketCurrentServiceName = reader.GetValue<string>("TicketCurrentServiceName");
                details.TicketOriginalServiceName = reader.GetValue<string>("TicketOriginalServiceName");
                // Time in the current status, from LastActivity seconds; _fillWindowStatus
                // computes IdleTime from the same column.
                details.TotalTimeInStatus = new TimeSpan(0, 0, reader.GetValue<int>("LastActivity"));
                details.TicketNumber = reader.GetValue<string>("TicketNumber");
                // Read as a nullable long so a window without a current ticket can be represented.
                details.TicketID = reader.GetValue<long?>("TicketID");

                // Classifies the window from the first row before the reader moves on to the other
                // result sets.
                _fillWindowStatus(reader, details);
                #endregion

                #region READING WINDOWS DATA
                // SERVICES
                reader.NextResult();
                // Zero or more rows, one per service allowed at this window.
                while (reader.Read()) {
                    details.AllowServices.Add(new PlaceWindowService() { Name = reader.GetValue<string>("ServiceName") });
                }

                // Work time
                reader.NextResult();
                // Each of the remaining sets is read as a single row; the result of Read is not
                // checked, so each set is expected to hold exactly one row.
                reader.Read();
                details.WorkingTime = new TimeSpan(0, 0, reader.GetValue<int>("WorkTime"));

                // Processing
                reader.NextResult();
                reader.Read();
                // Completed count and average processing time come from the same row.
                details.Completed = reader.GetValue<int>("Completed");
                details.ProcessingTimeAverage = new TimeSpan(0, 0, reader.GetValue<int>("ProcessingTimeAverage"));

                // Refused
                reader.NextResult();
                reader.Read();
                // Refused count for this window.
                details.Refused = reader.GetValue<int>("Refused");


                // Waiting
                reader.NextResult();
                reader.Read();
                // Waiting count for this window.
                details.Waiting = reader.GetValue<int>("Waiting");
                

                // Hold overed
                reader.NextResult();
                reader.Read();
                // HoldOvered count for this window.
                details.HoldOvered = reader.GetValue<int>("HoldOvered");


                // Processing
                reader.NextResult();
                reader.Read();
                // Processing count for this window.
                details.Processing = reader.GetValue<int>("Processing");


                // WaitingTimeAverage
                reader.NextResult();
                reader.Read();
                // Final set: average waiting time for this window, in seconds.
                details.WaitingTimeAverage = new TimeSpan(0, 0, reader.GetValue<int>("WaitingTimeAverage"));
				#endregion
            }

            // Returns details combining the window row, its services and the single-row
            // aggregates.
            return details;
        }




        #region ПРИВАТНЫЕ МЕТОДЫ
        /// <summary>
        /// Sets Status, IdleTime and IdleStatus from the reader's current row; it takes
        /// BasePlaceWindow so that both PlaceWindow and PlaceWindowDetails can use it, and the
        /// reader must already be positioned on a row.
        /// </summary>
        private void _fillWindowStatus(IDataReader reader, BasePlaceWindow window)
        {
            window.Status = (WindowState)reader.GetValue<int>("WindowStateID");
            // A null ticket state means no ticket at the window, which chooses the plain idle
            // check below.
            TicketStatus? ticketStatus = (TicketStatus?)reader.GetValue<int?>("TicketStateID");
            // The three limits come from the row in seconds, and each is compared with the time
            // since LastActivity.
            TimeSpan maxIdle = new TimeSpan(0, 0, reader.GetValue<int>("MaxIdleTime"));
            TimeSpan maxWaiting = new TimeSpan(0, 0, reader.GetValue<int>("MaxWaitingTime"));
            TimeSpan maxProcessing = new TimeSpan(0, 0, reader.GetValue<int>("MaxProcessingTime"));

            // IdleTime starts as the full time since the last activity and is later cut to the
            // overrun only when a limit is exceeded.
            window.IdleTime = new TimeSpan(0, 0, reader.GetValue<int>("LastActivity"));
            switch (window.Status)
            {
                // Closed windows keep the full IdleTime, and IdleStatus is not assigned for them;
                // any state other than the four listed, such as Resume, also passes through
                // without an IdleStatus.
                case WindowState.Closed:
                case WindowState.ClosedBySystem:
                    break;

                case WindowState.Opened:
                case WindowState.Paused:
                    if (ticketStatus != null)
                    {
                        // A ticket waiting at the window is measured against MaxWaitingTime; any
                        // other ticket state is measured against MaxProcessingTime.
                        if (ticketStatus == TicketStatus.WindowWaiting)
                        {
                            TimeSpan time = window.IdleTime;
                            // The comparison uses <=, so reaching the limit exactly still counts
                            // as normal waiting.
                            if (time.TotalSeconds <= maxWaiting.TotalSeconds)
                                window.IdleStatus = PlaceWindowIdleStatus.Waiting;
                            else
                            {
                                // IdleTime is replaced by the overrun: with LastActivity 400 and
                                // MaxWaitingTime 300, IdleTime becomes 100 seconds and the status
                                // becomes ExcessWaiting.
                                window.IdleTime = window.IdleTime.Subtract(maxWaiting);
                                window.IdleStatus = PlaceWindowIdleStatus.ExcessWaiting;
                            }
                        }
                        else
                        {
                            TimeSpan time = window.IdleTime;
                            // Same rule for processing: at or under MaxProcessingTime the full
                            // time is kept and the status is Processing.
                            if (time.TotalSeconds <= maxProcessing.TotalSeconds)
                                window.IdleStatus = PlaceWindowIdleStatus.Processing;
                            else
                            {
                                // For example, 900 seconds against a 600-second processing limit
                                // leaves an IdleTime of 300 seconds with ExcessProcessing.
                                window.IdleTime = window.IdleTime.Subtract(maxProcessing);
                                window.IdleStatus = PlaceWindowIdleStatus.ExcessProcessing;
                            }
                        }
                    }
                    else
                    {
                        // With no ticket, an open or paused window is Idle up to MaxIdleTime; for
                        // example, 90 seconds against 120 stays Idle with IdleTime 90.
                        if (window.IdleTime.TotalSeconds <= maxIdle.TotalSeconds)
                            window.IdleStatus = PlaceWindowIdleStatus.Idle;
                        else
                        {
                            // Past the idle limit only the excess is kept: 200 seconds against 120
                            // gives an IdleTime of 80 with ExcessIdle.
                            window.IdleTime = window.IdleTime.Subtract(maxIdle);
                            window.IdleStatus = PlaceWindowIdleStatus.ExcessIdle;
                        }
                    }
                    break;
            }
        }
        #endregion
    }
}
