/*
 * Builds a per-service ticket summary for a date range by running one stored procedure through
 * TicketStallData and merging its three result sets into a list of TicketStallService. The
 * requested calendar days are first moved onto an 08:00-to-08:00 window. A connection is then
 * opened from the given connection type, and issued, completed and refused counts are read in that
 * order. Services whose three counts are all zero are dropped, and the connection and reader are
 * disposed before the list is returned.
 */
namespace Ralbedor.Kernel.Statistics.Controller
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using Ralbedor.Kernel.Common.Data;
    using Ralbedor.Kernel.Statistics.Data;
    using Ralbedor.Kernel.Statistics.Model;

    public class TicketStallController
    {
        /// <summary>
        /// TicketStallData has no fields, so this one instance serves every report call.
        /// </summary>
        private TicketStallData _data;

        public TicketStallController()
        {
            _data = new TicketStallData();
        }

        /// <summary>
        /// Returns one entry per service with any issued, completed or refused tickets in the
        /// shifted window; the list can be empty.
        /// </summary>
        public List<TicketStallService> GetSummaryReport(IStoreConnectionType connectionType, System.DateTime startDate, System.DateTime endDate)
        {
            // Equal dates pass and cover one working day; only a start later than the end is
            // rejected.
            if (startDate > endDate)
            {
                throw new Exception("Дата окончания периода не может быть меньше даты начала");
            }
            // Drops the time of day and sets the start to 08:00; with start day D and end day D,
            // this line and the next give D 08:00:00 through D+1 07:59:59.
            startDate = Convert.ToDateTime(startDate.ToShortDateString()).AddHours(8);
            // Ends one second before 08:00 on the day after the end date, so back-to-back reports
            // do not both include the 08:00:00 instant.
            endDate = Convert.ToDateTime(endDate.ToShortDateString()).AddDays(1).AddHours(8).AddSeconds(-1);

            List<TicketStallService> result = new List<TicketStallService>();
            using (IStoreConnection serviceConnection = connectionType.CreateConnection())
            {
                using (IDataReader reader = _data.GetSummaryReport(serviceConnection, startDate, endDate))
                {
                    while (reader.Read())
                    {
                        // First result set, issued tickets per service: every row adds a new
                        // entry, so this set forms the initial service list.
                        result.Add(new TicketStallService()
                        {
                            ID = reader.GetValue<int>("ID"),
                            Name = reader.GetValue<string>("ServiceName"),
                            IssuedTickets = reader.GetValue<int>("IssuedTickets")
                        });
                    }

                    // Moves to the second result set, completed tickets; the code depends on the
                    // sets arriving in issued, completed, refused order.
                    reader.NextResult();

                    while (reader.Read())
                    {
                        int serviceID = reader.GetValue<int>("ServiceID");
                        // SingleOrDefault throws if two entries already share this ID, so the
                        // first result set must not repeat a service.
                        var service = result.SingleOrDefault(n => n.ID == serviceID);
                        if (service != null)
                        {
                            service.CompletedTickets = reader.GetValue<int>("CompletedTickets");
                        }
                        else
                        {
                            // A service with completions but no issued row still gets an entry,
                            // with IssuedTickets left at 0.
                            service = new TicketStallService()
                            {
                                ID = serviceID,
                                Name = reader.GetValue<string>("ServiceName"),
                                CompletedTickets = reader.GetValue<int>("CompletedTickets")
                            };
                            result.Add(service);
                        }
                    }

                    // Third result set, refused tickets, merged the same way as completions.
                    reader.NextResult();

                    while (reader.Read())
                    {
                        int serviceID = reader.GetValue<int>("ServiceID");
                        var service = result.SingleOrDefault(n => n.ID == serviceID);
                        if (service != null)
                        {
                            service.RefusedTickets = reader.GetValue<int>("RefusedTickets");
                        }
                        else
                        {
                            service = new TicketStallService()
                            {
                                ID = serviceID,
                                Name = reader.GetValue<string>("ServiceName"),
                                RefusedTickets = reader.GetValue<int>("RefusedTickets")
                            };
                            result.Add(service);
                        }
                    }
                }
            }
            // Removes services whose three counts are all zero; i-- steps back so the element that
            // slid into the freed index is checked next. With counts [0,0,0] then [3,1,0], the
            // first is removed at i=0, i becomes -1 and then 0 again, and the second entry is
            // kept.
            for (int i = 0; i < result.Count; i++)
            {
                var item = result[i];
                if (item.RefusedTickets == 0 && item.IssuedTickets == 0 && item.CompletedTickets == 0)
                {
                    result.Remove(item);
                    i--;
                }
            }
            return result;
        }
    }
}
