/*
 * Builds a per-window-group service report of issued, completed, present and refused ticket counts
 * plus average processing and waiting times. It either splits one day into a day session
 * (08:00–19:59:59) and a night session (20:00–07:59:59 next day), or gives one total over a range
 * of days. Each public method opens one connection, calls _getData once per queried range, then
 * runs _clearReport to drop window groups with no activity. _getData parses a single
 * multi-result-set reader from ServiceData, so the order of its result sets is fixed.
 * GetSessionReport also folds the two sessions into a per-group daily summary, pairing groups by
 * their list position.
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
    public class ServiceController
    {
        /// <summary>
        /// Data layer whose GetSessionReport returns the multi-result-set reader that _getData
        /// parses.
        /// </summary>
        private ServiceData _data;
        private TicketStallData _ticketStallData;

        public ServiceController()
        {
            //Create instance other data-layers
            _data = new ServiceData();
            _ticketStallData = new TicketStallData();
        }

        /// <summary>
        /// Builds the day and night sessions for the calendar day of sessionDate and loads each
        /// with its own session range ID, 1 for day and 2 for night. It then adds a summary list
        /// that combines both sessions for each window group.
        /// </summary>
        public ServiceReport GetSessionReport(IStoreConnectionType connectionType, DateTime sessionDate)
        {
            ServiceReport report = new ServiceReport();
            // Strips the time of day through a string round trip, then moves to 08:00, so any hour
            // the caller passes for a day gives the same report.
            sessionDate = Convert.ToDateTime(sessionDate.ToShortDateString()).AddHours(8);
            // Day session: 08:00 plus 43199 s ends at 19:59:59. StartPeriod and EndPeriod repeat
            // the same clock times as TimeSpans; the four-argument constructor takes days, hours,
            // minutes and seconds.
            report.Sessions.Add(new ServiceSession()
            {
                ID = 1,
                Name = "День",
                StartDate = sessionDate,
                EndDate = sessionDate.AddSeconds(43199),
                StartPeriod = new TimeSpan(8, 0, 0),
                EndPeriod = new TimeSpan(0, 19, 59, 59)
            });
            // Night starts 12 h later at 20:00 and ends at 08:00 plus 86399 s, which is 07:59:59
            // on the next day. Its ID 2 is passed to the data layer as the session range.
            report.Sessions.Add(new ServiceSession()
            {
                ID = 2,
                Name = "Ночь",
                StartDate = sessionDate.AddHours(12),
                EndDate = sessionDate.AddSeconds(86399),
                StartPeriod = new TimeSpan(20, 0, 0),
                EndPeriod = new TimeSpan(0, 7, 59, 59)
            });

            //Get DB Data
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                //Обработать каждую сессию
                for (int i = 0; i < report.Sessions.Count; i++)
                    report.Sessions[i].ServiceWindowGroups = this._getData(connection, report.Sessions[i].StartDate, report.Sessions[i].EndDate, report.Sessions[i].ID);
            }

            //Подвести итоги по двум сессиям
            List<ServiceWindowGroup> summary = new List<ServiceWindowGroup>();
            // Groups are paired across sessions by index j, so this relies on both _getData calls
            // returning the same groups in the same order. It runs before _clearReport, so groups
            // that cleanup later removes from the sessions still get a summary entry.
            for (int j = 0; j < report.Sessions[0].ServiceWindowGroups.Count; j ++)
            {
                ServiceWindowGroup summaryGroup = new ServiceWindowGroup();
                summaryGroup.ID = report.Sessions[0].ServiceWindowGroups[j].ID;
                summaryGroup.Name = "За полную смену(сутки)";
                for (int i = 0; i < report.Sessions.Count; i++)
                {
                    // Only Completed, Created and the two averages are combined; Present and
                    // Refused are not copied into the summary group.
                    summaryGroup.Completed += report.Sessions[i].ServiceWindowGroups[j].Completed;
                    summaryGroup.Created += report.Sessions[i].ServiceWindowGroups[j].Created;
                    summaryGroup.AvgProcessing = summaryGroup.AvgProcessing.Add(report.Sessions[i].ServiceWindowGroups[j].AvgProcessing);
                    summaryGroup.AvgWaiting = summaryGroup.AvgWaiting.Add(report.Sessions[i].ServiceWindowGroups[j].AvgWaiting);
                }
                // The summed averages are divided by the session count with integer division and
                // are not weighted by ticket counts; e.g. 100 s by day and 51 s at night give 151
                // / 2 = 75 s.
                summaryGroup.AvgProcessing = new TimeSpan(0, 0, (int)summaryGroup.AvgProcessing.TotalSeconds / report.Sessions.Count);
                summaryGroup.AvgWaiting = new TimeSpan(0, 0, (int)summaryGroup.AvgWaiting.TotalSeconds / report.Sessions.Count);
                summary.Add(summaryGroup);
            }
            //Очистить от пустых значений
            this._clearReport(report);
            // Summary is set only after _clearReport has run, so this list is never trimmed by it.
            report.Summary = summary;

            return report;
        }

        /// <summary>
        /// Reports one total per window group over whole working days, from 08:00 on the start day
        /// to 07:59:59 after the end day.
        /// </summary>
        public ServiceReport GetSummarySessionReport(IStoreConnectionType connectionType, DateTime startPeriod, DateTime endPeriod)
        {
            // The check runs before the times are stripped, so a start later in the same day than
            // the end still throws.
            if (startPeriod > endPeriod)
                throw new Exception("Дата начала отчета не может быть больше даты окончания отчета");
            
            ServiceReport report = new ServiceReport();
            //Задать период
            DateTime dateStart = Convert.ToDateTime(startPeriod.ToShortDateString());
            startPeriod = dateStart.AddHours(8);
            DateTime dateEnd = Convert.ToDateTime(endPeriod.ToShortDateString());
            // End is the end day plus one day plus 28799 s, i.e. 07:59:59 the following morning;
            // e.g. equal start and end days cover one 24-hour shift.
            endPeriod = dateEnd.AddDays(1).AddSeconds(28799);
            //Добавить рабочие сессии на период
            report.Sessions.Add(new ServiceSession()
            {
                Name = "День",
                StartDate = startPeriod,
                EndDate = startPeriod.AddHours(11),
                StartPeriod = new TimeSpan(8, 0, 0),
                EndPeriod = new TimeSpan(0, 19, 59, 59)
            });
            // Both sessions here only describe the shift layout: day ends at 19:00, night runs
            // 20:00 to 07:00 next day, and no ID is set. No data is loaded into them.
            report.Sessions.Add(new ServiceSession()
            {
                Name = "Ночь",
                StartDate = startPeriod.AddHours(12),
                EndDate = startPeriod.AddHours(23),
                StartPeriod = new TimeSpan(20, 0, 0),
                EndPeriod = new TimeSpan(0, 7, 59, 59)
            });
            //Получить данные из БД
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                // A null session range asks the data layer for the whole period at once, so
                // Summary is filled directly. Because Summary is then set, _clearReport trims
                // Summary and leaves the sessions alone.
                report.Summary = this._getData(connection, startPeriod, endPeriod, null);
            }

            //Очистить от пустых значений
            this._clearReport(report);

            return report;
        }

        /// <summary>
        /// Removes window groups whose Completed, Created, Present and Refused are all zero;
        /// average times are not checked. With Summary set, only Summary is trimmed. Otherwise a
        /// group is removed from the sessions only if it is empty in every session.
        /// </summary>
        private void _clearReport(ServiceReport report)
        {
            if (report.Summary != null)
            {
                for (int i = 0; i < report.Summary.Count; i++)
                {
                    ServiceWindowGroup windowGroup = report.Summary[i];
                    if (windowGroup.Completed == 0 && windowGroup.Created == 0 && windowGroup.Present == 0 && windowGroup.Refused == 0)
                    {
                        report.Summary.Remove(windowGroup);
                        // Steps back so the element that shifted into slot i after Remove is also
                        // checked.
                        i--;
                    }
                }
            }
            else
            {
                //Для определения пустых групп окон
                Dictionary<int, int> windowGroupRange = new Dictionary<int, int>();
                //Поиск пустых значений
                foreach (ServiceSession session in report.Sessions)
                {
                    for (int i = 0; i < session.ServiceWindowGroups.Count; i++)
                    {
                        ServiceWindowGroup windowGroup = session.ServiceWindowGroups[i];
                        if (windowGroup.Completed == 0 && windowGroup.Created == 0 && windowGroup.Present == 0 && windowGroup.Refused == 0)
                        {
                            // Counts, per group ID, in how many sessions the group is empty; e.g.
                            // a group empty by day but busy at night gets 1 and stays in both
                            // sessions.
                            if (!windowGroupRange.ContainsKey(windowGroup.ID))
                                windowGroupRange.Add(windowGroup.ID, 0);
                            
                            windowGroupRange[windowGroup.ID]++;
                        }
                    }
                }
                //Удаление из данных пустых групп окон
                foreach (KeyValuePair<int, int> emptyWindowGroup in windowGroupRange)
                {
                    //Найдены пустые данные в обоих рабочих сессиях
                    if (emptyWindowGroup.Value == report.Sessions.Count)
                    {
                        //Удалить данные по сессии
                        foreach (ServiceSession serviceSession in report.Sessions)
                        {
                            // This is the session's own list, so removing from it changes the
                            // report. Single throws if a session lacks the ID or holds it twice.
                            List<ServiceWindowGroup> deletedList= serviceSession.ServiceWindowGroups;
                            deletedList.Remove(serviceSession.ServiceWindowGroups.Single(n => n.ID == emptyWindowGroup.Key));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parses the ServiceData reader in a fixed result-set order: tickets, window groups,
        /// completed with processing time, waiting time, refused, present, then issued tickets.
        /// Times arrive as whole seconds and become TimeSpans; any count not returned for a group
        /// is left unset.
        /// </summary>
        private List<ServiceWindowGroup> _getData(IStoreConnection connection, DateTime startDate, DateTime endDate, int? sessionRangeID)
        {
            Dictionary<int, ServiceWindowGroup> windowGroups = new Dictionary<int, ServiceWindowGroup>();
            Dictionary<int, int> ticketWindowGroup = new Dictionary<int, int>();
            using (IDataReader reader = _data.GetSessionReport(connection, startDate, endDate, sessionRangeID))
            {
                while (reader.Read())
                {
                    // Add throws on a repeated ticket ID, so this result set must hold one row per
                    // ticket.
                    ticketWindowGroup.Add(reader.GetValue<int>("ID"), reader.GetValue<int>("WindowGroupID"));
                }
                
                //Группы окон
                reader.NextResult();
                // Every later result set looks groups up by WindowGroupID, so each ID used there
                // must appear in this set or the indexer throws KeyNotFoundException.
                while (reader.Read())
                {
                    int id = reader.GetValue<int>("ID");
                    windowGroups.Add(id, new ServiceWindowGroup()
                    {
                        ID = id,
                        Name = reader.GetValue<string>("Name")
                    });
                }
                //обслужено
                reader.NextResult();
                while (reader.Read())
                {
                    // If a group has several rows in one set, the last row's values win.
                    var windowGroupService = windowGroups[reader.GetValue<int>("WindowGroupID")];
                    windowGroupService.Completed = reader.GetValue<int>("Completed");
                    windowGroupService.AvgProcessing = new TimeSpan(0, 0, reader.GetValue<int>("ProcessingTime"));
                }
                //ожидалось
                reader.NextResult();
                while (reader.Read())
                {
                    var windowGroupService = windowGroups[reader.GetValue<int>("WindowGroupID")];
                    windowGroupService.AvgWaiting = new TimeSpan(0, 0, reader.GetValue<int>("WaitTime"));
                }
                //Явок не было
                reader.NextResult();
                while (reader.Read())
                {
                    var windowGroupService = windowGroups[reader.GetValue<int>("WindowGroupID")];
                    windowGroupService.Refused = reader.GetValue<int>("Refused");
                }
                //Явившихся
                reader.NextResult();
                while (reader.Read())
                {
                    var windowGroupService = windowGroups[reader.GetValue<int>("WindowGroupID")];
                    windowGroupService.Present = reader.GetValue<int>("Present");
                }
                //Выдано талонов
                reader.NextResult();
                while (reader.Read())
                {
                    var windowGroupService = windowGroups[reader.GetValue<int>("WindowGroupID")];
                    windowGroupService.Created = reader.GetValue<int>("IssuedTickets");
                }
            }

            // Groups are returned in dictionary enumeration order; GetSessionReport pairs the day
            // and night lists by position.
            return windowGroups.Values.ToList();
        }
    }
}
