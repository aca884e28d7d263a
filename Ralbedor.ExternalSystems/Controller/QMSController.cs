/*
 * Provides ticket-queue operations over QMSData: each public method opens its own connection from
 * the given IStoreConnectionType, calls one or more data routines and copies the returned reader
 * rows into model objects or dictionaries. EventFired is the write path for incoming payment and
 * test events: it loads the ticket's TicketInfo, then runs _updateFlags inside one transaction,
 * which adjusts route complete modes and the in-memory flags and finally persists all flags in one
 * call. GetTicketOptimalLoad is the read path that turns a ticket's current place, its route
 * complete modes and the current place load into an ordered list of places to visit. The routes it
 * reads are the kind _updateFlags creates for a ticket that has none yet.
 */
namespace Ralbedor.ExternalSystems.Controller
{
    #region --Using Directives

    using Ralbedor.ExternalSystems.Data;
    using Ralbedor.ExternalSystems.Model;
    using Ralbedor.Kernel.Common.Data;
    using Ralbedor.Kernel.Common.Ticket;
    using Ralbedor.Kernel.Common.Window;
    using Ralbedor.Kernel.Controller;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text;
    using MySqlConnector;
    using System.Diagnostics;

    #endregion

    /// <summary>
    /// Holds no state besides the data-access object, so one instance can serve any number of
    /// tickets; every call carries its own connection source.
    /// </summary>
    public class QMSController
    {
        /// <summary>
        /// Data-access object created once in the constructor and shared by all calls on this
        /// instance.
        /// </summary>
        private QMSData _data;

        #region --Public Methods

        public QMSController()
        {
            _data = new QMSData();
        }

        /// <summary>
        /// Subscribes the ticket to each event name in turn over a single connection; no
        /// transaction is opened, so rows written before a failing event stay written. An empty
        /// array opens and closes a connection and does nothing else.
        /// </summary>
        public void SubscribeTicket(IStoreConnectionType connectionType, long ticketID, string[] events)
        {
            using (var connection = connectionType.CreateConnection())
            {
                foreach (var e in events)
                {
                    _data.SubscribeTicket(connection, ticketID, e);
                }
            }
        }

        /// <summary>
        /// Removes each event subscription inside one transaction, so the whole set is committed
        /// together.
        /// </summary>
        public void UnSubscribeTicket(IStoreConnectionType connectionType, long ticketID, string[] events)
        {
            using (var connection = connectionType.CreateConnection())
            {
                connection.BeginTransaction();
                foreach (var e in events)
                {
                    _data.UnSubscribeTicket(connection, ticketID, e);
                }
                // Reached only if every UnSubscribeTicket call returned without throwing.
                connection.CommitTransaction();
            }
        }

        /// <summary>
        /// Returns the ticket's current place, or null when the reader has no row; only the first
        /// row is used.
        /// </summary>
        public Place? GetTicketPlace(IStoreConnectionType connectionType, long ticketID)
        {
            Place? res = null;
            using (var connection = connectionType.CreateConnection())
            {
                using (var dr = _data.GetTicketPlace(connection, ticketID))
                {
                    if (dr.Read())
                    {
                        res = (Place)dr.GetValue<int>("PlaceID");

                        // Folds related places into one reported place: for example a ticket at
                        // MedicalFluorography, MedicalPhthisiatry or MedicalBiomaterial is
                        // reported as MedicalDermatovenerology, and one at TestBuffer as Test. Any
                        // other place is returned as read.
                        switch (res.Value)
                        {
                            case Place.MedicalFluorography:
                            case Place.MedicalPhthisiatry:
                            case Place.MedicalDermatovenerology:
                            case Place.MedicalBiomaterial:
                                res = Place.MedicalDermatovenerology;
                                break;
                            case Place.TestBuffer:
                                res = Place.Test;
                                break;
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Returns one entry per reader row with the place, its capacity and the number of people
        /// there; MaxPeople can be null, and GetTicketOptimalLoad relies on it being set for
        /// TestBuffer and MedicalDermatovenerology.
        /// </summary>
        public List<PlaceLoadInfo> GetPlaceLoaded(IStoreConnectionType connectionType)
        {
            var res = new List<PlaceLoadInfo>();

            using (var connection = connectionType.CreateConnection())
            {
                using (var dr = _data.GetPlaceLoaded(connection))
                {
                    while (dr.Read())
                    {
                        res.Add(new PlaceLoadInfo
                        {
                            Place = (Place)dr.GetValue<int>("ID"),
                            MaxPeople = dr.GetValue<int?>("MaxPeople"),
                            PeopleCount = dr.GetValue<int>("Cnt")
                        });
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Returns null when the ticket has no row. The basic fields are always filled; payment and
        /// pass fields are read only when the row has an ExtTicketID.
        /// </summary>
        public TicketInfo GetTicketInfo(IStoreConnectionType connectionType, long ticketID)
        {
            TicketInfo res = null;
            using (var connection = connectionType.CreateConnection())
            {
                using (var dr = _data.GetTicketInfo(connection, ticketID))
                {
                    if (!dr.Read())
                        return null;
                    res = new TicketInfo();
                    res.TicketID = ticketID;
                    res.ServiceID = dr.GetValue<int>("ServiceID");
                    res.WindowGroupID = dr.GetValue<int>("WindowGroupID");
                    res.WindowID = dr.GetValue<int>("WindowID");
                    res.Status = (TicketStatus)dr.GetValue<int>("StateID");

                    // A non-null ExtTicketID is what marks the ticket as already having routes;
                    // otherwise HasRoutes and all payment and pass fields keep their defaults, and
                    // _updateFlags will create the routes on the first event.
                    if (dr.GetValue<int?>("ExtTicketID").HasValue)
                    {
                        res.HasRoutes = true;
                        res.TestPmnt = (DaltelixPmnt)dr.GetValue<int>("Test_pmnt");
                        res.MedicinePmnt = (DaltelixPmnt)dr.GetValue<int>("Medicine_pmnt");
                        res.NzppPmnt = (DaltelixPmnt)dr.GetValue<int>("Nzpp_pmnt");
                        res.DaltelixPmnt = (DaltelixPmnt)dr.GetValue<int>("Daltelix_pmnt");
                        res.DmsPmnt = (DaltelixPmnt)dr.GetValue<int>("Dms_pmnt");
                        res.DactylographyPmnt = (DaltelixPmnt)dr.GetValue<int>("Dactylography_pmnt");
                        res.BankPmnt = (DaltelixPmnt)dr.GetValue<int>("Bank_pmnt");
                        res.DactylographyPass = (DaltelixPass)dr.GetValue<int>("Dactylography_pass");
                        res.TestPass = (DaltelixPass)dr.GetValue<int>("Test_pass");
                        res.MedicinePass = (DaltelixPass)dr.GetValue<int>("Medicine_pass");
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Returns the ticket's place visits in reader order; exit and service times stay null for
        /// a visit that has not reached that step.
        /// </summary>
        public List<TicketPlaceHistory> GetPlaceHistory(IStoreConnectionType connectionType, long ticketID)
        {
            var res = new List<TicketPlaceHistory>();
            using (var connection = connectionType.CreateConnection())
            {
                using (var dr = _data.GetPlaceHistory(connection, ticketID))
                {

                    while (dr.Read())
                    {
                        res.Add(new TicketPlaceHistory
                        {
                            EnterDate = dr.GetValue<DateTime>("EnterDate"),
                            ExitDate = dr.GetValue<DateTime?>("ExitDate"),
                            ServiceStarted = dr.GetValue<DateTime?>("ServiceStart"),
                            ServiceCompleted = dr.GetValue<DateTime?>("ServiceComplete"),
                            Place = (Place)dr.GetValue<int>("PlaceID")
                        });
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Returns the average service time in seconds per place, as produced by the GetServiceAVG
        /// routine.
        /// </summary>
        public List<PlaceTimeAVG> GetPlaceAVG(IStoreConnectionType connectionType)
        {
            var res = new List<PlaceTimeAVG>();
            using (var connection = connectionType.CreateConnection())
            {
                using (var dr = _data.GetServiceAVG(connection))
                {
                    while (dr.Read())
                    {
                        res.Add(new PlaceTimeAVG
                        {
                            Place = (Place)dr.GetValue<int>("PlaceID"),
                            AVGSeconds = dr.GetValue<int>("AvgSeconds")
                        });
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Builds the ordered list of places the ticket should go through next, or returns null
        /// when the ticket is not found. Example: start SingleWindow, Dact route Next, medical
        /// route Next, test route Archive gives BankBuffer, Bank, Dactyloscopy, MedicalNarcology.
        /// </summary>
        public List<Place> GetTicketOptimalLoad(IStoreConnectionType connectionType, long ticketID)
        {
            var turnstileController = new TurnstileController();
            var res = new List<Place>();
            TicketRoute dactRoute = null;
            TicketRoute medRoute = null;
            TicketRoute testRoute = null;
            var startPlace = Place.SingleWindow;
            List<PlaceLoadInfo> placeLoaded = null;
            using (var connection = connectionType.CreateConnection())
            {
                // Load figures are read up front through GetPlaceLoaded, which opens its own
                // connection from the same source.
                placeLoaded = GetPlaceLoaded(connectionType);
                // Считать информацию по талону.
                using (var dr = _data.GetTicketInfoForRoute(connection, ticketID))
                {
                    if (!dr.Read())
                        return null;
                    // The first result set holds the ticket's current place; NextResult then moves
                    // to the result set with its routes.
                    startPlace = (Place)dr.GetValue<int>("PlaceID");
                    dr.NextResult();
                    // Only routes to the Dact, MedicalDermatovenerology and Test window groups are
                    // kept; if a group appears more than once, its last row wins.
                    while (dr.Read())
                    {
                        var toWindowGroupID = (WindowGroupType)dr.GetValue<int>("ToWindowGroupID");
                        switch (toWindowGroupID)
                        {
                            case WindowGroupType.Dact:
                                dactRoute = new TicketRoute
                                {
                                    CompleteMode = (TicketRouteCompleteMode)dr.GetValue<int>("CompleteModeID")
                                };
                                break;
                            case WindowGroupType.MedicalDermatovenerology:
                                medRoute = new TicketRoute
                                {
                                    CompleteMode = (TicketRouteCompleteMode)dr.GetValue<int>("CompleteModeID")
                                };
                                break;
                            case WindowGroupType.Test:
                                testRoute = new TicketRoute
                                {
                                    CompleteMode = (TicketRouteCompleteMode)dr.GetValue<int>("CompleteModeID")
                                };
                                break;
                        }
                    }
                }
            }

            // Without a Dact route the ticket has no routes built, so it is simply sent to
            // SingleWindow. Past this point medRoute and testRoute are used without checks, so a
            // ticket with a Dact route must have both other routes too.
            if (dactRoute == null)
            {
                res.Add(Place.SingleWindow);
                return res;
            }

            // 1. Определить нужен ли банк после дактокарты
            bool bankRequired = medRoute.CompleteMode == TicketRouteCompleteMode.WaitEvent ||
                                testRoute.CompleteMode == TicketRouteCompleteMode.WaitEvent;

            // Если ждем оплаты ФМЗ и ни одного анализа не надо
            if (dactRoute.CompleteMode == TicketRouteCompleteMode.Next &&
                medRoute.CompleteMode == TicketRouteCompleteMode.Archive &&
                testRoute.CompleteMode == TicketRouteCompleteMode.Archive)
            {
                // Marks the bank as required when the start place is SingleWindow or CommonBuffer,
                // the Dact route is Next and both the medical and test routes are Archive.
                if (startPlace == Place.SingleWindow
                    || startPlace == Place.CommonBuffer) // Система разрешает неопознанным талонам оплачивать ФМЗ сразу без терминала, так что надо пускать в буфер банка
                {
                    bankRequired = true;
                }
            }



            // The start place decides the bank entries: SingleWindow adds the bank buffer and then
            // the bank, CommonBuffer adds only the bank, and any other place adds the bank only
            // when bankRequired is set.
            switch (startPlace)
            {
                case Place.SingleWindow:
                    res.Add(Place.BankBuffer);
                    res.Add(Place.Bank);
                    break;
                case Place.CommonBuffer:
                    res.Add(Place.Bank);
                    break;
                default:
                    if (bankRequired)
                        res.Add(Place.Bank);
                    break;
            }
            if (dactRoute.CompleteMode == TicketRouteCompleteMode.Next)
                res.Add(Place.Dactyloscopy);

            // Если оба анализа нужны, надо разделить на testBuffer и narkoBuffer
            if (medRoute.CompleteMode == TicketRouteCompleteMode.Next &&
                testRoute.CompleteMode == TicketRouteCompleteMode.Next)
            {
                var testLoaded = placeLoaded.Single(n => n.Place == Place.TestBuffer);
                var medLoaded = placeLoaded.Single(n => n.Place == Place.MedicalDermatovenerology);

                // The ratio is capacity over current people, so a larger value means a less
                // crowded place. Example: test MaxPeople 10 with 5 people gives 2.0, medical 10
                // with 8 gives 1.25, so Test goes first. Zero people gives positive infinity, and
                // a null MaxPeople throws. Single throws unless exactly one load row exists for
                // the place.
                double testLoadRatio = testLoaded.MaxPeople.Value / (double)testLoaded.PeopleCount;
                double medLoadRatio = medLoaded.MaxPeople.Value / (double)medLoaded.PeopleCount;

                // On equal ratios, including both places being empty, MedicalNarcology goes first.
                if (testLoadRatio > medLoadRatio)
                {
                    res.Add(Place.Test);
                    res.Add(Place.MedicalNarcology);
                }
                else
                {
                    res.Add(Place.MedicalNarcology);
                    res.Add(Place.Test);
                }
            }
            else
            {
                // With at most one of the two routes set to Next, each one is added on its own,
                // medical first.
                if (medRoute.CompleteMode == TicketRouteCompleteMode.Next)
                    res.Add(Place.MedicalNarcology);

                if (testRoute.CompleteMode == TicketRouteCompleteMode.Next)
                    res.Add(Place.Test);
            }
            return res;
        }

        /// <summary>
        /// Maps each completed ticket ID to its state; the start date is passed through to the
        /// query as is, null included.
        /// </summary>
        public Dictionary<long, TicketStatus> GetCompletedTickets(IStoreConnectionType connectionType, DateTime? startDate)
        {
            var res = new Dictionary<long, TicketStatus>();
            using (var connection = connectionType.CreateConnection())
            {
                using (var dr = _data.GetCompletedTickets(connection, startDate))
                {
                    while (dr.Read())
                    {
                        // Dictionary.Add throws if the reader returns the same ticket ID twice.
                        res.Add(dr.GetValue<long>("ID"), (TicketStatus)dr.GetValue<int>("StateID"));
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Stores the given code for the ticket in one data call on a fresh connection.
        /// </summary>
        public void UpdateSentData(IStoreConnectionType connectionType, long ticketID, string code)
        {
            using (var connection = connectionType.CreateConnection())
            {
                _data.UpdateSentData(connection, ticketID, code);
            }
        }

        public void TerminateTicket(IStoreConnectionType connectionType, long ticketID)
        {
            using (var connection = connectionType.CreateConnection())
            {

            }
        }

        /// <summary>
        /// Passes the whole list to the data layer in one call on one connection.
        /// </summary>
        public void TrackTickets(IStoreConnectionType connectionType, List<TrackTicket> tickets)
        {
            using (var connection = connectionType.CreateConnection())
            {
                _data.TrackTickets(connection, tickets);
            }
        }

        /// <summary>
        /// Принимает события и обновляет данные в ОБД
        /// </summary>
        /// <param name="connectionType"></param>
        /// <param name="ticketID"></param>
        /// <param name="events"></param>
        /// <returns>
        /// IsSuccess - успешно обновлено
        /// TicketNotFound - талон с указанным идентификатором не найден
        /// </returns>
        public EventFiredResult EventFired(IStoreConnectionType connectionType, long ticketID, string[] events)
        {
            using (var connection = connectionType.CreateConnection())
            {
                // The ticket is looked up over the same connection before anything is written; a
                // missing ticket is logged and reported without opening a transaction.
                var ticketInfo = GetTicketInfo(connection, ticketID);
                if (ticketInfo == null)
                {
                    Trace.TraceError(string.Format("Талон с указанным идентификатором не найден. TicketID - {0}", ticketID));
                    return new EventFiredResult
                    {
                        TicketNotFound = true,
                        IsSuccess = false
                    };
                }
                // All route changes, event logging and flag updates made by _updateFlags are
                // committed together. If it throws, for example on an unknown payment value, the
                // commit is not reached and the exception reaches the caller.
                connection.BeginTransaction();
                _updateFlags(connection, ticketID, events, ticketInfo);
                connection.CommitTransaction();
            }
            return new EventFiredResult
            {
                IsSuccess = true
            };
        }

        /// <summary>
        /// Applies one batch of events to a ticket: ensures routes exist, logs the raw events, maps
        /// each known attribute to TicketInfo flags and route complete modes, and writes the flags
        /// back at the end. Attributes are handled in a fixed order (Dacto, Test, Med, then the
        /// other payments), and later steps read flags set by earlier ones.
        /// </summary>
        private void _updateFlags(IStoreConnection connection, long ticketID, string[] events, TicketInfo ticketInfo)
        {
            var controller = new TicketRouteController();
            // A ticket without routes gets a turnstile ticket and a default route set: bank to
            // dactyloscopy as Next, and the three onward routes as Archive. Later events in this
            // same call then update those routes.
            if (!ticketInfo.HasRoutes)
            {
                var turnstileController = new TurnstileController();
                turnstileController.CreateTicket(connection, ticketID);

                // Создаем дактокарту, кабинет врача, тест
                var routes = new List<TicketRoute>(4);
                // Window groups are given here as plain numbers; the comments beside each route
                // name the step it stands for.
                routes.Add(new TicketRoute //банк -> дактокарта
                {
                    FromWindowGroupID = 1,
                    ToWindowGroupID = 3,
                    CompleteMode = TicketRouteCompleteMode.Next
                });
                routes.Add(new TicketRoute
                {
                    FromWindowGroupID = 3, // Дактокарта -> Врач
                    ToWindowGroupID = 2,
                    CompleteMode = TicketRouteCompleteMode.Archive
                });
                routes.Add(new TicketRoute
                {
                    FromWindowGroupID = 2, // Врач -> Нарколог
                    ToWindowGroupID = 32,
                    CompleteMode = TicketRouteCompleteMode.Archive
                });
                routes.Add(new TicketRoute
                {
                    FromWindowGroupID = 2, // Врач -> ПТ
                    ToWindowGroupID = 4,
                    CompleteMode = TicketRouteCompleteMode.Archive
                });
                controller.CreateRoutes(connection, ticketID, routes);
            }
            var eventEmitString = new StringBuilder();
            var eventAttrs = new Dictionary<string, string>();
            // Each event string must have at least three parts separated by '='; the first part is
            // the key and the third the value, and the middle part is ignored. Example:
            // "Test_pmnt=x=paid" maps Test_pmnt to paid. Fewer parts throw an index error, and a
            // repeated key in one batch throws from Dictionary.Add.
            foreach (var @event in events)
            {
                eventEmitString.Append(@event);
                eventEmitString.Append("; ");
                var eventSplitted = @event.Split('=');
                eventAttrs.Add(eventSplitted[0], eventSplitted[2]);
            }
            // The raw events are logged, joined by "; ", before any flag is processed, so the log
            // also covers batches that later fail inside the transaction.
            _data.WriteDaltelixEvents(connection, ticketID, eventEmitString.ToString(), DALTELIXEventType.DALTELIX);
            //Dacto_pass passed 
            //Dacto_pass failed
            if (eventAttrs.ContainsKey("Dacto_pass"))
            {
                // Only "passed" archives the Dact route; any other value marks dactyloscopy as
                // paid but not yet passed and sets the route to Next.
                var val = eventAttrs["Dacto_pass"];
                if (val == "passed")
                {
                    ticketInfo.DactylographyPass = DaltelixPass.Passed;
                    controller.UpdateRouteCompleteMode(connection, ticketID, (int)WindowGroupType.Dact, TicketRouteCompleteMode.Archive);
                }
                else
                {
                    ticketInfo.DactylographyPmnt = DaltelixPmnt.Paid;
                    ticketInfo.DactylographyPass = DaltelixPass.Waiting;
                    controller.UpdateRouteCompleteMode(connection, ticketID, (int)WindowGroupType.Dact, TicketRouteCompleteMode.Next);
                }
            }
            // NotExists means the test route is left untouched; it changes only if Test_pmnt or
            // Test_pass sets a mode in this batch.
            var testRouteFlag = TicketRouteCompleteMode.NotExists;
            //Test_pmnt noneed
            //Test_pmnt waiting
            //Test_pmnt paid
            if (eventAttrs.ContainsKey("Test_pmnt"))
            {
                var val = eventAttrs["Test_pmnt"];
                switch (val)
                {
                    case "noneed":
                        ticketInfo.TestPmnt = DaltelixPmnt.Noneed;
                        testRouteFlag = TicketRouteCompleteMode.Archive;
                        break;
                    case "waiting":
                        ticketInfo.TestPmnt = DaltelixPmnt.Waiting;
                        testRouteFlag = TicketRouteCompleteMode.WaitEvent;
                        break;
                    case "paid":
                        ticketInfo.TestPmnt = DaltelixPmnt.Paid;
                        testRouteFlag = TicketRouteCompleteMode.Next;
                        break;
                    default:
                        var msg = string.Format("Неизвестное значение атрибута Test_pmnt - {0}", val);
                        Trace.TraceError(msg);
                        throw new Exception(msg);
                }
            
            }
            //Test_pass failed
            //Test_pass success
            //Test_pass waiting
            //Test_pass interrupted
            if (eventAttrs.ContainsKey("Test_pass"))
            {
                // Test_pass is read after Test_pmnt and can override its route mode. "waiting"
                // changes only the flag, and values not listed here change nothing.
                var val = eventAttrs["Test_pass"];
                switch (val)
                {
                    case "interrupted":
                        ticketInfo.TestPass = DaltelixPass.Interrupted;
                        _data.SetInterruptedFlag(connection, ticketID);
                        testRouteFlag = TicketRouteCompleteMode.Next;
                        break;
                    case "waiting":
                        ticketInfo.TestPass = DaltelixPass.Waiting;
                        break;
                    case "success":
                        ticketInfo.TestPass = DaltelixPass.Passed;
                        testRouteFlag = TicketRouteCompleteMode.Archive;
                        break;
                    case "failed":
                        ticketInfo.TestPass = DaltelixPass.Failed;
                        // A "failed" result keeps Next if Test_pmnt "paid" arrived in the same
                        // batch; otherwise the route waits for a further event.
                        if (testRouteFlag != TicketRouteCompleteMode.Next)
                            testRouteFlag = TicketRouteCompleteMode.WaitEvent;
                        break;
                }

                // Any finished test state writes a completed history record for the Test group
                // when the test is paid, whether the payment came in this batch or was loaded
                // earlier. The current window is used only while the ticket is in the Test group
                // at a positive window.
                if (ticketInfo.TestPass != DaltelixPass.Waiting && ticketInfo.TestPmnt == DaltelixPmnt.Paid)
                {
                    if (ticketInfo.WindowGroupID == (int) WindowGroupType.Test && ticketInfo.WindowID > 0)
                    {
                        _data.WriteTicketHistoryCompleted(connection, ticketID, (int) WindowGroupType.Test,
                            ticketInfo.WindowID);
                    }
                    else
                    {
                        _data.WriteTicketHistoryCompleted(connection, ticketID, (int) WindowGroupType.Test);
                    }
                }
            }

            if (testRouteFlag != TicketRouteCompleteMode.NotExists)
            {
                controller.UpdateRouteCompleteMode(connection, ticketID, (int)WindowGroupType.Test, testRouteFlag);
                // A test route put back to WaitEvent on an archived ticket calls
                // SetWalkingIfArchiveStatus to take it out of the archive.
                if (testRouteFlag == TicketRouteCompleteMode.WaitEvent && ticketInfo.Status == TicketStatus.Archive)
                {
                    Trace.TraceInformation("Возвращаем талон из архива TicketID={0}", ticketID);
                    _data.SetWalkingIfArchiveStatus(connection, ticketID);
                }
            }
            // Same NotExists rule as for the test route, applied to the MedicalDermatovenerology
            // route.
            var medRouteFlag = TicketRouteCompleteMode.NotExists;
            //Med_pmnt noneed
            //Med_pmnt waiting
            //Med_pmnt paid
            if (eventAttrs.ContainsKey("Med_pmnt"))
            {
                var val = eventAttrs["Med_pmnt"];
                switch (val)
                {
                    case "noneed":
                        ticketInfo.MedicinePmnt = DaltelixPmnt.Noneed;
                        medRouteFlag = TicketRouteCompleteMode.Archive;
                        break;
                    case "waiting":
                        ticketInfo.MedicinePmnt = DaltelixPmnt.Waiting;
                        medRouteFlag = TicketRouteCompleteMode.WaitEvent;
                        break;
                    case "paid":
                        ticketInfo.MedicinePmnt = DaltelixPmnt.Paid;
                        medRouteFlag = TicketRouteCompleteMode.Next;
                        break;
                    default:
                        var msg = string.Format("Не известное значение атрибута Med_pmnt - {0}", val);
                        Trace.TraceError(msg);
                        throw new Exception(msg);
                }
            }
            //Med_pass passed
            //Med_pass interrupted
            //Med_pass waiting
            if (eventAttrs.ContainsKey("Med_pass"))
            {
                var val = eventAttrs["Med_pass"];
                switch(val)
                {
                    case "waiting":
                        ticketInfo.MedicinePass = DaltelixPass.Waiting;
                        break;
                    case "passed":
                        // "passed" is ignored unless Med_pmnt arrived in the same batch; in that
                        // case the flag is not updated either.
                        if (medRouteFlag == TicketRouteCompleteMode.NotExists)
                            break;
                        ticketInfo.MedicinePass = DaltelixPass.Passed;
                        medRouteFlag = TicketRouteCompleteMode.Archive;
                        break;
                    case "interrupted":
                        ticketInfo.MedicinePass = DaltelixPass.Interrupted;
                        // An interrupted medical visit archives the route unless Med_pmnt "paid"
                        // in the same batch already set it to Next.
                        if (medRouteFlag != TicketRouteCompleteMode.Next)
                            medRouteFlag = TicketRouteCompleteMode.Archive;
                        break;
                }
            }
            if (medRouteFlag != TicketRouteCompleteMode.NotExists)
            {
                controller.UpdateRouteCompleteMode(connection, ticketID, (int)WindowGroupType.MedicalDermatovenerology, medRouteFlag);
            }

         
            //DALTELIX_pmnt waiting
            //DALTELIX_pmnt paid
            //DALTELIX_pmnt noneed
            if (eventAttrs.ContainsKey("DALTELIX_pmnt"))
            {
                var val = eventAttrs["DALTELIX_pmnt"];
                switch (val)
                {
                    case "waiting":
                        ticketInfo.DaltelixPmnt = DaltelixPmnt.Waiting;
                        break;
                    case "paid":
                        ticketInfo.DaltelixPmnt = DaltelixPmnt.Paid;
                        break;
                    case "noneed":
                        ticketInfo.DaltelixPmnt = DaltelixPmnt.Noneed;
                        break;
                    default:
                        var msg = string.Format("Неизвестное значение атрибута DALTELIX_pmnt - {0}", val);
                        Trace.TraceError(msg);
                        throw new Exception(msg);
                }
            }

            //NZPP_pmnt noneed
            //NZPP_pmnt waiting
            //NZPP_pmnt paid
            if (eventAttrs.ContainsKey("NZPP_pmnt"))
            {
                var val = eventAttrs["NZPP_pmnt"];
                switch (val)
                {
                    case "noneed":
                        ticketInfo.NzppPmnt = DaltelixPmnt.Noneed;
                        break;
                    case "waiting":
                        ticketInfo.NzppPmnt = DaltelixPmnt.Waiting;
                        break;
                    case "paid":
                        ticketInfo.NzppPmnt = DaltelixPmnt.Paid;
                        _data.UpdateNzppPmnt(connection, ticketID, 3);//всегда 3, как бы мы ни пришли сюда. проверка в самой SP
                        break;
                    default:
                        var msg = string.Format("Неизвестное значение атрибута NZPP_pmnt - {0}", val);
                        Trace.TraceError(msg);
                        throw new Exception(msg);
                }
            }

            //DMS_pmnt noneed
            //DMS_pmnt waiting
            //DMS_pmnt paid
            if (eventAttrs.ContainsKey("DMS_pmnt"))
            {
                var val = eventAttrs["DMS_pmnt"];
                switch (val)
                {
                    case "noneed":
                        ticketInfo.DmsPmnt = DaltelixPmnt.Noneed;
                        break;
                    case "waiting":
                        ticketInfo.DmsPmnt = DaltelixPmnt.Waiting;
                        break;
                    case "paid":
                        ticketInfo.DmsPmnt = DaltelixPmnt.Paid;
                        break;
                    default:
                        var msg = string.Format("Неизвестное значение атрибута DMS_pmnt - {0}", val);
                        Trace.TraceError(msg);
                        throw new Exception(msg);
                }
            }
            // Проталкиваем по банку
            if (!ticketInfo.HasRoutes)
            {
                // HasRoutes still holds the value loaded before routes were created above, so this
                // applies only to tickets that got their routes in this call: any waiting payment
                // marks the bank payment as waiting.
                if (ticketInfo.DmsPmnt == DaltelixPmnt.Waiting ||
                    ticketInfo.MedicinePmnt == DaltelixPmnt.Waiting ||
                    ticketInfo.DaltelixPmnt == DaltelixPmnt.Waiting ||
                    ticketInfo.NzppPmnt == DaltelixPmnt.Waiting ||
                    ticketInfo.TestPmnt == DaltelixPmnt.Waiting)
                {
                    ticketInfo.BankPmnt = DaltelixPmnt.Waiting;
                }
            }
            //PI_requested bank_terminal
            if(eventAttrs.ContainsKey("PI_requested"))
            {
                var val = eventAttrs["PI_requested"];
                // A bank-terminal payment request removes the ticket from the bank queue, but only
                // while the ticket is in the Bank window group.
                if(val == "bank_terminal" && ticketInfo.WindowGroupID == (int)WindowGroupType.Bank)
                {
                    var turnstileData = new TurnstileData();
                    turnstileData.RemoveFromBankQueue(connection, ticketID);
                    Trace.TraceInformation("Оплата через терминал. Снос талона {0} с очереди банка.", ticketID);
                }

            }
            // All flag changes made above exist only in ticketInfo until this single write saves
            // them.
            _data.UpdateDaltelixAttributes(connection, ticketInfo);
        }

        /// <summary>
        /// Moves a tracked ticket to the given place using the ticket number read from its tracking
        /// row; the number stays null when no row is read.
        /// </summary>
        internal void MoveTrackTicket(IStoreConnection connection, long ticketID, int placeID)
        {
            string number = null;
            using (var dr = _data.GetTrackTicketInfo(connection,ticketID))
            {
                if(dr.Read())
                {
                    number = dr.GetValue<string>("Number");
                    var flagsString = dr.GetValue<string>("Flags");
                    var flags = flagsString.Split(new [] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                }
            }
            // Without a number no move is made and the method returns silently.
            if(number != null)
                _data.MoveTicket(connection,ticketID,number, placeID);
        }
        #endregion
    }
}
