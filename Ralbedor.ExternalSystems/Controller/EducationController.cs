/*
 * Connects queue tickets with the education testing zone. SetClassAndPlace parses a ticket, class
 * and seat from strings and looks up the class and the ticket in one two-result query. It requires
 * the ticket to be in the Test window group, then stores class and seat and writes a Daltelix
 * event. Each failure maps to an EducationRegistrationStatus value. Registration with the remote
 * education service runs either synchronously with a Boolean result, or through Begin/End calls
 * whose outcome is only traced. Both paths use the service client held in one field.
 */
using Ralbedor.ExternalSystems.Data;
using Ralbedor.ExternalSystems.Model;
using Ralbedor.ExternalSystems.Services;
using Ralbedor.Kernel.Common.Data;
using System;
using System.Data;
using System.Diagnostics;

namespace Ralbedor.ExternalSystems.Controller
{
    /// <summary>
    /// Контроллер для взаимодействия с сервисом образования
    /// </summary>
    public class EducationController
    {
        /// <summary>
        /// Категория для вывода ол системного журнала отладки
        /// </summary>
        public const String EDUCATIONCATEGORY = "Education";

        /// <summary>
        /// Слой доступа к данным образования
        /// </summary>
        private EducationData _data;
        /// <summary>
        /// Слой доступа к данным QMS
        /// </summary>
        private QMSData _qmsData;

        /// <summary>
        /// Служюа регастрации граждан в акинистрации образования
        /// </summary>
        private EducationService _educationService;

        /// <summary>
        /// Создание экземепляра объекта
        /// </summary>
        public EducationController()
        {
            _data = new EducationData();
            _qmsData = new QMSData();
            _educationService = new EducationService();
        }

        /// <summary>
        /// Назначение класса и места на основе полученной информации зала явки
        /// </summary>
        /// <param name="connectionType"></param>
        /// <param name="ticketID"></param>
        /// <param name="className"></param>
        /// <param name="place"></param>
        public EducationRegistrationStatus SetClassAndPlace(IStoreConnectionType connectionType, String ticketID, String className, String place)
        {
            Trace.Write(
                 String.Format("Назначение класса и места талону - ticketID={0} windowID={1} place={2}", ticketID, className, place),
                 EDUCATIONCATEGORY);

            Int64 parsedTicketID;

            // The three inputs are parsed in turn and the first that fails decides the returned
            // status; nothing is read from the store until all three parse.
            if (!Int64.TryParse(ticketID, out parsedTicketID))
            {
                Trace.TraceError(String.Format("Прислан не корректный идентификатор талона ticketID={0}", ticketID));
                return EducationRegistrationStatus.WrongTicketNumber;
            }

            Int32 classNumber;

            if (!Int32.TryParse(className, out classNumber))
            {
                Trace.TraceError(String.Format("Прислан не корректный идентификатор окна className={0}", className));
                return EducationRegistrationStatus.WrongClass;
            }

            Int32 placeNumber;

            if (!Int32.TryParse(place, out placeNumber))
            {
                Trace.TraceError(String.Format("Прислан не корректный идентификатор места place={0}", place));
                return EducationRegistrationStatus.WrongClassPlace;
            }

            using (IStoreConnection connection = (new StoreConnectionType(null)).CreateConnection())
            {
                Int32 classID = 0;

                // GetInfo returns two result sets: first the class row for classNumber in the Test
                // group, then the ticket row. Example: a missing class 3 gives WrongClass, while a
                // present class with a missing ticket gives TicketNotFound.
                using (IDataReader reader = _data.GetInfo(connection, parsedTicketID, (int)WindowGroupType.Test, classNumber))
                {
                    if (!reader.Read())
                    {
                        Trace.TraceError("Класс с таким номером в системе не зарегистрирован. Класс - " + classNumber);
                        return EducationRegistrationStatus.WrongClass;
                    }

                    // The class's stored ID, not the number passed in, is what SetWindowAndPlace
                    // receives later.
                    classID = Sql.GetValue<Int32>(reader, "ID");
                    // Moves on to the ticket result set.
                    reader.NextResult();

                    if (!reader.Read())
                    {
                        Trace.TraceError("Талон с указанным идентификатором в системе не зарегистрировагн. Талон - " + ticketID);
                        return EducationRegistrationStatus.TicketNotFound;
                    }

                    Int32 windowGroupID = Sql.GetValue<Int32>(reader, "WindowGroupID");

                    // A ticket that exists but sits in another window group is refused, and the
                    // refusal is recorded as a Test event.
                    if (windowGroupID != (int)WindowGroupType.Test)
                    {
                        // The reader is closed first, so the event write runs on the connection
                        // without this reader still open.
                        reader.Close();

                        _qmsData.WriteDaltelixEvents(connection, parsedTicketID, "Нельзя назнчить класс и место, так как талон находиться вне зоны тестирования", DALTELIXEventType.Test);

                        return EducationRegistrationStatus.TicketWrongPlace;
                    }
                }

                // Stores the class ID and seat number, then logs an event that quotes the class
                // number as it was sent.
                _data.SetWindowAndPlace(connection, (int)WindowGroupType.Test, parsedTicketID, classID, placeNumber);

                _qmsData.WriteDaltelixEvents(connection, parsedTicketID, String.Format("Назначен класс {0} и место {1}", classNumber, placeNumber), DALTELIXEventType.Test);
            }

            return EducationRegistrationStatus.Ok;
        }

        #region Взаимодействие с удаленным сервисом образования

        /// <summary>
        /// Регств=рация талона в зоне образования ассинхронный вызов
        /// </summary>
        /// <param name="ticketID"></param>
        internal void RegistrationTicketAsync(Int64 ticketID)
        {
            Trace.Write(
                String.Format("Регистрация талона в образовании (асинхронно) - ticketID={0}", ticketID),
                EDUCATIONCATEGORY);

            // The ticket ID is passed as async state so the callback can name the ticket in its
            // traces; this call returns without waiting for the service.
            _educationService.BeginRegisterMigrant(ticketID.ToString(), new AsyncCallback(RegistrationTicketAsyncCallback), ticketID);
        }

        public Boolean RegistrationTicket(Int64 ticketID)
        {
            // Each synchronous call creates a new service client and stores it in the same field
            // the async callback reads.
            _educationService = new EducationService();

            Trace.Write(
                String.Format("Регистрация в образовании ticketID={0}", ticketID),
                EDUCATIONCATEGORY);

            // When the client URL equals this fixed address, the method reports success without
            // calling the service.
            if (_educationService.Url == "http://tm.education.example/tm/RemoteService.html")
            {
                return true;
            }

            try
            {
                Result result = _educationService.RegisterMigrant(ticketID.ToString());

                // A non-blank Error counts as failure. Exceptions from the call are traced with
                // their type name and also return false, so callers only ever see the Boolean.
                if (!String.IsNullOrWhiteSpace(result.Error))
                {
                    Trace.TraceError(String.Format("Education service error: {0}", result.Error));
                    return false;
                }
            }
            catch (Exception exception)
            {
                Trace.TraceError(String.Format("Education service exception /RegistrationTicket/: {1}, {0}", exception.Message ?? "(null)", exception.GetType().FullName));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Регств=рация талона в зоне образования ассинхронный вызов обратный вызов
        /// </summary>
        /// <param name="ar"></param>
        private void RegistrationTicketAsyncCallback(IAsyncResult ar)
        {
            // An incomplete result is traced as a failure and EndRegisterMigrant is not called.
            if (!ar.IsCompleted)
            {
                Trace.TraceError(String.Format("Сбой при вызове сервиса образования. ticketID={0}", ar.AsyncState.ToString()));
                return;
            }

            try
            {
                Result resultMessage = _educationService.EndRegisterMigrant(ar);

                // Here any non-null Error counts as a failure, including an empty string.
                if (resultMessage.Error != null)
                {
                    Trace.TraceError(String.Format("Сбой при вызове сервиса образования. ticketID={0} , message={1}", ar.AsyncState.ToString(), resultMessage.Error));
                    return;
                }
                else
                {
                    Trace.Write(String.Format("Регистрация талона ticketID={0} прошла успешно", ar.AsyncState.ToString()), EDUCATIONCATEGORY);
                }
            }
            catch (Exception exception)
            {
                // Exceptions from EndRegisterMigrant are traced and swallowed, so they do not
                // leave the callback.
                Trace.TraceError(String.Format("Education service exception /RegistrationTicketAsyncCallback/: {1}, {0}", exception.Message ?? "(null)", exception.GetType().FullName));
            }
        }

        #endregion
    }
}
