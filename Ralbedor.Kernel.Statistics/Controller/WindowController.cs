/*
 * Builds a per-window-group report for one shift of a day. Each group holds its sectors and each
 * sector its windows. Every level carries completed tickets, average processing and waiting times,
 * idle times, and a count of windows that worked long enough to be active. GetReport loads groups
 * and sectors, then the shift's window statistics from WindowData in a fixed result-set order,
 * then work times from SingleKPIData, all over one connection. It then links windows into sectors
 * and sectors into groups, and totals bottom up from window to sector to group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Statistics.Data;
using Ralbedor.Kernel.Statistics.Model;
using System.Data;

namespace Ralbedor.Kernel.Statistics.Controller
{
    //Класс считывает свдения об ОН и группах окон
    public class WindowController
    {
        /// <summary>
        /// Source of window rows and their per-window statistics for a time range.
        /// </summary>
        private WindowData _data;
        private CommonData _commonData;
        private SingleKPIData _singleKpiData;

        public WindowController()
        {
            _data = new WindowData();
            _commonData = new CommonData();
            _singleKpiData = new SingleKPIData();
        }

        //Построить отчет
        public List<WindowGroupWindow> GetReport(IStoreConnectionType connectionType, DateTime date, SessionPeriod reportSession)
        {
            //Хаш по кодам групп окон
            Dictionary<int, WindowGroupWindow> windowGroups = new Dictionary<int, WindowGroupWindow>();
            //Хеш по кодам секторов
            Dictionary<int, Dictionary<int, WindowSector>> sectorWindowGroup = new Dictionary<int, Dictionary<int, WindowSector>>();
            //Хаш по кодам окон с группами окон
            Dictionary<int, KeyValuePair<int, Window>> windowData = new Dictionary<int, KeyValuePair<int, Window>>();
            //Больше этого времени окно считается действующим
            int maxActiveWindowTime = 0;

            // One connection serves every query and all readers are disposed inside it; the
            // linking and totals below run on data already in memory.
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                // This threshold is compared below with WorkedTime.TotalMinutes, so a window
                // counts as active only when it worked strictly more minutes than this.
                maxActiveWindowTime = _singleKpiData.GetTimeOfWorkWindow(connection);

                //Получить все группы окон
                using (IDataReader reader = _commonData.GetWindowGroups(connection))
                {
                    while (reader.Read())
                    {
                        int id = reader.GetValue<int>("ID");
                        windowGroups.Add(id, new WindowGroupWindow()
                        {
                            ID = id,
                            Name = reader.GetValue<string>("Name")
                        });
                        // Each group starts with an empty sector map, so groups with no sectors or
                        // windows still appear in the result.
                        sectorWindowGroup.Add(id, new Dictionary<int, WindowSector>());
                    }
                }
                //Секторы внутри каждой группы
                using (IDataReader reader = _commonData.GetWindowGroupSectors(connection))
                {
                    while (reader.Read())
                    {
                        // A sector row whose WindowGroupID was not returned as a group throws
                        // KeyNotFoundException, and the same sector ID twice in one group throws
                        // on Add.
                        var sectors = sectorWindowGroup[reader.GetValue<int>("WindowGroupID")];
                        int sectorID = reader.GetValue<int>("SectorID");
                        sectors.Add(sectorID, new WindowSector()
                        {
                            ID = sectorID,
                            Name = reader.GetValue<string>("FullName")
                        });
                    }
                }

                // Дата начала смены
                DateTime dateFrom = Convert.ToDateTime(date.ToShortDateString());
                // Both bounds start at midnight of date after the string round trip strips the
                // time.
                DateTime dateTo = dateFrom;
                // Day covers 08:00 to 19:59:59. Any other SessionPeriod is treated as night, from
                // 20:00 to 07:59:59 next day (32 h minus 1 s).
                if (reportSession == SessionPeriod.Day)
                {
                    dateFrom = dateFrom.AddHours(8);
                    dateTo = dateTo.AddHours(20).AddSeconds(-1);
                }
                else
                {
                    dateFrom = dateFrom.AddHours(20);
                    dateTo = dateTo.AddHours(32).AddSeconds(-1); 
                }
                //Получить информацию о окнах
                using (IDataReader reader = _data.GetWindows(connection, dateFrom, dateTo, null, null))
                {
                    while (reader.Read())
                    {
                        Window window = new Window()
                        {
                            ID = reader.GetValue<int>("ID"),
                            Number = reader.GetValue<int>("Number"),
                            SectorID = reader.GetValue<int>("SectorID")
                        };

                        // Keeps the window's group ID beside it, since Window holds only its
                        // SectorID and sector maps are kept per group.
                        windowData.Add(window.ID, new KeyValuePair<int, Window>(reader.GetValue<int>("WindowGroupID"), window));
                    }

                    //Время простоя операциониста
                    reader.NextResult();
                    while (reader.Read())
                    {
                        // windowEntry is a copy of the pair, but its Value is the same Window
                        // object, so setting properties through it updates the stored window. An
                        // unknown WindowID throws.
                        KeyValuePair<int, Window> windowEntry = windowData[reader.GetValue<int>("WindowID")];
                        windowEntry.Value.IdleTime = new TimeSpan(0, 0, reader.GetValue<int>("SummaryIdleTime"));
                    }

                    //Время простоя от клиента к окну
                    reader.NextResult();
                    while (reader.Read())
                    {
                        KeyValuePair<int, Window> windowEntry = windowData[reader.GetValue<int>("WindowID")];
                        // All time columns here are whole seconds; this set supplies both an
                        // average wait and a summed idle time per window.
                        windowEntry.Value.WaitingTime = new TimeSpan(0, 0, reader.GetValue<int>("AvgWaitingTime"));
                        windowEntry.Value.IdleWaitingTime = new TimeSpan(0, 0, reader.GetValue<int>("SummaryIdleTime"));
                    }

                    //Время простоя окна от обработки к обработке
                    reader.NextResult();
                    while (reader.Read())
                    {
                        KeyValuePair<int, Window> windowEntry = windowData[reader.GetValue<int>("WindowID")];
                        windowEntry.Value.ProcessingTime = new TimeSpan(0, 0, reader.GetValue<int>("AvgProcessingTime"));
                        windowEntry.Value.IdleProcessingTime = new TimeSpan(0, 0, reader.GetValue<int>("SummaryIdleTime"));
                        windowEntry.Value.TicketCompleted = reader.GetValue<int>("Completed");
                    }

                    //Фактическое время простоя
                    reader.NextResult();
                    while (reader.Read())
                    {
                        KeyValuePair<int, Window> windowEntry = windowData[reader.GetValue<int>("WindowID")];
                        // FactIdleTime stays a plain integer, unlike the other times.
                        windowEntry.Value.FactIdlTime = reader.GetValue<int>("FactIdleTime");
                    }
                }

                //Время работы окна(Зачения по часу, сформированы они другим запросом)
                using (IDataReader reader = _singleKpiData.GetSessionWorkWindows(connection, date))
                {
                    while (reader.Read())
                    {
                        int sessionRangeID = reader.GetValue<int>("SessionRangeID");
                        // The query returns both sessions of the day, so only rows whose
                        // SessionRangeID equals the numeric value of reportSession are kept.
                        if (sessionRangeID == (int)reportSession)
                        {
                            // A window with work time but no row in the shift's window set throws
                            // KeyNotFoundException here; WorkTime is in seconds.
                            KeyValuePair<int, Window> windowEntry = windowData[reader.GetValue<int>("WindowID")];
                            windowEntry.Value.WorkedTime = new TimeSpan(0, 0, 0, reader.GetValue<int>("WorkTime"));
                        }
                    }
                }
            }

            //Сопоставить данные окна и сектора
            foreach (KeyValuePair<int, KeyValuePair<int, Window>> itemKey in windowData)
            {
                // Places each window into the sector of its own group; a SectorID not listed for
                // that group throws.
                var sectors = sectorWindowGroup[itemKey.Value.Key];
                WindowSector windowSector = sectors[itemKey.Value.Value.SectorID];
                windowSector.Windows.Add(itemKey.Value.Value);
            }

            //Сопоставить данные сектора и группы окон
            foreach (KeyValuePair<int, Dictionary<int, WindowSector>> keySectorData in sectorWindowGroup)
            {
                WindowGroupWindow windowGroupWindow = windowGroups[keySectorData.Key];
                // Every sector is added, including those without windows.
                foreach (KeyValuePair<int, WindowSector> itemSector in keySectorData.Value)
                    windowGroupWindow.Sectors.Add(itemSector.Value);
            }

            //Подвести итоги
            List<WindowGroupWindow> windowGroupWindows = windowGroups.Values.ToList();
            foreach (WindowGroupWindow windowGroupItem in windowGroupWindows)
            {
                // countWindowWorked counts sectors that had any processing time, and
                // countSectorWaited counts sectors that had any waiting time; they are the
                // divisors for the group averages.
                int countWindowWorked = 0, countSectorWaited = 0;
                foreach (WindowSector sector in windowGroupItem.Sectors)
                {
                    // WindowCount counts every window in the group, active or not.
                    windowGroupItem.WindowCount += sector.Windows.Count;
                    int countWindowAvgWait = 0, countWindowAvgProc = 0;
                    foreach (Window window in sector.Windows)
                    {
                        sector.TicketCompleted += window.TicketCompleted;
                        // Windows with zero time are left out of the average; e.g. 120 s, 0 s and
                        // 180 s give (120 + 180) / 2 = 150 s for the sector.
                        if (window.ProcessingTime.TotalSeconds > 0)
                        {
                            sector.ProcessingTime = sector.ProcessingTime.Add(window.ProcessingTime);
                            countWindowAvgProc++;
                        }
                        if (window.WaitingTime.TotalSeconds > 0)
                        {
                            sector.WaitingTime = sector.WaitingTime.Add(window.WaitingTime);
                            countWindowAvgWait++;
                        }
                        sector.IdleWaitingTime = sector.IdleWaitingTime.Add(window.IdleWaitingTime);
                        sector.IdleTime = sector.IdleTime.Add(window.IdleTime);
                        sector.IdleProcessingTime = sector.IdleProcessingTime.Add(window.IdleProcessingTime);
                        sector.FactIdlTime += window.FactIdlTime;
                        // A window counts as worked only when its minutes exceed
                        // maxActiveWindowTime; e.g. with a threshold of 30, a window that worked
                        // exactly 30 minutes is not counted.
                        sector.WorkedWindows += window.WorkedTime.TotalMinutes > maxActiveWindowTime ? 1 : 0;
                    }
                    if (countWindowAvgProc > 0)
                    {
                        countWindowWorked++;
                        // The integer cast drops fractional seconds.
                        sector.ProcessingTime = new TimeSpan(0,0, (int)(sector.ProcessingTime.TotalSeconds / countWindowAvgProc));
                        // The group sums sector averages rather than window times, so each sector
                        // weighs the same however many windows it has.
                        windowGroupItem.ProcessingTime = windowGroupItem.ProcessingTime.Add(sector.ProcessingTime);
                    }
                    if (countWindowAvgWait > 0)
                    {
                        countSectorWaited++;
                        sector.WaitingTime = new TimeSpan(0,0, (int)(sector.WaitingTime.TotalSeconds / countWindowAvgWait));
                        windowGroupItem.WaitingTime = windowGroupItem.WaitingTime.Add(sector.WaitingTime);
                    }
                    // Counts and idle times are plain sums at every level; only processing and
                    // waiting times are averaged.
                    windowGroupItem.TicketCompleted += sector.TicketCompleted;
                    windowGroupItem.IdleWaitingTime = windowGroupItem.IdleWaitingTime.Add(sector.IdleWaitingTime);
                    windowGroupItem.IdleTime = windowGroupItem.IdleTime.Add(sector.IdleTime);
                    windowGroupItem.IdleProcessingTime = windowGroupItem.IdleProcessingTime.Add(sector.IdleProcessingTime);
                    windowGroupItem.FactIdlTime += sector.FactIdlTime;
                    windowGroupItem.WorkedWindows += sector.WorkedWindows;
                }
                if (countWindowWorked > 0)
                    windowGroupItem.ProcessingTime = new TimeSpan(0, 0, (int)(windowGroupItem.ProcessingTime.TotalSeconds / countWindowWorked));
                if (countSectorWaited > 0)
                    windowGroupItem.WaitingTime = new TimeSpan(0, 0, (int)(windowGroupItem.WaitingTime.TotalSeconds / countSectorWaited));
            }
            return windowGroupWindows;
        }
    }
}
