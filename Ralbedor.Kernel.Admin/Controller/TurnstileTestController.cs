/*
 * Supports the turnstile check tool: lists the active tickets by id and number, and clears a
 * ticket's data in the external schema. Each method opens its own connection and disposes it
 * before returning.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Ralbedor.Kernel.Admin.Data;
using Ralbedor.Kernel.Admin.Model;
using Ralbedor.Kernel.Common.Data;

namespace Ralbedor.Kernel.Admin.Controller
{
    /// <summary>
    /// Контроллер инструмента проверки турникетов
    /// </summary>
    public class TurnstileTestController
    {
        private TurnstileTestData _data;

        public TurnstileTestController()
        {
            _data = new TurnstileTestData();
        }

        /// <summary>
        /// Получает список активных талонов
        /// </summary>
        public List<TurnstileTicket> GetActiveTickets(IStoreConnectionType connectionType)
        {
            var items = new List<TurnstileTicket>();
            using (IStoreConnection connection = connectionType.CreateConnection())
            using (IDataReader reader = _data.GetActiveTickets(connection))
            {
                while (reader.Read())
                {
                    // Only ID and Number are read from each row. An empty result gives an empty
                    // list.
                    items.Add(new TurnstileTicket { ID = reader.GetValue<long>("ID"), Number = reader.GetValue<string>("Number") });
                }
            }
            return items;
        }

        /// <summary>
        /// Очищает данные внешней системы по талону
        /// </summary>
        public void ClearExtShema(IStoreConnectionType connectionType, long ticketID)
        {
            using (IStoreConnection connection = connectionType.CreateConnection())
            {
                // This runs without an explicit transaction, unlike the admin save methods. The
                // connection is disposed when the using block ends.
                _data.ClearExtSchema(connection, ticketID);
            }
        }
    }
}
