namespace Ralbedor.ExternalSystems.Data
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using Ralbedor.ExternalSystems.Model;
    using Ralbedor.Kernel.Common.Data;

    /// <summary>
    /// Класс доступа к данными для процедур сервиса <see cref="Ralbedor.ExternalSystems.Services.QMSService" />
    /// </summary>
    class QMSData
    {
        /// <summary>
        /// возвращает список загруженных рабочих мест
        /// </summary>
        /// <param name="connection">Соединение</param>
        /// <returns>Список загруженных с сервера КВ рабочих мест для автоматического фиксирования событий в ММС</returns>
        internal IDataReader GetPlaceLoaded(IStoreConnection connection)
        {
            // The caller owns the returned reader and must dispose it. The using block releases
            // only the command object, not the reader.
            using (IDbCommand command = connection.NextCommand("ext.QMSData_GetPlaceLoaded"))
            {
                // Takes no parameters, so every call returns the full list that the procedure
                // produces.
                return command.ExecuteReader();
            }
        }

        /// <summary>
        /// Регистрирует талон на возвращение ему события (смены состояния) на определённом рабочем месте.
        /// </summary>
        /// <param name="connection">Соединение</param>
        /// <param name="ticketID">Идентификатор талона</param>
        /// <param name="eventType">Тип возвращаемого события ('CLOSE','HOLD','UNHOLD')</param>
        internal void SubscribeTicket(IStoreConnection connection, long ticketID, string eventType)
        {
            using (IDbCommand command = connection.NextCommand("ext.QMSData_SubscribeTicket"))
            {
                // eventType is passed through unchecked as VarChar. Validating the 'CLOSE', 'HOLD'
                // and 'UNHOLD' values is left to the procedure.
                command.AddParameter("@TickeTID", SqlDbType.BigInt, ticketID);
                command.AddParameter("@EventType", SqlDbType.VarChar, eventType);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Отменяет регистрацию талона на возвращение события (смены состояния) на определённом рабочем месте.
        /// </summary>
        /// <param name="connection">Соединение</param>
        /// <param name="ticketID">Идентификатор талона</param>
        /// <param name="eventType">Тип события ('CLOSE','HOLD','UNHOLD')</param>
        internal void UnSubscribeTicket(IStoreConnection connection, long ticketID, string eventType)
        {
            // Takes the same two values as SubscribeTicket, so an unsubscribe matches a
            // subscription only when both ticketID and eventType agree.
            using (IDbCommand command = connection.NextCommand("ext.QMSData_UnSubscribeTicket"))
            {
                command.AddParameter("@TickeTID", SqlDbType.BigInt, ticketID);
                command.AddParameter("@EventType", SqlDbType.VarChar, eventType);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Находит к которому направлен для обслуживания талон комбинированный сервис
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="ticketID">Идентификатор талона</param>
        /// <returns></returns>
        internal IDataReader GetTicketPlace(IStoreConnection connection, long ticketID)
        {
            // As with every reader returned here, the caller must dispose it.
            using (IDbCommand command = connection.NextCommand("ext.QMSData_GetTicketPlace"))
            {
                command.AddParameter("@TickeTID", SqlDbType.BigInt, ticketID);
                return command.ExecuteReader();
            }
        }

        /// <summary>
        /// Устанавливает флаг "Прервано" для талона
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="ticketID">Идентификатор талона</param>
        internal void SetInterruptedFlag(IStoreConnection connection, long ticketID)
        {
            using (IDbCommand command = connection.NextCommand("ext.QMSData_SetInterruptedFlag"))
            {
                command.AddParameter("@TickeTID", SqlDbType.BigInt, ticketID);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Устанавливает режим "Пешком", если статус билета "архив".
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="ticketID">Идентификатор талона</param>
        internal void SetWalkingIfArchiveStatus(IStoreConnection connection, long ticketID)
        {
            using (IDbCommand command = connection.NextCommand("ext.QMSData_SetWalkingIfArchiveStatus"))
            {
                command.AddParameter("@TickeTID", SqlDbType.BigInt, ticketID);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Обновляет информацию талона и записывает завершение обслуживания
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="ticketID">Идентификатор талона</param>
        /// <param name="windowGroupID">Идентификатор рабочей группы окон, завершающей обслуживание</param>
        /// <param name="windowID">Идентификатор завершившего окна</param>
        internal void WriteTicketHistoryCompleted(IStoreConnection connection, long ticketID, int windowGroupID,
            int? windowID = null)
        {
            // windowID defaults to null, so callers that don't know the finishing window can omit
            // it. The parameter is still added in that case.
            using (IDbCommand command = connection.NextCommand("ext.QMSData_WriteTicketHistoryTestCompleted"))
            {
                command.AddParameter("@TickeTID", SqlDbType.BigInt, ticketID);
                command.AddParameter("@WindowGroupID", SqlDbType.Int, windowGroupID);
                command.AddParameter("@WindowID", SqlDbType.Int, windowID);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Получает информацию по талону
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="ticketID">Идентификатор талона</param>
        internal IDataReader GetTicketInfo(IStoreConnection connection, long ticketID)
        {
            // The caller must dispose the returned reader.
            using (IDbCommand command = connection.NextCommand("ext.QMSData_GetTicketInfo"))
            {
                command.AddParameter("@TicketID", SqlDbType.BigInt, ticketID);
                return command.ExecuteReader();
            }
        }

        /// <summary>
        /// Получает информацию по талону для определения оправления по маршруту обслуживания
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="ticketID">Идентификатор талона</param>
        internal IDataReader GetTicketInfoForRoute(IStoreConnection connection, long ticketID)
        {
            // The caller must dispose the returned reader.
            using (IDbCommand command = connection.NextCommand("ext.QMSData_GetTicketInfoForRoute"))
            {
                command.AddParameter("@TicketID", SqlDbType.BigInt, ticketID);
                return command.ExecuteReader();
            }
        }

        /// <summary>
        /// Записывает события ММС билета
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="ticketID">Идентификатор талончика</param>
        /// <param name="events">Сообщения, отправленные в ММС в виде строки</param>
        /// <param name="eventType">Тип события ММС</param>
        internal void WriteDaltelixEvents(IStoreConnection connection, long ticketID, string events, DALTELIXEventType eventType)
        {
            // The events text is stored as one VarChar value; splitting or formatting it is up to
            // the caller.
            using (IDbCommand command = connection.NextCommand("ext.QMSData_WriteDaltelixEvents"))
            {
                command.AddParameter("@TicketID", SqlDbType.BigInt, ticketID);
                command.AddParameter("@Message", SqlDbType.VarChar, events);
                // The enum goes in as its numeric value. Renumbering DALTELIXEventType members
                // changes what is written and how stored rows are read back.
                command.AddParameter("@EventType", SqlDbType.Int, eventType);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Читает историю талона для передачи в ММС. Обозначения "Прибыл", "Начал Обслуживаться", "Завершил"
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="ticketID">Идентификатор талона, для которого получается история</param>
        internal IDataReader GetPlaceHistory(IStoreConnection connection, long ticketID)
        {
            // The caller must dispose the returned reader.
            using (IDbCommand command = connection.NextCommand("ext.QMSData_GetPlaceHistory"))
            {
                command.AddParameter("@TicketID", SqlDbType.BigInt, ticketID);
                return command.ExecuteReader();
            }
        }

        /// <summary>
        /// Записывает состояние аттрибута "Оплата" для талона в ММС
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="ticketID">Идентификатор талона</param>
        /// <param name="attributeState">Признак пройденного аттрибута</param>
        internal void UpdateDaltelixPmnt(IStoreConnection connection, long ticketID, int attributeState)
        {
            // attributeState is stored as an Int without checks here. UpdateDmsPmnt and
            // UpdateNzppPmnt follow the same pattern with their own procedures.
            using (IDbCommand command = connection.NextCommand("ext.QMSData_UpdateDaltelixPmnt"))
            {
                command.AddParameter("@TicketID", SqlDbType.BigInt, ticketID);
                command.AddParameter("@AttributeState", SqlDbType.Int, attributeState);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Записывает состояние аттрибута "Оплата ДМС" для талона в ММС
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="ticketID">Идентификатор талона</param>
        /// <param name="attributeState">Признак пройденного аттрибута</param>
        internal void UpdateDmsPmnt(IStoreConnection connection, long ticketID, int attributeState)
        {
            using (IDbCommand command = connection.NextCommand("ext.QMSData_UpdateDmsPmnt"))
            {
                command.AddParameter("@TicketID", SqlDbType.BigInt, ticketID);
                command.AddParameter("@AttributeState", SqlDbType.Int, attributeState);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Записывает состояние аттрибута "Оплата НЗПП" для талона в ММС
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="ticketID">Идентификатор талона</param>
        /// <param name="attributeState">Признак пройденного аттрибута</param>
        internal void UpdateNzppPmnt(IStoreConnection connection, long ticketID, int attributeState)
        {
            using (IDbCommand command = connection.NextCommand("ext.QMSData_UpdateNzppPmnt"))
            {
                command.AddParameter("@TicketID", SqlDbType.BigInt, ticketID);
                command.AddParameter("@AttributeState", SqlDbType.Int, attributeState);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Получает отчет по средней продолжительности и длине очереди услуг
        /// </summary>
        /// <param name="connection"></param>
        internal IDataReader GetServiceAVG(IStoreConnection connection)
        {
            // Takes no parameters. The caller must dispose the returned reader.
            using (IDbCommand command = connection.NextCommand("ext.QMSData_GetServiceAVG"))
            {
                return command.ExecuteReader();
            }
        }

        /// <summary>
        /// Завершает талон
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="ticketID">Идентификатор талона</param>
        internal void TerminateTicket(IStoreConnection connection, long ticketID)
        {
            // Only the ticket ID is sent; any state checks are left to the procedure.
            using (IDbCommand command = connection.NextCommand("ext.QMSData_TerminateTicket"))
            {
                command.AddParameter("@TicketID", SqlDbType.BigInt, ticketID);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Получает завершившиеся талоны.
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="startDate">Дата, по которую необходимо получить талоны.
        /// Если null, то передаст все завершившиеся талоны, вне зависимости от даты</param>
        internal IDataReader GetCompletedTickets(IStoreConnection connection, DateTime? startDate)
        {
            // A null startDate is passed on as is. Per the summary, that means completed tickets
            // of any date are returned.
            using (IDbCommand command = connection.NextCommand("ext.QMSData_GetCompletedTickets"))
            {
                command.AddParameter("@StartDate", SqlDbType.DateTime, startDate);
                // The caller must dispose the returned reader.
                return command.ExecuteReader();
            }
        }

        /// <summary>
        /// Обновляет информацию об отправке по талону
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="ticketID">Идентификатор талона</param>
        /// <param name="code">Идентификатор системы, по которой отправлен талон</param>
        internal void UpdateSentData(IStoreConnection connection, long ticketID, string code)
        {
            using (IDbCommand command = connection.NextCommand("ext.QMSData_UpdateSentDate"))
            {
                command.AddParameter("@TicketID", SqlDbType.BigInt, ticketID);
                // code names the system the ticket was sent through, so one ticket can carry
                // different codes for different systems.
                command.AddParameter("@SentCode", SqlDbType.VarChar, code);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Получает/обновляет информацию о талоне, необходимую для Track'а
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="ticketID">Идентификатор талона</param>
        internal IDataReader GetTrackTicketInfo(IStoreConnection connection, long ticketID)
        {
            // Per the summary, this procedure may also update the ticket, so calling it is not
            // side-effect free. The caller must dispose the reader.
            using (IDbCommand command = connection.NextCommand("ext.QMSData_GetTrackTicketInfo"))
            {
                command.AddParameter("@TicketID", SqlDbType.BigInt, ticketID);
                return command.ExecuteReader();
            }
        }

        /// <summary>
        /// Перемещает талон в другой номер
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="ticketID">Идентификатор талона</param>
        /// <param name="number">Новый номер талона</param>
        /// <param name="placeID">Идентификатор услуги, с которой новый талон</param>
        internal void MoveTicket(IStoreConnection connection, long ticketID, string number, int placeID)
        {
            using (IDbCommand command = connection.NextCommand("ext.QMSData_MoveTicket"))
            {
                // number is the new ticket number and placeID the service it moves to. Both are
                // sent alongside the existing ticketID.
                command.AddParameter("@TicketID", SqlDbType.BigInt, ticketID);
                command.AddParameter("@Number", SqlDbType.VarChar, number);
                command.AddParameter("@PlaceID", SqlDbType.Int, placeID);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Сохраняет набор отправленных по Track'у талонов
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="tickets">Набор информации об отправленном по Track'у талоне</param>
        internal void TrackTickets(IStoreConnection connection, List<TrackTicket> tickets)
        {
            // The table is built before a command is taken, so a failure while filling it leaves
            // the connection untouched.
            DataTable dtTickets = new DataTable();
            // A structured parameter maps columns by position. Keep TicketID, Number, Flags in
            // this order and with these types to match the table type the procedure expects.
            dtTickets.Columns.Add("TicketID", typeof (Int64));
            dtTickets.Columns.Add("Number", typeof (string));
            dtTickets.Columns.Add("Flags", typeof (string));
            // A null list throws here. An empty list sends an empty table, and rows keep the
            // list's order.
            foreach (var ticket in tickets)
            {
                dtTickets.Rows.Add(ticket.TicketID, ticket.Number, ticket.Flags);
            }
            using (IDbCommand command = connection.NextCommand("ext.QMSService_SaveTrackTickets"))
            {
                // The whole batch goes in one call, so the procedure receives all tickets at once
                // rather than one round trip each.
                command.AddParameter("@Tickets", SqlDbType.Structured, dtTickets);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Обновляет данные по аттрибутам, полученными из DALTELIX
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="ticketInfo">Информация о талоне</param>
        internal void UpdateDaltelixAttributes(IStoreConnection connection, TicketInfo ticketInfo)
        {
            // A null ticketInfo throws on the first property access. All attribute values are
            // written together in a single call.
            using (IDbCommand command = connection.NextCommand("ext.QMSService_UpdateDaltelixAttributes"))
            {
                // Each parameter name must match the procedure's. Adding an attribute means adding
                // it both here and in the procedure.
                command.AddParameter("@TicketID", SqlDbType.BigInt, ticketInfo.TicketID);
                command.AddParameter("@TestPmnt", SqlDbType.Int, ticketInfo.TestPmnt);
                command.AddParameter("@MedicinePmnt", SqlDbType.Int, ticketInfo.MedicinePmnt);
                command.AddParameter("@NzppPmnt", SqlDbType.Int, ticketInfo.NzppPmnt);
                command.AddParameter("@DaltelixPmnt", SqlDbType.Int, ticketInfo.DaltelixPmnt);
                command.AddParameter("@DmsPmnt", SqlDbType.Int, ticketInfo.DmsPmnt);
                command.AddParameter("@DactylographyPmnt", SqlDbType.Int, ticketInfo.DactylographyPmnt);
                command.AddParameter("@BankPmnt", SqlDbType.Int, ticketInfo.BankPmnt);
                command.AddParameter("@DactylographyPass", SqlDbType.Int, ticketInfo.DactylographyPass);
                command.AddParameter("@TestPass", SqlDbType.Int, ticketInfo.TestPass);
                command.AddParameter("@MedicinePass", SqlDbType.Int, ticketInfo.MedicinePass);
                command.ExecuteNonQuery();
            }
        }
    }
}
