/*
 * Decides whether a ticket holder may pass a turnstile from one zone into another, and records
 * where the ticket goes next. BeginPassage gets a context (the turnstile row, the ticket row and
 * the ticket's route rows) from loadContext and runs it through a chain of checks in beginPassage.
 * It returns a TurnstileResult whose CaseKind and Message drive the turnstile display; canEnter,
 * getNextRoute and setRouteMessage choose the zone and the code, while assignmentToWindow and
 * assignmentToSector reserve a window or sector. EndPassage, or BeginPassage itself when the
 * AutoPassage setting is "true", reloads the context and applies the move through delegates that
 * bindActions must set first.
 */
namespace Ralbedor.ExternalSystems.Controller
{
    using Model;
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Data;
    using System.Diagnostics;
    using System.Linq;
    using Data;
    using Kernel.Common.Data;
    using Kernel.Common.Ticket;
    using Kernel.Controller;
    using Kernel.Model;
    using TicketStatus = Kernel.Common.Ticket.TicketStatus;

    /// <summary>
    /// Контроллер турникетов
    /// </summary>
    public class TurnstileController
    {
        #region Constants

        // Доп. инфо для журнала
        public const string EDUCATION_FAILED_REGISTRATION = "EDUCATION REGISTER";

        // Действия
        /// <summary>
        /// Проходите
        /// </summary>
        public const string ENTRY = "Проходите";

        /// <summary>
        /// Denial prefix; it ends with a trailing space, so any text concatenated after it stays
        /// separated from the full stop.
        /// </summary>
        public const string NO_ENTRY = "Проход запрещен. ";

        /// <summary>
        /// Обратитесь к консультанту.
        /// </summary>
        public const string CALL_CONSULTANT = "Обратитесь к консультанту.";

        // Сообщения
        /// <summary>
        /// Ваше обслуживание завершено
        /// </summary>
        public const string PROCESSING_COMPLETE = "Ваше обслуживание завершено";

        /// <summary>
        /// Повторите попытку через несколько минут, Ваши данные обрабатываются.
        /// </summary>
        public const string WAITING_DALTELIX_EVENTS = "Повторите попытку через несколько минут, Ваши данные обрабатываются.";

        /// <summary>
        /// Обслуживание не завершено. Пройдите в {0}
        /// </summary>
        public const string WINDOWGROUP_PROCESSING = "Обслуживание не завершено. Пройдите в {0}";

        /// <summary>
        /// Завершите обслуживание в окне № {0}, {1}
        /// </summary>
        public const string WINDOW_PROCESSING_IN_SECTOR = "Завершите обслуживание в окне № {0}, {1}";

        /// <summary>
        /// Ожидайте вызова в окно № {0}, {1}
        /// </summary>
        public const string WINDOW_HOLDOVER_IN_SECTOR = "Ожидайте вызова в окно № {0}, {1}";

        /// <summary>
        /// Завершите обслуживание в кабинете № {0}
        /// </summary>
        public const string WINDOW_MED_PROCESSING = "Завершите обслуживание в кабинете № {0}";

        /// <summary>
        /// Ожидайте вызова в кабинет № {0}
        /// </summary>
        public const string WINDOW_MED_WAITING = "Ожидайте вызова в кабинет № {0}";

        /// <summary>
        /// Данный талон не зарегистрирован, обратитесь к консультанту
        /// </summary>
        public const string TICKET_NOT_FOUND = "Данный талон не зарегистрирован, обратитесь к консультанту";

        /// <summary>
        /// Обслуживание завершено. Пройдите к выходу из ММЦ
        /// </summary>
        public const string GOTO_EXIT = "Обслуживание завершено. Пройдите к выходу из ММЦ";

        /// <summary>
        /// Услуги оплачены, Вы можете пройти к следующим турникетам.
        /// </summary>
        public const string BANK_ALL_PAID = "Услуги оплачены, Вы можете пройти к следующим турникетам.";

        /// <summary>
        /// Проходите в {0} или к терминалам.
        /// </summary>
        public const string GOTO_BANK_WITH_SECTOR = "Проходите в {0} или к терминалам.";

        /// <summary>
        /// Проходите к терминалам или в Кассовый зал
        /// </summary>
        public const string GOTO_BANK = "Проходите к терминалам или в Кассовый зал";

        /// <summary>
        /// Проходите в {0}.
        /// </summary>
        public const string GOTO_SECTOR = "Проходите в {0}.";

        /// <summary>
        /// Проходите в зону Дактилоскопия.
        /// </summary>
        public const string GOTO_DACT = "Проходите в зону Дактилоскопия.";

        /// <summary>
        /// Проходите в зону Медосмотр.
        /// </summary>
        public const string GOTO_MED = "Проходите в зону Медосмотр.";

        /// <summary>
        /// Проходите в зону Тестирование.
        /// </summary>
        public const string GOTO_TEST = "Проходите в зону Тестирование.";

        /// <summary>
        /// Пройдите к {0} №{1}
        /// </summary>
        public const string GOTO_WINDOW = "Пройдите к {0} №{1}";

        /// <summary>
        /// Пройдите в зал ожидания и ожидайте, когда Вам назначат кабинет.
        /// </summary>
        public const string GOTO_TEST_BUFFER = "Пройдите в зал ожидания и ожидайте, когда Вам назначат кабинет.";

        /// <summary>
        /// Ожидайте назначения класса
        /// </summary>
        public const string TEST_WAITING_CLASS = "Ожидайте назначения класса";

        /// <summary>
        /// Пройдите к мед.сестре. Необходимо сдать анализ 
        /// </summary>
        public const string MED_NARCOLOGY_ANALYSIS = "Пройдите к мед.сестре. Необходимо сдать анализ";

        // Сектора
        /// <summary>
        /// Идентификатор сектора "Нарко" в зоне медосмотра
        /// </summary>
        public const int MEDICAL_NARCOLOGY_SECTORID = 500;

        /// <summary>
        /// Идентификатор сектора "Флюорография" в зоне медосмотра
        /// </summary>
        public const int MEDICAL_FLUOROGRAPHY_SECTORID = 501;

        /// <summary>
        /// Идентификатор сектора "Физиолог" в зоне медосмотра
        /// </summary>
        public const int MEDICAL_PHYSIOLOGY_SECTORID = 502;

        /// <summary>
        /// Идентификатор сектора "Дерматовенеролог" в зоне медосмотра
        /// </summary>
        public const int MEDICAL_DERMATOVENEROLOGY_SECTORID = 503;

        /// <summary>
        /// Идентификатор сектора "Взятие биоматериалов" в зоне медосмотра
        /// </summary>
        public const int MEDICAL_BIOMATERIAL_SECTORID = 504;

        /// <summary>
        /// Идентификатор сектора "Зал ожидания" в зоне тестирования
        /// </summary>
        public const int TEST_BUFFER_SECTORID = 400;

        /// <summary>
        /// Идентификатор сектора "Мед.комиссия" в зоне тестирования
        /// </summary>
        public const int TEST_SECTORID = 401;

        /// <summary>
        /// Системный сбой
        /// </summary>
        public const string SYSTEM_FAILED = "Произошел системный сбой. Обратитесь к консультанту";

        /// <summary>
        /// Попросить подождать если работает экстренный режим на турникетах.
        /// </summary>
        public const string PLACE_IS_BUSY = "Зона временно недоступна. Попробуйте через несколько минут";

        /// <summary>
        /// Проход невозможен
        /// </summary>
        public const string ACCESS_DENIED = "Проход невозможен. Обратитесь к консультанту";

        /// <summary>
        /// Проходите к терминалам или в Кассовый зал
        /// </summary>
        public const string GOTO_BANK_BUFFER = "Проходите к терминалам или в Кассовый зал";

        #endregion

        #region Fields

        /// <summary>
        /// Количество попыток для поиска свободного окна, перед тем как закрываемся
        /// </summary>
        private const int ENTER_TRIES_COUNT = 3;
        /// <summary>
        /// beginPassage sends only ticket IDs below this bound to the QMS running track; IDs equal
        /// to or above it skip that call entirely.
        /// </summary>
        private const int MINIMAL_RALBEDOR_TICKET_NUMBER = 1000000000;               // Минимальный номер талонов Ralbedor-а

        /// <summary>
        /// Gateway for every database read and write in this controller; each public method hands
        /// it a connection it opened itself.
        /// </summary>
        private readonly TurnstileData data;

        /// <summary>
        /// Контроллер маршрутов билетов
        /// </summary>
        private readonly TicketRouteController ticketRouteController;

        /// <summary>
        /// Контроллер для работы с загрузкой окон
        /// </summary>
        private readonly WindowQueueController windowQueueController;

        /// <summary>
        /// Set by bindActions for the current passage and called from endPassage; the argument is a
        /// sector ID that is stored with the ticket's window group.
        /// </summary>
        private Action<int> setWindowGroup;
        /// <summary>
        /// Takes a window ID and a sector ID; the AutoPassage variant bound in bindActions forwards
        /// only the window ID.
        /// </summary>
        private Action<int, int> setWindow;
        /// <summary>
        /// Moves the ticket to the turnstile's target place with the given status, for example
        /// Walking or Archive.
        /// </summary>
        private Action<TicketStatus> setPlace;
        /// <summary>
        /// The lambdas capture one connection and context, and each bindActions call replaces them,
        /// so they refer to the most recently bound passage only.
        /// </summary>
        private Action<int> setPlaceAndSector;

        #endregion

        #region Public methods

        /// <summary>
        /// Creates its own data gateway and helper controllers; there are no injected dependencies,
        /// so every instance talks to the database through new helpers.
        /// </summary>
        public TurnstileController()
        {
            this.data = new TurnstileData();
            this.windowQueueController = new WindowQueueController();
            this.ticketRouteController = new TicketRouteController();
        }

        /// <summary>
        /// Passes the id as the monitor key and null as the turnstile key; only the first row is
        /// read.
        /// </summary>
        public TurnstileSettings GetSettingsByMonitorID(IStoreConnectionType connectionType, string id)
        {
            // Returned unchanged when no row matches, so callers get an object with null Name and
            // MonitorID, never null.
            TurnstileSettings result = new TurnstileSettings();

            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                using (IDataReader reader = this.data.GetSettings(connection, null, id))
                {
                    if (reader.Read())
                    {
                        result.Name = Sql.GetValue<string>(reader, "Name");
                        result.MonitorID = Sql.GetValue<string>(reader, "MonitorID");
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Mirror of GetSettingsByMonitorID with the id in the turnstile slot and null in the
        /// monitor slot.
        /// </summary>
        public TurnstileSettings GetSettingsByTurnstileID(IStoreConnectionType connectionType, string id)
        {
            TurnstileSettings result = new TurnstileSettings();

            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                using (IDataReader reader = this.data.GetSettings(connection, id, null))
                {
                    if (reader.Read())
                    {
                        result.Name = Sql.GetValue<string>(reader, "Name");
                        result.MonitorID = Sql.GetValue<string>(reader, "MonitorID");
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Ставит турникет в режим "не работает"
        /// </summary>
        /// <param name="connectionType"></param>
        /// <param name="turnstileID"></param>
        public void TurnstileLifeless(IStoreConnectionType connectionType, string turnstileID)
        {
            // Opens a connection only for this one update and disposes it right after.
            using (IStoreConnection connection = connectionType.CreateConnection())
                this.data.TurnstileLifeless(connection, turnstileID);
        }

        /// <summary>
        /// Ставит турникет в режим "работает"
        /// </summary>
        /// <param name="connectionType"></param>
        /// <param name="turnstileID"></param>
        public void TurnstileWorking(IStoreConnectionType connectionType, string turnstileID)
        {
            using (IStoreConnection connection = connectionType.CreateConnection())
                this.data.TurnstileWorking(connection, turnstileID);
        }

        /// <summary>
        /// Обновляет состояние активности турникетного монитора
        /// </summary>
        /// <param name="connectionType"></param>
        /// <param name="turnstileMonitorID"></param>
        public void RefreshTurnstileMonitorActivity(IStoreConnectionType connectionType, string turnstileMonitorID)
        {
            // Opens a connection just for this one refresh call and disposes it when done.
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                this.data.RefreshTurnstileMonitorActivity(connection, turnstileMonitorID);
            }
        }

        /// <summary>
        /// Начинает выполнение
        /// </summary>
        /// <param name="connectionType"></param>
        /// <param name="ticketID"></param>
        /// <param name="turnstileID"></param>
        public TurnstileResult BeginPassage(IStoreConnectionType connectionType, long ticketID, string turnstileID)
        {
            // Always replaced by the beginPassage result before it is read.
            TurnstileResult result = null;

            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                // The transaction wraps the optional automatic endPassage call; the log entry is
                // written after the commit, outside it.
                connection.BeginTransaction();

                result = this.beginPassage(connectionType, ticketID, turnstileID);

                // The setting is compared as an exact, case-sensitive string, so a missing key or
                // "True" leaves auto-passage off and the caller must call EndPassage itself.
                if (result.IsSuccess && ConfigurationManager.AppSettings["AutoPassage"] == "true")
                {
                    this.endPassage(connection, ticketID, turnstileID);
                }

                // Committing before WriteLog means a failing log write cannot undo the passage
                // that was already applied.
                connection.CommitTransaction();

                // The log row stores the CaseKind, message and success flag that the display
                // received; the final numeric argument is passed as written.
                this.data.WriteLog(connection, turnstileID, ticketID, result.CaseKind, result.Message, result.IsSuccess, 4);
            }

            return result;
        }

        /// <summary>
        /// Runs the admission checks in a fixed order, and the first check that decides returns.
        /// Missing, archived and refused tickets surface as exceptions from loadContext and become
        /// cases 27–29 below. A TurnstileNotFoundException is not among the caught types, so it
        /// leaves this method.
        /// </summary>
        private TurnstileResult beginPassage(IStoreConnectionType connectionType, long ticketID, string turnstileID)
        {
            try
            {
                using (IStoreConnection connection = connectionType.CreateConnection())
                {
                    TurnstileExecutionContext context = this.loadContext(connection, ticketID, turnstileID);

                    // Отправляем талон в бегущую строку
                    QMSController qmsController;
                    // Binds the move delegates to this connection and context before any branch
                    // can need them.
                    this.bindActions(connection, context, ticketID);

                    // Example: ticket 123456 is below 1000000000, so QMS moves it on the track for
                    // the turnstile's source place; ticket 1000000001 does not.
                    if (ticketID < MINIMAL_RALBEDOR_TICKET_NUMBER)
                    {
                        qmsController = new QMSController();
                        qmsController.MoveTrackTicket(connection, ticketID, (int)context.TurnstileFromPlace);
                    }

                    // Rejects a ticket whose current place and last place both differ from the
                    // place this turnstile leads out of. Example: ticket at Bank, last place
                    // Dactyloscopy, turnstile leading out of Test gives case08xxx with the zone
                    // name appended to the message.
                    if (context.TurnstileFromPlace != context.TicketPlace && context.TicketOldPlace != context.TurnstileFromPlace)
                    {
                        return new TurnstileResult
                        {
                            IsSuccess = false,
                            MonitorID = context.TurnstileMonitorID,
                            Message = R.ReturnToZone + context.PlaceName,
                            CaseKind = "case08xxx"
                        };
                    }

                    // Если не закончил с буфером или с ребенком (чтобы случайно ребенка не сняло с окна)
                    TurnstileResult processingResult;
                    // Stops the passage while the ticket is still held by a window or sector
                    // elsewhere; isProcessing fills in the result in that case.
                    if (this.isProcessing(context, out processingResult))
                        return processingResult;

                    //В маршруте нет зон (дактилоскопия, медицина, тестирование)
                    if (context.TicketRoutes.Count == 0)
                    {
                        // With no route rows there is no zone to send the ticket to, so it is
                        // refused with an empty message.
                        return new TurnstileResult
                        {
                            IsSuccess = false,
                            MonitorID = context.TurnstileMonitorID,
                            Message = "",
                            CaseKind = "case13"
                        };
                    }

                    // Starts refused; later branches switch IsSuccess on only once a target is
                    // confirmed. NotPaidServices is the same list object the context holds.
                    TurnstileResult result = new TurnstileResult
                    {
                        IsSuccess = false,
                        MonitorID = context.TurnstileMonitorID,
                        NotPaidServices = context.NotPaidServices,
                    };

                    // A turnstile with no window group only leads onward, so instead of admitting
                    // into a zone the code works out where the ticket should go next.
                    if (context.TurnstileToWindowGroup == null)
                    {
                        // Проходит к кому-либо на выход
                        result.GoTo = this.getNextRoute(context, result, connection, ticketID);
                        // Leaving the single-window place when the next step is Exit is refused;
                        // otherwise the gate opens only when it leads to Bank, BankBuffer or
                        // CommonBuffer. Example: from Dactyloscopy into CommonBuffer with Test
                        // still pending gives GoTo Test, IsSuccess true and case24.
                        result.IsSuccess = context.TurnstileFromPlace == Place.SingleWindow && result.GoTo == Place.Exit ? false :
                                           context.TurnstileToPlace == Place.Bank || context.TurnstileToPlace == Place.BankBuffer ||
                                           context.TurnstileToPlace == Place.CommonBuffer;
                        this.setRouteMessage(result, context);
                        return result;
                    }

                    // canEnter returns the route matching this turnstile's window group, or null
                    // when the ticket has no business in that zone right now.
                    TicketRoute toRoute = this.canEnter(connection, context, result, ticketID);
                    if (toRoute == null)
                    {
                        // With no admissible route, the display tells the ticket where to go
                        // instead, using the same next-route logic as exit turnstiles.
                        result.GoTo = this.getNextRoute(context, result, connection, ticketID);
                        result.IsSuccess = context.TurnstileToPlace == Place.Bank;      // Подтверждением разрешения на выход является оплата услуг
                        this.setRouteMessage(result, context);
                        return result;
                    }

                    // Capacity check. A null MaxPeople makes this lifted comparison false, so the
                    // zone is unlimited. Example: MaxPeople 20 with 20 people already inside gives
                    // case05 and IsSuccess stays false.
                    if (context.MaxPeople <= this.data.GetPeopleCountInPlace(connection, (int)context.TurnstileToPlace))
                    {
                        result.Message = "";
                        result.CaseKind = "case05";
                        return result;
                    }

                    // Set before the zone-specific branches; several of them set it back to false.
                    result.IsSuccess = true;

                    // У зоны нет окон, закрепляем за микроучастком ребенка
                    if (context.TurnstileToPlace == Place.Dactyloscopy ||
                        context.TurnstileToPlace == Place.Bank)
                    {
                        // Bank with services still unpaid goes on to a sector assignment; with
                        // nothing unpaid the gate opens with case25f and no sector is reserved.
                        if (context.TurnstileToPlace == Place.Bank)
                        {
                            if (context.HasNotPaidServices)
                                result.CaseKind = "case15xxx";
                            else
                            {
                                result.CaseKind = "case25f";
                                return result;
                            }
                        }

                        // May reverse IsSuccess to false with case33 when no sector is open;
                        // otherwise it sets the sector number as the message.
                        assignmentToSector(connection, context, result, ticketID, context.TurnstileToWindowGroup.Value); //Закрепил за сектором 

                        return result;
                    }

                    // Сектор зала ожидания в тестировании
                    if (context.TurnstileToPlace == Place.TestBuffer)
                    {
                        // The test waiting room is admitted with no window or sector here;
                        // endPassage later puts the ticket into TEST_BUFFER_SECTORID.
                        result.Message = "";
                        result.CaseKind = "case18";
                        return result;
                    }

                    // Нужно подойти к наркологам
                    if (context.TurnstileToPlace == Place.MedicalDermatovenerology && !context.NarcologyAnalysis)
                    {
                        // Entry to this medical zone requires the narcology analysis flag from the
                        // ticket row; without it the gate stays shut with case06.
                        result.IsSuccess = false;
                        result.Message = "";
                        result.CaseKind = "case06";
                        return result;
                    }

                    // The test zone admits only tickets that already have a window number, which
                    // is shown as two digits, for example 7 as "07".
                    if (context.TurnstileToPlace == Place.Test)
                    {
                        if (!context.TicketWindowNumber.HasValue)
                        {
                            result.IsSuccess = false;
                            result.Message = "";
                            result.CaseKind = "case07";
                            return result;
                        }

                        result.Message = context.TicketWindowNumber.Value.ToString("00");
                        result.CaseKind = "case17xxx";
                        return result;
                    }

                    // Every remaining target reaches here, for example the medical cabinets. The
                    // route's group, not the turnstile's group, is passed so the right route row
                    // is updated.
                    assignmentToWindow(connection, context, result, ticketID, (WindowGroupType)toRoute.ToWindowGroupID);//Закрепил за окном

                    return result;
                }
            }
            catch (TicketNotFoundException tnfe)
            {
                // Each ticket exception carries the monitor ID, so the refusal can still be shown
                // on the matching display.
                Trace.TraceWarning(tnfe.Message);

                return new TurnstileResult
                {
                    CaseKind = "case27",
                    IsSuccess = false,
                    MonitorID = tnfe.MonitorId
                };
            }
            catch (TicketInArchiveException tiae)
            {
                Trace.TraceWarning(tiae.Message);

                return new TurnstileResult
                           {
                               CaseKind = "case28",
                               IsSuccess = false,
                               MonitorID = tiae.MonitorId
                           };
            }
            catch (TicketIsRefusedException tire)
            {
                Trace.TraceWarning(tire.Message);

                return new TurnstileResult
                           {
                               CaseKind = "case29",
                               IsSuccess = false,
                               MonitorID = tire.MonitorId
                           };
            }
        }

        /// <summary>
        /// Привязывает действия перевода талона к соединению и контексту текущего прохода
        /// </summary>
        private void bindActions(IStoreConnection connection, TurnstileExecutionContext context, long ticketID)
        {
            // The Ext variants also receive the turnstile's source place; the plain variants
            // receive the target window group and the sector. Each cast of the nullable
            // TurnstileToWindowGroup throws if it is null when that delegate runs.
            if (ConfigurationManager.AppSettings["AutoPassage"] == "true")
            {
                // The lambdas capture the open connection, so they must be called before the using
                // block that created it disposes it.
                this.setWindowGroup = (int sectorID) => data.SetWindowGroupExt(connection, ticketID, (int)context.TurnstileFromPlace, (int)context.TurnstileToPlace, (int)context.TurnstileToWindowGroup, sectorID);
                this.setWindow = (int windowID, int sectorID) => data.SetWindowExt(connection, ticketID, (int)context.TurnstileFromPlace, (int)context.TurnstileToPlace, (int)context.TurnstileToWindowGroup, windowID);
                this.setPlace = (TicketStatus ticketStatus) => data.SetPlaceExt(connection, ticketID, (int)context.TurnstileFromPlace, (int)context.TurnstileToPlace, ticketStatus);
                this.setPlaceAndSector = (int sectorID) => this.data.SetSectorAndPlaceExt(connection, ticketID, sectorID, (int)context.TurnstileFromPlace, (int)context.TurnstileToPlace);
            }
            else
            {
                this.setWindowGroup = (int sectorID) => this.data.SetWindowGroup(connection, ticketID, (int)context.TurnstileToWindowGroup, (int)context.TurnstileToPlace, sectorID);
                this.setWindow = (int windowID, int sectorID) => this.data.SetWindow(connection, ticketID, (int)context.TurnstileToWindowGroup, windowID, (int)context.TurnstileToPlace, sectorID);
                this.setPlace = (TicketStatus ticketStatus) => this.data.SetPlace(connection, ticketID, (int)context.TurnstileToPlace, ticketStatus);
                this.setPlaceAndSector = (int sectorID) => this.data.SetSectorAndPlace(connection, ticketID, sectorID, (int)context.TurnstileToPlace);
            }
        }

        /// <summary>
        /// Завершает выполнение
        /// </summary>
        /// <param name="connectionType"></param>
        /// <param name="ticketID"></param>
        /// <param name="turnstileID"></param>
        public void EndPassage(IStoreConnectionType connectionType, long ticketID, string turnstileID)
        {
            // In auto-passage mode the move was already applied inside BeginPassage, so only the
            // last-place marker is cleared and a log row is written.
            if (ConfigurationManager.AppSettings["AutoPassage"] == "true")
            {
                using (IStoreConnection connection = connectionType.CreateConnection())
                {
                    this.data.ClearLastPlace(connection, ticketID);
                    this.data.WriteLog(connection, turnstileID, ticketID, null, null, true, 3);
                }
            }
            else
            {
                // Manual mode: the move is applied now, when the physical passage has finished.
                this.endPassage(connectionType, ticketID, turnstileID);
            }
        }

        /// <summary>
        /// Reloads the context so it reflects any route or sector changes made in beginPassage,
        /// then applies the move for the turnstile's target place inside one transaction. Target
        /// places not listed in the switch change nothing except the place log.
        /// </summary>
        private void endPassage(IStoreConnectionType connectionType, long ticketID, string turnstileID)
        {
            TicketHistoryController historyController = new TicketHistoryController();

            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                TurnstileExecutionContext context = this.loadContext(connection, ticketID, turnstileID);
                this.bindActions(connection, context, ticketID);

                connection.BeginTransaction();

                TicketRoute currentRoute = null; //Для мед.медсестра

                // Each case selects the route to act on with Single, which throws unless exactly
                // one route row matches.
                switch (context.TurnstileToPlace)
                {
                    case Place.BankBuffer:
                        {
                            // Entering the bank buffer only changes the status; no window or
                            // sector is reserved.
                            this.setPlace(TicketStatus.Walking);
                        }
                        break;
                    case Place.Bank:
                        {
                            // The bank route is the one leaving the single window group.
                            currentRoute = context.TicketRoutes.Single(n => n.FromWindowGroupID == (int)WindowGroupType.Single);

                            //Регистрация таймера в чистилке
                            if (currentRoute.ToSectorID.HasValue)
                            {
                                // Skipped when the ticket is already in the Bank group, so passing
                                // again neither re-registers the sector nor writes a second
                                // history row.
                                if (context.TicketWindowGroupID != (int)WindowGroupType.Bank)
                                {
                                    this.setWindowGroup(currentRoute.ToSectorID.Value);
                                    historyController.WriteSystemAction(connection, context.TicketServiceID, null, ticketID, TicketAction.GotoSector, (int)WindowGroupType.Bank);
                                }
                            }
                            else
                            {
                                // Without a sector on the bank route, the ticket only moves place
                                // as Walking.
                                this.setPlace(TicketStatus.Walking);
                            }
                        }
                        break;
                    case Place.CommonBuffer:
                        {
                            // Entering the common buffer means a zone was left, so the route into
                            // the zone just left is archived according to where the ticket came
                            // from.
                            currentRoute = null;

                            switch (context.TurnstileFromPlace)
                            {
                                case Place.Dactyloscopy:
                                    // Leaving dactyloscopy archives the Bank-to-Dact route in the
                                    // database; the final flag is passed as written.
                                    this.data.UpdateRouteCompleteMode(
                                        connection,
                                        ticketID,
                                        WindowGroupType.Bank,
                                        WindowGroupType.Dact,
                                        TicketRouteCompleteMode.Archive,
                                        false);

                                    // Picked so the in-memory copy can be archived below, matching
                                    // the database update.
                                    currentRoute = context.TicketRoutes.Single(n => n.ToWindowGroupID == (int)WindowGroupType.Dact);
                                    break;
                                case Place.MedicalBiomaterial:
                                    // Leaving the biomaterial cabinet closes the whole medical
                                    // route, which is keyed on the MedicalDermatovenerology group.
                                    currentRoute = context.TicketRoutes.Single(n => n.ToWindowGroupID == (int)WindowGroupType.MedicalDermatovenerology);

                                    this.data.UpdateRouteCompleteMode(
                                        connection,
                                        ticketID,
                                        WindowGroupType.Dact,
                                        WindowGroupType.MedicalDermatovenerology,
                                        TicketRouteCompleteMode.Archive,
                                        true);

                                    break;
                                case Place.Test:
                                    currentRoute = context.TicketRoutes.Single(n => n.ToWindowGroupID == (int)WindowGroupType.Test);

                                    // Testing counts as finished only if the route was still
                                    // pending and the test was not interrupted; otherwise
                                    // currentRoute is cleared so the local archive count stays
                                    // unchanged.
                                    if (currentRoute.CompleteMode == TicketRouteCompleteMode.Next &&
                                        !context.TestInterrupted)
                                    {
                                        this.data.UpdateRouteCompleteMode(
                                            connection,
                                            ticketID,
                                            WindowGroupType.Dact,
                                            WindowGroupType.Test,
                                            TicketRouteCompleteMode.Archive,
                                            true);
                                    }
                                    else
                                    {
                                        currentRoute = null;
                                    }

                                    // Чистим окно, т.к. возможно ребенок уже не выполняет тестирование, а пришел в буфер.
                                    this.ticketRouteController.ClearWindowAndSector(connection, ticketID, (int)WindowGroupType.Dact, (int)WindowGroupType.Test);
                                    break;
                                case Place.Bank:
                                    // Leaving the bank only removes the ticket from the bank
                                    // queue; no route is archived here.
                                    this.data.RemoveFromBankQueue(connection, ticketID);
                                    break;
                            }

                            // Default status for the buffer; it becomes Archive only when the
                            // count below matches.
                            TicketStatus ticketStatus = TicketStatus.Walking;

                            // The context was loaded before the database update, so this local
                            // change lets the count below see the route that was just closed.
                            if (currentRoute != null && currentRoute.CompleteMode == TicketRouteCompleteMode.Next)
                                currentRoute.CompleteMode = TicketRouteCompleteMode.Archive;

                            // The check is an exact equality with three. Example: Bank and Dact
                            // already Archive, leaving Test with the test route Next and not
                            // interrupted makes three, so the ticket is archived.
                            if (context.TicketRoutes.Count(n => n.CompleteMode == TicketRouteCompleteMode.Archive) == 3)
                            {
                                Trace.TraceInformation("Снос талона в архив TicketID={0}", ticketID);
                                ticketStatus = TicketStatus.Archive;
                            }
                            this.setPlace(ticketStatus);
                        }
                        break;
                    case Place.Dactyloscopy:
                        // Entering dactyloscopy uses the route leaving the Bank group; its
                        // ToSectorID is read with Value, so it must already be set.
                        currentRoute = context.TicketRoutes.Single(n => n.FromWindowGroupID == (int)WindowGroupType.Bank);

                        //Регистрация таймера в чистилке
                        if (context.TicketWindowGroupID != (int)WindowGroupType.Dact)
                        {
                            // Skipped when the ticket is already in the Dact group, which keeps a
                            // repeated pass from writing a duplicate history row.
                            this.setWindowGroup(currentRoute.ToSectorID.Value);
                            historyController.WriteSystemAction(
                                connection,
                                context.TicketServiceID,
                                null,
                                ticketID,
                                TicketAction.GotoSector,
                                (int)WindowGroupType.Dact);
                        }
                        break;
                    case Place.TestBuffer:
                        // The waiting room has a fixed sector, so no least-busy lookup is needed.
                        this.setWindowGroup(TEST_BUFFER_SECTORID);
                        historyController.WriteSystemAction(
                            connection,
                            context.TicketServiceID,
                            null,
                            ticketID,
                            TicketAction.GotoSector,
                            (int)WindowGroupType.Test);

                        // A failed education registration does not stop the passage; the ticket is
                        // recorded through a separate log connection outside this transaction.
                        var educationController = new EducationController();
                        if (!educationController.RegistrationTicket(ticketID))
                        {
                            FailedTicketController failedTicketController = new FailedTicketController();

                            failedTicketController.RegisterTicket(
                                                new StoreLogConnectionType(), ticketID, EDUCATION_FAILED_REGISTRATION);
                        }
                        break;
                    case Place.Test:
                        // Entering testing puts the ticket into the fixed test sector;
                        // TicketWindowID.Value requires a window, which beginPassage admits only
                        // when a window number is present.
                        this.setPlaceAndSector(TEST_SECTORID);
                        this.data.WriteToTicketHistoryStartingTesting(connection, ticketID, (int)WindowGroupType.Test, context.TicketWindowID.Value);
                        break;
                    case Place.MedicalNarcology:
                    case Place.MedicalFluorography:
                    case Place.MedicalPhthisiatry:
                    case Place.MedicalDermatovenerology:
                    case Place.MedicalBiomaterial:
                        // All five medical cabinets share the single route into the
                        // MedicalDermatovenerology group; ToWindowID.Value requires the window
                        // reserved by assignmentToWindow.
                        currentRoute = context.TicketRoutes.Single(n => n.ToWindowGroupID == (int)WindowGroupType.MedicalDermatovenerology);
                        // Each cabinet maps to its own sector constant, and every branch is
                        // skipped when the ticket is already in that cabinet's group.
                        switch (context.TurnstileToPlace)
                        {
                            case Place.MedicalPhthisiatry:
                                if (context.TicketWindowGroupID != (int)WindowGroupType.MedicalPhthisiatry)
                                {
                                    // This cabinet is stored with MEDICAL_PHYSIOLOGY_SECTORID.
                                    this.setWindow(currentRoute.ToWindowID.Value, MEDICAL_PHYSIOLOGY_SECTORID);
                                    historyController.WriteSystemAction(connection, context.TicketServiceID, null, ticketID, TicketAction.GotoSector, (int)WindowGroupType.MedicalPhthisiatry);
                                }
                                break;
                            case Place.MedicalFluorography:
                                if (context.TicketWindowGroupID != (int)WindowGroupType.MedicalFluorography)
                                {
                                    this.setWindow(currentRoute.ToWindowID.Value, MEDICAL_FLUOROGRAPHY_SECTORID);
                                    historyController.WriteSystemAction(connection, context.TicketServiceID, null, ticketID, TicketAction.GotoSector, (int)WindowGroupType.MedicalFluorography);
                                }
                                break;
                            case Place.MedicalNarcology:
                                if (context.TicketWindowGroupID != (int)WindowGroupType.MedicalNarcology)
                                {
                                    this.setWindow(currentRoute.ToWindowID.Value, MEDICAL_NARCOLOGY_SECTORID);
                                    historyController.WriteSystemAction(connection, context.TicketServiceID, null, ticketID, TicketAction.GotoSector, (int)WindowGroupType.MedicalNarcology);
                                }
                                break;
                            case Place.MedicalDermatovenerology:
                                if (context.TicketWindowGroupID != (int)WindowGroupType.MedicalDermatovenerology)
                                {
                                    this.setWindow(currentRoute.ToWindowID.Value, MEDICAL_DERMATOVENEROLOGY_SECTORID);
                                    historyController.WriteSystemAction(connection, context.TicketServiceID, null, ticketID, TicketAction.GotoSector, (int)WindowGroupType.MedicalDermatovenerology);
                                }
                                break;
                            case Place.MedicalBiomaterial:
                                if (context.TicketWindowGroupID != (int)WindowGroupType.MedicalBiomaterial)
                                {
                                    this.setWindow(currentRoute.ToWindowID.Value, MEDICAL_BIOMATERIAL_SECTORID);
                                    historyController.WriteSystemAction(connection, context.TicketServiceID, null, ticketID, TicketAction.GotoSector, (int)WindowGroupType.MedicalBiomaterial);
                                }
                                break;
                        }
                        break;
                }

                // Written for every target place, including places not handled in the switch, so
                // each passage leaves a place-history row.
                this.data.InsertPlaceLog(connection, context.TicketCreateDate, ticketID, (int)context.TurnstileToPlace, (int)context.TurnstileFromPlace);
                connection.CommitTransaction();
            }
        }

        /// <summary>
        /// Opens a connection just for this insert and disposes it afterwards.
        /// </summary>
        public void CreateTicket(IStoreConnectionType connectionType, long ticketID)
        {
            using (IStoreConnection connection = connectionType.CreateConnection())
                this.data.CreateTicket(connection, ticketID);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Picks the ticket's next zone by an ordered list of rules, and the first one that matches
        /// wins. It expects Dact, Test and Med routes in the context, since their properties are
        /// read without null checks. One rule also writes the chosen sector into the route as a
        /// side effect.
        /// </summary>
        private Place getNextRoute(TurnstileExecutionContext context, TurnstileResult result,
                                   IStoreConnection connection, long ticketID)
        {
            // Unpaid services after the single window send the ticket straight to the bank, ahead
            // of every other rule.
            if (context.TurnstileFromPlace == Place.SingleWindow && context.HasNotPaidServices)
                return Place.Bank;

            // A pending dactyloscopy comes before testing and medicine, unless the ticket is just
            // leaving dactyloscopy.
            if (context.TurnstileFromPlace != Place.Dactyloscopy &&
                context.DactRoute.CompleteMode == TicketRouteCompleteMode.Next)
                return Place.Dactyloscopy;

            if (context.TurnstileFromPlace == Place.Test)
            {
                // An interrupted test sends the ticket back to testing; otherwise a pending
                // medical route follows testing.
                if (context.TestInterrupted)
                    return Place.Test;
                else if (context.MedRoute.CompleteMode == TicketRouteCompleteMode.Next)
                    return Place.MedicalDermatovenerology;
            }

            // After the biomaterial cabinet, a pending test is next.
            if (context.TurnstileFromPlace == Place.MedicalBiomaterial &&
                context.TestRoute.CompleteMode == TicketRouteCompleteMode.Next)
                return Place.Test;

            // Both zones pending and neither has a sector yet: the zone is chosen by load, and the
            // choice is saved as a route sector so later calls fall into the rules below
            // consistently.
            if (context.TestRoute.CompleteMode == TicketRouteCompleteMode.Next &&
                context.TestRoute.ToSectorID == null &&
                context.MedRoute.CompleteMode == TicketRouteCompleteMode.Next &&
                context.MedRoute.ToSectorID == null)
            {
                if (isMedicinePreferable(connection))
                {
                    this.ticketRouteController.SetRouteSector(connection, ticketID,
                        (int)WindowGroupType.Dact, (int)WindowGroupType.MedicalDermatovenerology, MEDICAL_DERMATOVENEROLOGY_SECTORID);
                    return Place.MedicalDermatovenerology;
                }
                else
                {
                    this.ticketRouteController.SetRouteSector(connection, ticketID,
                        (int)WindowGroupType.Dact, (int)WindowGroupType.Test, TEST_BUFFER_SECTORID);
                    return Place.Test;
                }
            }

            // Testing is chosen when it is pending and either already has a sector or medicine is
            // no longer pending, unless the ticket is already in testing.
            if (context.TicketPlace != Place.Test &&
                context.TestRoute.CompleteMode == TicketRouteCompleteMode.Next &&
                (context.TestRoute.ToSectorID != null || context.MedRoute.CompleteMode != TicketRouteCompleteMode.Next))
                return Place.Test;

            // Symmetric rule for medicine, skipped while the ticket is at the biomaterial cabinet.
            if (context.TicketPlace != Place.MedicalBiomaterial && 
                context.MedRoute.CompleteMode == TicketRouteCompleteMode.Next &&
               (context.MedRoute.ToSectorID != null || context.TestRoute.CompleteMode != TicketRouteCompleteMode.Next))
                return Place.MedicalDermatovenerology;

            // With unpaid services a ticket outside the bank goes to the bank; one already there
            // goes to the common buffer.
            if (context.HasNotPaidServices)
            {
                if (context.TicketPlace != Place.Bank)
                    return Place.Bank;

                return Place.CommonBuffer;
            }

            // Nothing pending and nothing unpaid leaves only the exit.
            return Place.Exit;
        }

        /// <summary>
        /// Compares spare capacity as MaxPeople divided by current people, where people include the
        /// route counts read below; the larger ratio wins. Example: medicine 30/10 = 3.0 against
        /// test buffer 40/20 = 2.0 picks medicine. Equal ratios pick testing.
        /// </summary>
        private bool isMedicinePreferable(IStoreConnection connection)
        {   // Определяет, следует ли пустить клиента в медзону вместо зоны ожидания (для тестирования)
            QMSController qmsController = new QMSController();
            var placeLoads = qmsController.GetPlaceLoaded(connection);

            // Single throws unless the load list holds exactly one entry for each place.
            var testBufferLoad = placeLoads.Single(n => n.Place == Place.TestBuffer);
            var medLoad = placeLoads.Single(n => n.Place == Place.MedicalDermatovenerology);

            using (var reader = data.GetRouteLoaded(connection, (int)WindowGroupType.MedicalDermatovenerology, (int)WindowGroupType.Test))
            {
                while (reader.Read())
                {
                    // Rows for the MedicalDermatovenerology group add to the medical count; any
                    // other row adds to the test buffer count.
                    if (Sql.GetValue<int>(reader, "ToWindowGroupID") == (int)WindowGroupType.MedicalDermatovenerology)
                        medLoad.PeopleCount += Sql.GetValue<int>(reader, "Cnt");
                    else
                        testBufferLoad.PeopleCount += Sql.GetValue<int>(reader, "Cnt");
                }
            }

            // A zone with no MaxPeople keeps a ratio of 0, so it loses to any limited zone with a
            // positive ratio.
            double medLoad_RateOfLoad = 0;
            if (medLoad.MaxPeople != null)
            {
                // With nobody inside, the ratio is MaxPeople itself instead of a division by zero;
                // for example 30 people allowed and 0 present gives 30.
                if (medLoad.PeopleCount > 0)
                    medLoad_RateOfLoad = (double)medLoad.MaxPeople.Value / medLoad.PeopleCount;
                else
                    medLoad_RateOfLoad = medLoad.MaxPeople.Value;
            }

            double testLoad_RateOfLoad = 0;
            if (testBufferLoad.MaxPeople != null)
            {
                if (testBufferLoad.PeopleCount > 0)
                    testLoad_RateOfLoad = (double)testBufferLoad.MaxPeople.Value / testBufferLoad.PeopleCount;
                else
                    testLoad_RateOfLoad = testBufferLoad.MaxPeople.Value;
            }

            return medLoad_RateOfLoad > testLoad_RateOfLoad;
        }

        /// <summary>
        /// Returns the route for this turnstile's window group when the ticket may enter it now,
        /// otherwise null; beginPassage treats null as "show where to go instead".
        /// </summary>
        private TicketRoute canEnter(IStoreConnection connection, TurnstileExecutionContext context,
                                     TurnstileResult result, long ticketID)
        {
            // Testing and medicine stay closed until dactyloscopy is done.
            if (context.DactRoute.CompleteMode == TicketRouteCompleteMode.Next &&
                (context.TurnstileToWindowGroup == WindowGroupType.Test ||
                 context.TurnstileToWindowGroup == WindowGroupType.MedicalDermatovenerology))
                return null;

            switch (context.TurnstileToWindowGroup)
            {
                case WindowGroupType.Bank:
                    // The bank admits only tickets with unpaid services.
                    return context.HasNotPaidServices ? context.BankRoute : null;
                case WindowGroupType.Dact:
                    return context.DactRoute.CompleteMode == TicketRouteCompleteMode.Next
                               ? context.DactRoute
                               : null;
                case WindowGroupType.Test:
                    // A missing or archived test route closes the test zone.
                    if (context.TestRoute == null || context.TestRoute.CompleteMode == TicketRouteCompleteMode.Archive)
                        return null;

                    // Coming from the common buffer while medicine is pending and preferred (it
                    // has a sector, or testing is not pending) keeps the ticket out of testing.
                    if (context.TurnstileFromPlace == Place.CommonBuffer &&
                        context.MedRoute.CompleteMode == TicketRouteCompleteMode.Next &&
                        (context.MedRoute.ToSectorID != null ||
                         context.TestRoute.CompleteMode != TicketRouteCompleteMode.Next))
                        return null;

                    // Same preference rule as getNextRoute: testing is open when pending and
                    // either sector-assigned or medicine is done.
                    if (context.TestRoute.CompleteMode == TicketRouteCompleteMode.Next &&
                        (context.TestRoute.ToSectorID != null || context.MedRoute.CompleteMode != TicketRouteCompleteMode.Next))
                        return context.TestRoute;

                    // From the test waiting room the test route is returned even when the
                    // preference rule above did not match.
                    if (context.TurnstileFromPlace == Place.TestBuffer)
                        return context.TestRoute;

                    break;
                case WindowGroupType.MedicalNarcology:
                case WindowGroupType.MedicalFluorography:
                case WindowGroupType.MedicalPhthisiatry:
                case WindowGroupType.MedicalDermatovenerology:
                case WindowGroupType.MedicalBiomaterial:
                    // Mirror of the test rule: a preferred pending test keeps a ticket arriving
                    // from the common buffer out of medicine.
                    if (context.TurnstileFromPlace == Place.CommonBuffer &&
                        context.TestRoute.CompleteMode == TicketRouteCompleteMode.Next &&
                        (context.TestRoute.ToSectorID != null ||
                         context.MedRoute.CompleteMode != TicketRouteCompleteMode.Next))
                        return null;

                    // Medicine is open when pending and either sector-assigned, testing done, or
                    // the ticket is not arriving from the common buffer.
                    if (context.MedRoute.CompleteMode == TicketRouteCompleteMode.Next &&
                        (context.MedRoute.ToSectorID != null ||
                         context.TestRoute.CompleteMode != TicketRouteCompleteMode.Next ||
                         context.TurnstileFromPlace != Place.CommonBuffer))
                        return context.MedRoute;

                    break;
            }
            return null;
        }

        private void setRouteMessage(TurnstileResult result, TurnstileExecutionContext context)
        {
            // Message - данные для отображения в поле турникетного табло, она должна быть определена.
            // CaseKind - данные для озвучки

            if (result.GoTo == null)
                return;

            // Targets other than the listed places leave both Message and CaseKind as they were.
            switch (result.GoTo)
            {
                case Place.Bank:
                    result.Message = "";
                    // The suffix reflects which services are unpaid: d for both, b for medicine, c
                    // for test, a for other unpaid services. The 25 codes are used when the gate
                    // opens, the 04 codes when it is refused.
                    if (result.IsSuccess)
                    {
                        if (result.MedicineNotPaid && result.TestNotPaid)
                            result.CaseKind = "case25d";
                        else if (result.MedicineNotPaid)
                            result.CaseKind = "case25b";
                        else if (result.TestNotPaid)
                            result.CaseKind = "case25c";
                        else if (context.HasNotPaidServices)
                            result.CaseKind = "case25a";
                    }
                    else
                    {
                        if (result.MedicineNotPaid && result.TestNotPaid)
                            result.CaseKind = "case04d";
                        else if (result.MedicineNotPaid)
                            result.CaseKind = "case04b";
                        else if (result.TestNotPaid)
                            result.CaseKind = "case04c";
                        else if (context.HasNotPaidServices)
                            result.CaseKind = "case04a";
                    }
                    break;
                case Place.Dactyloscopy:
                    result.Message = "";
                    result.CaseKind = result.IsSuccess ? "case22" : "case03";
                    break;
                case Place.Test:
                    // Only the success flag separates the two codes; for example a refused ticket
                    // sent to testing gets case02.
                    result.CaseKind = result.IsSuccess ? "case24" : "case02";
                    result.Message = "";
                    break;
                case Place.MedicalDermatovenerology:
                    result.Message = "";
                    result.CaseKind = result.IsSuccess ? "case23" : "case01";
                    break;
                case Place.Exit:
                    result.Message = "";
                    result.CaseKind = "case26";
                    break;
                case Place.CommonBuffer:
                    result.Message = "";
                    // Same unpaid suffixes as the bank branch; a fully paid ticket gets case09.
                    if (result.MedicineNotPaid && result.TestNotPaid)
                        result.CaseKind = "case25d";
                    else if (result.MedicineNotPaid)
                        result.CaseKind = "case25b";
                    else if (result.TestNotPaid)
                        result.CaseKind = "case25c";
                    else if (context.HasNotPaidServices)
                        result.CaseKind = "case25a";
                    else
                        result.CaseKind = "case09";
                    break;
            }
        }

        /// <summary>
        /// Reserves a window in the turnstile's group and shows its number. Example: turnstile
        /// group MedicalFluorography with route MedicalDermatovenerology looks up the least busy
        /// fluorography window but writes it into the medical route row.
        /// </summary>
        private void assignmentToWindow(IStoreConnection connection, TurnstileExecutionContext context,
                                        TurnstileResult result, long ticketID, WindowGroupType toRouteWindowGroup)
        {
            WindowGroupType toWindowGroup = context.TurnstileToWindowGroup.Value;
            TicketRoute toRoute = context.TicketRoutes.Single(n => n.ToWindowGroupID == (int)toRouteWindowGroup);

            // A ticket already in this group keeps its window, so passing again does not move it
            // to another queue.
            if (context.TicketWindowGroupID != (int)context.TurnstileToWindowGroup.Value)
            {
                int? lessBusyWindow = windowQueueController.GetLessBusyWindow(connection, (int)toWindowGroup);

                // A null window means none is available; the passage is refused with case32.
                if (lessBusyWindow == null)
                {
                    Trace.TraceError("Не удалось войти в зону так как все окна закрыты. Зона - {0}", toWindowGroup);
                    result.Message = "";
                    result.CaseKind = "case32";
                    result.IsSuccess = false;
                    return;
                }

                // SetRouteWindow returns the window number as text, padded to two characters, so
                // "7" becomes "07".
                result.Message = this.ticketRouteController.SetRouteWindow(
                    connection,
                    ticketID,
                    toRoute.FromWindowGroupID,
                    (int)toRouteWindowGroup,
                    lessBusyWindow)
                    .PadLeft(2, '0');
            }
            else
            {
                // Value throws if the ticket is in the group without a window number.
                result.Message = context.TicketWindowNumber.Value.ToString().PadLeft(2, '0');
            }

            // Test windows use case17xxx; every other window uses case16xxx.
            result.CaseKind = toRoute.ToWindowGroupID == (int)WindowGroupType.Test ? "case17xxx" : "case16xxx";
            result.IsSuccess = true;
        }

        /// <summary>
        /// Reserves the least busy sector of the target group unless the ticket already holds one
        /// there, and shows the sector's last word. Example: a sector named "Sector 12" shows "12".
        /// </summary>
        private void assignmentToSector(IStoreConnection connection, TurnstileExecutionContext context,
                                        TurnstileResult result, long ticketID, WindowGroupType windowGroup)
        {
            TicketRoute toRoute = context.TicketRoutes.Single(n => n.ToWindowGroupID == (int)windowGroup);

            // A reassignment is also made when the ticket is in the group but the route has no
            // sector recorded.
            if (context.TicketWindowGroupID != toRoute.ToWindowGroupID || toRoute.ToSectorID == null)
            {
                int lessBusySector = this.windowQueueController.GetLessBusyWindowGroupSector(connection,
                                                                                             toRoute.ToWindowGroupID);
                // The sector lookup uses -1 to mean none is open; the passage is then refused with
                // case33.
                if (lessBusySector == -1)
                {
                    Trace.TraceError("Не удалось войти в зону так как все окна закрыты. Зона - {0}",
                                     toRoute.ToWindowGroupID);
                    result.Message = "";
                    result.CaseKind = "case33";
                    result.IsSuccess = false;
                    return;
                }

                string sectorName = this.ticketRouteController.SetRouteSector(
                    connection,
                    ticketID,
                    toRoute.FromWindowGroupID,
                    toRoute.ToWindowGroupID,
                    lessBusySector);

                result.Message = sectorName.Split(' ').Last();
            }
            else
                result.Message = context.TicketSectorFullName.Split(' ').Last();

            // Bank sectors use case15xxx, dactyloscopy and other sectors case14xxx.
            result.CaseKind = context.TurnstileToPlace == Place.Bank ? "case15xxx" : "case14xxx";
            result.IsSuccess = true;
        }

        /// <summary>
        /// Reads three result sets in order (turnstile, ticket, routes) and must advance with
        /// NextResult between them. It throws when the turnstile or ticket row is missing, and for
        /// archived or refused tickets before any routes are read.
        /// </summary>
        private TurnstileExecutionContext loadContext(IStoreConnection connection, long ticketID, string turnstileID)
        {
            var result = new TurnstileExecutionContext
                             {
                                 NotPaidServices = new List<WindowGroupType>()
                             };

            using (IDataReader reader = this.data.LoadContext(connection, ticketID, turnstileID))
            {
                // An empty first set means the turnstile ID is unknown; this exception is not
                // caught in beginPassage.
                if (!reader.Read())
                    throw new TurnstileNotFoundException(turnstileID);

                result.TurnstileFromPlace = (Place)Sql.GetValue<int>(reader, "FromPlaceID");
                result.TurnstileToPlace = (Place)Sql.GetValue<int>(reader, "ToPlaceID");
                result.TurnstileMonitorID = Sql.GetValue<string>(reader, "MonitorID");
                result.TurnstileToWindowGroup =
                    (WindowGroupType?)Sql.GetValue<int?>(reader, "WindowGroupID");
                result.MaxPeople = Sql.GetValue<int?>(reader, "MaxPeople");

                reader.NextResult();

                if (!reader.Read())
                    throw new TicketNotFoundException(ticketID, result.TurnstileMonitorID);

                result.TicketPlace = (Place)Sql.GetValue<int>(reader, "PlaceID");
                result.TicketWindowGroupID = Sql.GetValue<int?>(reader, "WindowGroupID");
                result.TicketWindowNumber = Sql.GetValue<int?>(reader, "Number");
                result.TicketWindowID = Sql.GetValue<int?>(reader, "WindowID");
                result.TicketStatus = (TicketStatus)Sql.GetValue<int>(reader, "StateID");
                result.TicketSectorFullName = Sql.GetValue<string>(reader, "SectorFullName");
                result.TicketCreateDate = Sql.GetValue<DateTime>(reader, "CreateDate");
                result.NarcologyAnalysis = Sql.GetValue<bool>(reader, "AnalysisOfrine");
                result.TicketDaltelixPmnt = (DaltelixPmnt)Sql.GetValue<int>(reader, "DALTELIX_pmnt");
                result.TicketNzppPmnt = (DaltelixPmnt)Sql.GetValue<int>(reader, "NZPP_pmnt");
                result.TicketDmsPmnt = (DaltelixPmnt)Sql.GetValue<int>(reader, "DMS_pmnt");
                result.PlaceName = Sql.GetValue<string>(reader, "PlaceName");
                result.TicketOldPlace = (Place?)Sql.GetValue<int?>(reader, "LastPlaceID");
                result.TestInterrupted = Sql.GetValue<bool>(reader, "TestInterrupted");
                result.TicketServiceID = Sql.GetValue<int>(reader, "ServiceID");

                // Archived tickets are refused unless they still have unpaid services or the
                // turnstile leads into the common buffer.
                if (result.TicketStatus == TicketStatus.Archive && !result.HasNotPaidServices && result.TurnstileToPlace != Place.CommonBuffer)
                    throw new TicketInArchiveException(ticketID, result.TurnstileMonitorID);

                // Both refusal statuses stop the passage with the same exception.
                if (result.TicketStatus == TicketStatus.Refused || result.TicketStatus == TicketStatus.SystemRefuse)
                    throw new TicketIsRefusedException(ticketID, result.TurnstileMonitorID);

                reader.NextResult();

                result.TicketRoutes = new List<TicketRoute>();
                while (reader.Read())
                {
                    var route = new TicketRoute
                    {
                        FromWindowGroupID = Sql.GetValue<int>(reader, "FromWindowGroupID"),
                        ToWindowGroupID = Sql.GetValue<int>(reader, "ToWindowGroupID"),
                        ToSectorID = Sql.GetValue<int?>(reader, "ToSectorID"),
                        ToWindowID = Sql.GetValue<int?>(reader, "ToWindowID"),
                        CompleteMode = (TicketRouteCompleteMode)Sql.GetValue<int>(reader, "CompleteModeID")
                    };

                    // Shortcut properties are set for the four main groups; if two rows share a
                    // group, the later row wins. Other groups appear only in TicketRoutes.
                    switch ((WindowGroupType)route.ToWindowGroupID)
                    {
                        case WindowGroupType.Bank:
                            result.BankRoute = route;
                            break;
                        case WindowGroupType.Dact:
                            result.DactRoute = route;
                            break;
                        case WindowGroupType.MedicalDermatovenerology:
                            result.MedRoute = route;
                            break;
                        case WindowGroupType.Test:
                            result.TestRoute = route;
                            break;
                    }

                    // A route waiting for an event counts as an unpaid service, which drives the
                    // bank rules and the case25 and case04 suffixes.
                    if (route.CompleteMode == TicketRouteCompleteMode.WaitEvent)
                        result.NotPaidServices.Add((WindowGroupType)route.ToWindowGroupID);

                    result.TicketRoutes.Add(route);
                }
            }
            return result;
        }


        /// <summary>
        /// Reports whether the ticket is still being served elsewhere and, if so, builds the
        /// refusal. Bank and Test groups never block, and neither does passing back out of the
        /// ticket's last place.
        /// </summary>
        private bool isProcessing(TurnstileExecutionContext context, out TurnstileResult result)
        {
            // Example: ticket in a Dact sector, turnstile leading out of Bank, last place Bank
            // gives false and the passage continues.
            if (!context.TicketWindowGroupID.HasValue ||
                  context.TicketWindowGroupID.Value == (int)WindowGroupType.Bank || context.TicketWindowGroupID.Value == (int)WindowGroupType.Test ||
                  context.TurnstileFromPlace == context.TicketOldPlace)
            {
                result = null;
                return false;
            }

            result = new TurnstileResult();
            result.MonitorID = context.TurnstileMonitorID;
            result.IsSuccess = false;

            switch ((WindowGroupType)context.TicketWindowGroupID.Value)
            {
                case WindowGroupType.Single:
                case WindowGroupType.Dact:
                    if (context.TicketWindowGroupID != null)
                    {
                        // The sector's last word tells the holder where to finish, with case10xxx.
                        result.Message = context.TicketSectorFullName.Split(' ').Last();
                        result.CaseKind = "case10xxx";
                        return true;
                    }
                    else
                        return false;
                case WindowGroupType.MedicalNarcology:
                case WindowGroupType.MedicalFluorography:
                case WindowGroupType.MedicalPhthisiatry:
                case WindowGroupType.MedicalDermatovenerology:
                case WindowGroupType.MedicalBiomaterial:
                    // A medical group without a window number does not block; with one, the
                    // two-digit number is shown with case11xxx.
                    if (context.TicketWindowNumber != null)
                    {
                        result.Message = context.TicketWindowNumber.Value.ToString("00");
                        result.CaseKind = "case11xxx";
                        return true;
                    }
                    else
                        return false;
            }

            // Any other window group lets the passage continue.
            result = null;
            return false;
        }

        #endregion
    }
}
