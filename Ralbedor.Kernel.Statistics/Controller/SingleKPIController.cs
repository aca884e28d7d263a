/*
 * Reads queue statistics from SingleKPIData for one reporting day or a date range and turns each
 * reader row into a small flat record. The records cover window counts and work time per session
 * range, issued and present tickets, and average waiting and processing times per window group.
 * Each public method opens its own connection, disposes it before returning, and walks one reader
 * row by row. Window group names come from a cache that _init fills once per controller instance,
 * so GetSessionTotalWindows must call it before resolving names.
 */
using System;
using System.Collections.Generic;
using Ralbedor.Kernel.Common.Data;
using System.Data;
using Ralbedor.Kernel.Statistics.Data;

namespace Ralbedor.Kernel.Statistics.Controller
{
    public class SingleKPIController
    {
        /// <summary>
        /// Holds the queries; every reader it returns is disposed here by a using block.
        /// </summary>
        private SingleKPIData _data;
        /// <summary>
        /// Cache of window groups by ID, null until the first _init. It is never refreshed, so
        /// groups added later in the database are missing for this instance.
        /// </summary>
        private Dictionary<int, WindowGroup> _windowGroups;

        /// <summary>
        /// Row of the window-group cache; only Name is read in this class.
        /// </summary>
        internal class WindowGroup
        {
            internal int ID { get; set; }
            internal string Name { get; set; }
            internal int WindowCount { get; set; }
        }
        //Инициализировать группы окон
        private void _init(IStoreConnection connection)
        {
            // Loads only on the first call; later calls reuse the same cache, even when they pass
            // another connection.
            if (_windowGroups == null)
            {
                _windowGroups = new Dictionary<int, WindowGroup>();
                using (IDataReader reader = _data.GetWindowGroups(connection))
                {
                    while (reader.Read())
                    {
                        int id = reader.GetValue<int>("ID");
                        // Add throws if the reader returns the same ID twice.
                        _windowGroups.Add(id, new WindowGroup()
                        {
                            ID = id,
                            Name = reader.GetValue<string>("Name"),
                            WindowCount = reader.GetValue<int>("Cnt")
                        });
                    }
                }
            }
        }

        public SingleKPIController()
        {
            _data = new SingleKPIData();
        }

        /// <summary>
        /// Returns the data layer's threshold unchanged. WindowController compares the same
        /// data-layer value with a window's worked minutes to decide whether the window counts as
        /// active.
        /// </summary>
        public int GetTimeOfWorkWindow(IStoreConnectionType connectionType)
        {
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                return _data.GetTimeOfWorkWindow(connection);
            }
        }

        /// <summary>
        /// Returns window counts per window group and session range for reportDay. If the first
        /// result set is empty, it falls back to the second set and assumes the same count for both
        /// sessions.
        /// </summary>
        public List<SessionTotalWindows> GetSessionTotalWindows(IStoreConnectionType connectionType, DateTime reportDay)
        {
            List<SessionTotalWindows> sessionTotalWindows = new List<SessionTotalWindows>();
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                // Must run before the loop because names are looked up in _windowGroups; a group
                // ID missing from the cache throws KeyNotFoundException.
                _init(connection);

                using (IDataReader reader = _data.GetSessionTotalWindows(connection, reportDay))
                {
                    while (reader.Read())
                    {
                        int windowGroupID = reader.GetValue<int>("WindowGroupID");
                        int windowCount = reader.GetValue<int>("WindowCount");
                        sessionTotalWindows.Add(new SessionTotalWindows()
                        {
                            WindowGroupID = windowGroupID,
                            WindowGroupName = _windowGroups[windowGroupID].Name,
                            SessionRangeID = reader.GetValue<int>("SessionRangeID"),
                            Count = reader.GetValue<int>("WindowCount")
                        });
                    }
                    //В случае отсуствия окон, взять за основу количество окон
                    if (sessionTotalWindows.Count == 0)
                    {
                        // The second result set is read only in this fallback; otherwise it stays
                        // unread when the reader is disposed.
                        reader.NextResult();
                        while (reader.Read())
                        {
                            int windowGroupID = reader.GetValue<int>("WindowGroupID");
                            int windowCount = reader.GetValue<int>("WindowCount");
                            // Each fallback row becomes two entries, one for session range 1 and
                            // one for 2; e.g. group 3 with 4 windows yields (3, 1, 4) and (3, 2,
                            // 4).
                            sessionTotalWindows.Add(new SessionTotalWindows()
                            {
                                WindowGroupID = windowGroupID,
                                WindowGroupName = _windowGroups[windowGroupID].Name,
                                SessionRangeID = 1,
                                Count = windowCount
                            });
                            sessionTotalWindows.Add(new SessionTotalWindows()
                            {
                                WindowGroupID = windowGroupID,
                                WindowGroupName = _windowGroups[windowGroupID].Name,
                                SessionRangeID = 2,
                                Count = windowCount
                            });
                        }
                    }   
                }
            }
            return sessionTotalWindows;
        }

        /// <summary>
        /// Maps each row to a window's work time in one session range of reportDay. No names are
        /// resolved, so _init is not needed.
        /// </summary>
        public List<SessionWorkWindow> GetSessionWorkWindows(IStoreConnectionType connectionType, DateTime reportDay)
        {
            List<SessionWorkWindow> sessionWorkWindowTime = new List<SessionWorkWindow>();
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                using (IDataReader reader = _data.GetSessionWorkWindows(connection, reportDay))
                {
                    while (reader.Read())
                    {
                        sessionWorkWindowTime.Add(new SessionWorkWindow()
                            {
                                WindowID = reader.GetValue<int>("WindowID"),
                                SessionRangeID = reader.GetValue<int>("SessionRangeID"),
                                WorkTime = reader.GetValue<int>("WorkTime"),
                                WindowGroupID = reader.GetValue<int>("WindowGroupID"),
                            });
                    }
                }
            }
            return sessionWorkWindowTime;
        }

        /// <summary>
        /// Issued-ticket counts per window group for the range; the int column widens into the long
        /// Count.
        /// </summary>
        public List<SessionPrintedTickets> GetPrintedTickets(IStoreConnectionType connectionType, DateTime startDate, DateTime endDate)
        {
            List<SessionPrintedTickets> printedTickets = new List<SessionPrintedTickets>();
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                using (IDataReader reader = _data.GetPrintedTickets(connection, startDate, endDate))
                {
                    while (reader.Read())
                    {
                        printedTickets.Add(new SessionPrintedTickets()
                        {
                            WindowGroupID = reader.GetValue<int>("WindowGroupID"),
                            Count = reader.GetValue<int>("IssuedTickets")
                        });
                    }
                }
            }
            return printedTickets;
        }

        /// <summary>
        /// Tickets counted as present per window group over the range, read from the PresentTickets
        /// column.
        /// </summary>
        public List<SessionPresentTickets> GetPresentTickets(IStoreConnectionType connectionType, DateTime startDate, DateTime endDate)
        {
            List<SessionPresentTickets> presentTickets = new List<SessionPresentTickets>();
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                using (IDataReader reader = _data.GetPresentTickets(connection, startDate, endDate))
                {
                    while (reader.Read())
                    {
                        presentTickets.Add(new SessionPresentTickets()
                        {
                            WindowGroupID = reader.GetValue<int>("WindowGroupID"),
                            Count = reader.GetValue<int>("PresentTickets")
                        });
                    }
                }
            }
            return presentTickets;
        }

        /// <summary>
        /// Average waiting time per window group, kept as the raw integer from the AvgWaiteTime
        /// column with no TimeSpan conversion.
        /// </summary>
        public List<SessionAvgQueueTime> GetSessionAvgQueueTime(IStoreConnectionType connectionType, DateTime startDate, DateTime endDate)
        {
            List<SessionAvgQueueTime> sessionAvgQueueTime = new List<SessionAvgQueueTime>();
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                using (IDataReader reader = _data.GetSessionAvgQueueTime(connection, startDate, endDate))
                {
                    while (reader.Read())
                    {
                        sessionAvgQueueTime.Add(new SessionAvgQueueTime()
                        {
                            WindowGroupID = reader.GetValue<int>("WindowGroupID"),
                            AvgWaiteTime = reader.GetValue<int>("AvgWaiteTime")

                        });
                    }
                }
            }
            return sessionAvgQueueTime;
        }

        /// <summary>
        /// Average processing time per window group, read from the ProcessingTime column and kept
        /// as a raw integer.
        /// </summary>
        public List<SessionAvgProcessingTime> GetSessionAvgProcessingTime(IStoreConnectionType connectionType, DateTime startDate, DateTime endDate)
        {
            List<SessionAvgProcessingTime> sessionAvgProcessingTime = new List<SessionAvgProcessingTime>();
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                using (IDataReader reader = _data.GetSessionAvgProcessingTime(connection, startDate, endDate))
                {
                    while (reader.Read())
                    {
                        sessionAvgProcessingTime.Add(new SessionAvgProcessingTime()
                        {
                            WindowGroupID = reader.GetValue<int>("WindowGroupID"),
                            AvgProcessingTime = reader.GetValue<int>("ProcessingTime")

                        });
                    }
                    
                }
            }
            return sessionAvgProcessingTime;
        }
    }
}
