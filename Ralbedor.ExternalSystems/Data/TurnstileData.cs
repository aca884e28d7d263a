using System;
using System.Data;
using MySqlConnector;
using Ralbedor.Kernel.Common.Data;
using Ralbedor.Kernel.Common.Ticket;
using Ralbedor.ExternalSystems.Model;

namespace Ralbedor.ExternalSystems.Data
{
    /// <summary>
    /// Доступ к данным турникетов
    /// </summary>
    internal class TurnstileData
    {
        /// <summary>
        /// Возвращает пройденный маршрут
        /// </summary>
        /// <param name="connection">Соединение</param>
        /// <param name="medicalWindowGroupID">ID окна группы медицины</param>
        /// <param name="testWindowGroupID">ID окна группы тестирования</param>
        /// <returns>маршрут</returns>
        internal IDataReader GetRouteLoaded(IStoreConnection connection, int medicalWindowGroupID, int testWindowGroupID)
        {
            // Each method wraps one stored procedure in the ext schema. This class keeps no state
            // and never begins or commits a transaction, so making several calls atomic is left to
            // the caller's connection.
            using (var command = connection.NextCommand("ext.TurnstileData_GetRouteLoaded"))
            {
                command.AddParameter("@MedicalWindowGroupID", SqlDbType.VarChar, medicalWindowGroupID);
                command.AddParameter("@TestWindowGroupID", SqlDbType.VarChar, testWindowGroupID);

                // The reader goes to the caller, who owns it and must dispose it. The procedure,
                // not this class, decides which rows and columns come back.
                return command.ExecuteReader();
            }
        }

        /// <summary>
        /// Вернуть настройки
        /// </summary>
        /// <param name="connection">Соединение</param>
        /// <param name="turnstileID">ID турникета</param>
        /// <param name="monitorID">ID монитора</param>
        /// <returns>настройки</returns>
        internal IDataReader GetSettings(IStoreConnection connection, string turnstileID, string monitorID)
        {
            // Settings are looked up by both the turnstile ID and the monitor ID.
            using (var command = connection.NextCommand("ext.TurnstileData_GetSettings"))
            {
                command.AddParameter("@MonitorID", SqlDbType.VarChar, monitorID);
                command.AddParameter("@TurnstileID", SqlDbType.VarChar, turnstileID);

                return command.ExecuteReader();
            }
        }

        /// <summary>
        /// Загрузить контекст турникета
        /// </summary>
        /// <param name="connection">соединение</param>
        /// <param name="ticketID">ID талона</param>
        /// <param name="turnstileID">ID турникета</param>
        /// <returns>Контекст турникета</returns>
        internal IDataReader LoadContext(IStoreConnection connection, long ticketID, string turnstileID)
        {
            using (var command = connection.NextCommand("ext.TurnstileData_LoadContext"))
            {
                command.AddParameter("@TickeTID", SqlDbType.BigInt, ticketID);
                command.AddParameter("@TurnstileID", SqlDbType.VarChar, turnstileID);

                // As with GetRouteLoaded, the caller reads and disposes the returned context
                // reader.
                return command.ExecuteReader();
            }
        }

        /// <summary>
        /// Переводит в окно
        /// </summary>
        /// <param name="windowGroupID">ID окна</param>
        /// <param name="connection">Соединение</param>
        /// <param name="ticketID">ID талона</param>
        /// <param name="sectorID">ID сектора</param>
        /// <param name="placeID">ID мекста</param>
        internal void SetWindowGroup(IStoreConnection connection, long ticketID, int windowGroupID, int placeID, int sectorID)
        {
            // Arguments are taken as (placeID, sectorID), the reverse of SetSectorAndPlace. Both
            // are int, so a swapped call still compiles.
            using (IDbCommand command = connection.NextCommand("ext.TurnstileData_SetWindowGroup"))
            {
                command.AddParameter("@TickeTID", SqlDbType.BigInt, ticketID);
                command.AddParameter("@WindowGroupID", SqlDbType.Int, windowGroupID);
                command.AddParameter("@PlaceID", SqlDbType.Int, placeID);
                command.AddParameter("@SectorID", SqlDbType.Int, sectorID);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Установить номер сектора и места
        /// </summary>
        /// <param name="ticketID">ID талона</param>
        /// <param name="sectorID">ID сектора</param>
        /// <param name="placeID">ID места</param>
        internal void SetSectorAndPlace(IStoreConnection connection, long ticketID, int sectorID, int placeID)
        {
            // Arguments are taken as (sectorID, placeID), unlike SetWindowGroup. Check the
            // argument order when moving a call between the two.
            using (IDbCommand command = connection.NextCommand("ext.TurnstileData_SetSectorAndPlace"))
            {
                command.AddParameter("@TickeTID", SqlDbType.BigInt, ticketID);
                command.AddParameter("@SectorID", SqlDbType.Int, sectorID);
                command.AddParameter("@PlaceID", SqlDbType.Int, placeID);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Исключить из маршрута
        /// </summary>
        /// <param name="connection">Соединение</param>
        /// <param name="ticketID">ID талона</param>
        /// <param name="toWindowGroupID">ID группы окна</param>
        internal void ToExludeRoute(IStoreConnection connection, long ticketID, int toWindowGroupID)
        {
            // Only the ticket and the target window group are sent, so the procedure decides which
            // route entry to drop.
            using (IDbCommand command = connection.NextCommand("ext.TurnstileData_ToExludeRoute"))
            {
                command.AddParameter("@TickeTID", SqlDbType.BigInt, ticketID);
                command.AddParameter("@ToWindowGroupID", SqlDbType.Int, toWindowGroupID);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Добавиьт в историю прохождения талона
        /// </summary>
        /// <param name="connection">Соединение</param>
        /// <param name="createDate">Выдачи балона</param>
        /// <param name="ticketID">ID талона</param>
        /// <param name="placeID">ID места</param>
        /// <param name="fromPlaceID">С места</param>
        internal void InsertPlaceLog(IStoreConnection connection, DateTime createDate, long ticketID, int placeID, int fromPlaceID)
        {
            using (IDbCommand command = connection.NextCommand("ext.TurnstileData_InsertPlaceLog"))
            {
                // The timestamp comes from the caller, not the database clock. No time-zone
                // conversion happens here, so the log holds whatever DateTime the caller passes.
                command.AddParameter("@CreateDate", SqlDbType.DateTime, createDate);
                command.AddParameter("@TicketID", SqlDbType.BigInt, ticketID);
                command.AddParameter("@PlaceID", SqlDbType.Int, placeID);
                // placeID is the current place and fromPlaceID the origin. Both are int, so call
                // sites must keep them in this order.
                command.AddParameter("@FromPlaceID", SqlDbType.Int, fromPlaceID);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Создать талон в истории
        /// </summary>
        /// <param name="connection">Соединение</param>
        /// <param name="ticketID">ID талона</param>
        internal void CreateTicket(IStoreConnection connection, long ticketID)
        {
            using (IDbCommand command = connection.NextCommand("ext.TurnstileData_CreateTicket"))
            {
                command.AddParameter("@TicketID", SqlDbType.BigInt, ticketID);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Перевести в окно
        /// </summary>
        /// <param name="connection">Соединение</param>
        /// <param name="ticketID">ID талона</param>
        /// <param name="windowGroupID">ID группы окна</param>
        /// <param name="windowID">Номер окна</param>
        /// <param name="placeID">ID места</param>
        /// <param name="sectorID">ID сектора</param>
        internal void SetWindow(IStoreConnection connection, long ticketID, int windowGroupID, int windowID, int placeID, int sectorID)
        {
            // Unlike SetWindowGroup, this also fixes a specific window inside the group alongside
            // place and sector.
            using (IDbCommand command = connection.NextCommand("ext.TurnstileData_SetWindow"))
            {
                command.AddParameter("@TicketID", SqlDbType.BigInt, ticketID);
                command.AddParameter("@WindowGroupID", SqlDbType.Int, windowGroupID);
                command.AddParameter("@WindowID", SqlDbType.Int, windowID);
                command.AddParameter("@PlaceID", SqlDbType.Int, placeID);
                command.AddParameter("@SectorID", SqlDbType.Int, sectorID);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Установить состояние и место
        /// </summary>
        /// <param name="connection">Соединение</param>
        /// <param name="ticketID">ID талона</param>
        /// <param name="ticketStatus">Состояние</param>
        /// <param name="placeID">ID места</param>
        internal void SetPlace(IStoreConnection connection, long ticketID, int placeID, TicketStatus ticketStatus)
        {
            using (IDbCommand command = connection.NextCommand("ext.TurnstileData_SetPlace"))
            {
                command.AddParameter("@TickeTID", SqlDbType.BigInt, ticketID);
                command.AddParameter("@PlaceID", SqlDbType.Int, placeID);
                // The status is stored as its underlying int, so renumbering TicketStatus members
                // changes the meaning of rows already written.
                command.AddParameter("@StateID", SqlDbType.Int, (int)ticketStatus);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Удалить талон из очереди банка
        /// </summary>
        /// <param name="connection">Соединение</param>
        /// <param name="ticketID">ID талона</param>
        internal void RemoveFromBankQueue(IStoreConnection connection, long ticketID)
        {
            using (var command = connection.NextCommand("ext.TurnstileData_RemoveFromBankQueue"))
            {
                command.AddParameter("@TicketID", SqlDbType.BigInt, ticketID);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Помечаит турникет как неработающий
        /// </summary>
        /// <param name="connection">Соединение</param>
        /// <param name="turnstileID">ID турникета</param>
        internal void TurnstileLifeless(IStoreConnection connection, string turnstileID)
        {
            using (IDbCommand command = connection.NextCommand("ext.TurnstileData_TurnstileLifeless"))
            {
                command.AddParameter("@TurnstileID", SqlDbType.VarChar, turnstileID);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Помечаит турникет как работающий
        /// </summary>
        /// <param name="connection">Соединение</param>
        /// <param name="turnstileID">ID турникета</param>
        internal void TurnstileWorking(IStoreConnection connection, string turnstileID)
        {
            using (IDbCommand command = connection.NextCommand("ext.TurnstileData_TunrstileWorking"))
            {
                command.AddParameter("@TurnstileID", SqlDbType.VarChar, turnstileID);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Помечаит монитор как работающий
        /// </summary>
        /// <param name="connection">Соединение</param>
        /// <param name="turnstileMonitorID">ID монитора</param>
        internal void RefreshTurnstileMonitorActivity(IStoreConnection connection, string turnstileMonitorID)
        {
            using (IDbCommand command = connection.NextCommand("ext.TurnstileData_RefreshTurnstileMonitorActivity"))
            {
                command.AddParameter("@TurnstileMonitorID", SqlDbType.VarChar, turnstileMonitorID);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Запись лога приложения
        /// </summary>
        /// <param name="connection">Соединение</param>
        /// <param name="turnstileID">ID турникета</param>
        /// <param name="ticketID">ID талона</param>
        /// <param name="caseKind">Тип</param>
        /// <param name="message">Сообщение</param>
        /// <param name="isSuccessful">Было ли успешно выполнено</param>
        internal void WriteLog(IStoreConnection connection, string turnstileID, long ticketID, string caseKind, string message, bool isSuccessful, int activityType)
        {
            // ticketID is a non-nullable long, so every log call must pass some ticket value.
            using (var command = connection.NextCommand("ext.TurnstileData_WriteLog"))
            {
                // The parameter is declared as TinyInt, so activityType is expected to stay within
                // 0..255.
                command.AddParameter("@TurnstileActivityType", SqlDbType.TinyInt, activityType);
                command.AddParameter("@TurnstileID", SqlDbType.VarChar, turnstileID);
                command.AddParameter("@TicketID", SqlDbType.BigInt, ticketID);
                command.AddParameter("@CaseKind", SqlDbType.VarChar, caseKind);
                command.AddParameter("@CaseMessage", SqlDbType.VarChar, message);
                command.AddParameter("@IsSuccessful", SqlDbType.Bit, isSuccessful);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Установить группу окна
        /// </summary>
        /// <param name="ticketID">ID талона</param>
        /// <param name="windowGroupID">ID группы окна</param>
        /// <param name="placeID">ID места</param>
        /// <param name="sectorID">ID сектора</param>
        internal void SetWindowGroupExt(IStoreConnection connection, long ticketID, int oldPlaceID, int placeID, int windowGroupID, int sectorID)
        {
            // The Ext variants also pass the previous place, so the procedure receives both ends
            // of the move. The order here is (oldPlaceID, placeID, windowGroupID, sectorID), which
            // differs from SetWindowGroup.
            using (IDbCommand command = connection.NextCommand("ext.TurnstileData_SetWindowGroupExt"))
            {
                command.AddParameter("@TicketID", SqlDbType.BigInt, ticketID);
                command.AddParameter("@OldPlaceID", SqlDbType.Int, oldPlaceID);
                command.AddParameter("@PlaceID", SqlDbType.Int, placeID);
                command.AddParameter("@WindowGroupID", SqlDbType.Int, windowGroupID);
                command.AddParameter("@SectorID", SqlDbType.Int, sectorID);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Установить окно
        /// </summary>
        /// <param name="connection">Соединение</param>
        /// <param name="ticketID">ID талона</param>
        /// <param name="windowGroupID">ID группы окна</param>
        /// <param name="windowID">ID окна</param>
        internal void SetWindowExt(IStoreConnection connection, long ticketID, int oldPlaceID, int placeID, int windowGroupID, int windowID)
        {
            // This follows the same pattern as SetWindowGroupExt, with a windowID in place of
            // sectorID. The order is (oldPlaceID, placeID, windowGroupID, windowID).
            using (IDbCommand command = connection.NextCommand("ext.TurnstileData_SetWindowExt"))
            {
                command.AddParameter("@TicketID", SqlDbType.BigInt, ticketID);
                command.AddParameter("@OldPlaceID", SqlDbType.Int, oldPlaceID);
                command.AddParameter("@PlaceID", SqlDbType.Int, placeID);
                command.AddParameter("@WindowGroupID", SqlDbType.Int, windowGroupID);
                command.AddParameter("@WindowID", SqlDbType.Int, windowID);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Установить место и состояние
        /// </summary>
        /// <param name="connection">Соединение</param>
        /// <param name="ticketID">ID талона</param>
        /// <param name="placeID">ID места</param>
        /// <param name="ticketStatus">Стаус талона</param>
        internal void SetPlaceExt(IStoreConnection connection, long ticketID, int oldPlaceID, int placeID, TicketStatus ticketStatus)
        {
            using (IDbCommand command = connection.NextCommand("ext.TurnstileData_SetPlaceExt"))
            {
                command.AddParameter("@TickeTID", SqlDbType.BigInt, ticketID);
                command.AddParameter("@OldPlaceID", SqlDbType.Int, oldPlaceID);
                command.AddParameter("@PlaceID", SqlDbType.Int, placeID);
                // As in SetPlace, the status is sent as its int value, and oldPlaceID is passed
                // before the new placeID.
                command.AddParameter("@StateID", SqlDbType.Int, (int)ticketStatus);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Установить номер сектора и места
        /// </summary>
        /// <param name="connection">Соединение</param>
        /// <param name="ticketID">ID талона</param>
        /// <param name="sectorID">Номер сектора</param>
        /// <param name="oldPlaceID">ID старого места</param>
        /// <param name="placeID">ID нового места</param>
        internal void SetSectorAndPlaceExt(IStoreConnection connection, long ticketID, int sectorID, int oldPlaceID, int placeID)
        {
            // The order is (sectorID, oldPlaceID, placeID). All three are int, so a swap compiles
            // silently.
            using (IDbCommand command = connection.NextCommand("ext.TurnstileData_SetSectorAndPlaceExt"))
            {
                command.AddParameter("@TickeTID", SqlDbType.BigInt, ticketID);
                command.AddParameter("@SectorID", SqlDbType.Int, sectorID);
                command.AddParameter("@OldPlaceID", SqlDbType.Int, oldPlaceID);
                command.AddParameter("@PlaceID", SqlDbType.Int, placeID);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Очистить последнее место талона
        /// </summary>
        /// <param name="connection">Соединение</param>
        /// <param name="ticketID">ID талона</param>
        internal void ClearLastPlace(IStoreConnection connection, long ticketID)
        {
            using (IDbCommand command = connection.NextCommand("ext.TurnstileData_ClearLastPlace"))
            {
                command.AddParameter("@TickeTID", SqlDbType.BigInt, ticketID);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Запись в историю о начале тестирования
        /// </summary>
        /// <param name="connection">Соединение</param>
        /// <param name="ticketID">ID тавлона</param>
        /// <param name="windowGroupID">ID группы окна</param>
        /// <param name="windowID">ID окна</param>
        internal void WriteToTicketHistoryStartingTesting(IStoreConnection connection, long ticketID, int windowGroupID, int windowID)
        {
            using (IDbCommand command = connection.NextCommand("ext.TurnstileData_WriteToTicketHistoryStartingTesting"))
            {
                command.AddParameter("@TicketID", SqlDbType.BigInt, ticketID);
                command.AddParameter("@WindowGroupID", SqlDbType.Int, windowGroupID);
                command.AddParameter("@WindowID", SqlDbType.BigInt, windowID);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// вернуть количество человек в очереди
        /// </summary>
        /// <param name="placeID">ID места</param>
        /// <returns>количество человек</returns>
        internal int GetPeopleCountInPlace(IStoreConnection connection, int placeID)
        {
            using (IDbCommand command = connection.NextCommand("ext.TurnstileData_GetPeopleCountInPlace"))
            {
                command.AddParameter("@PlaceID", SqlDbType.Int, placeID);

                // Convert.ToInt32 turns a null result (no row) into 0, so an unknown place reads
                // as zero people. A DBNull value would throw InvalidCastException instead.
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        /// <summary>
        /// Обновить режим завершения маршрута талона
        /// </summary>
        /// <param name="connection">Соединение</param>
        /// <param name="ticketID">ID талона</param>
        /// <param name="mode">режим</param>
        internal void UpdateRouteCompleteMode(IStoreConnection connection, long ticketID, WindowGroupType fromWindowGroup, WindowGroupType toWindowGroup, TicketRouteCompleteMode mode, bool clearRouteAttribute)
        {
            using (var command = connection.NextCommand("ext.TurnstileData_UpdateRouteCompleteMode"))
            {
                command.AddParameter("@TicketID", SqlDbType.BigInt, ticketID);
                // The three enums are sent by their numeric values, so their numbering must match
                // what the procedure expects. clearRouteAttribute is bound to
                // @ClearRouteAttributes.
                command.AddParameter("@FromWindowGroupID", SqlDbType.Int, fromWindowGroup);
                command.AddParameter("@ToWindowGroupID", SqlDbType.Int, toWindowGroup);
                command.AddParameter("@Mode", SqlDbType.Int, mode);
                command.AddParameter("@ClearRouteAttributes", SqlDbType.Bit, clearRouteAttribute);

                command.ExecuteNonQuery();
            }
        }
    }
}
