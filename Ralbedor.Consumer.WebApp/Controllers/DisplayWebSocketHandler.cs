/*
 * Ties one WebSocket connection to a RosterConnection that lives as long as the socket. OnOpen
 * creates it with this handler and the number 1, OnMessage passes each text message to
 * ProcessCommand, and OnClose calls Disconnect.
 */
using System;
using System.Collections.Concurrent;
using System.Web;
using System.Web.Http;
using System.Net.WebSockets;
using System.Net.Http;
using Microsoft.Web.WebSockets;
using Ralbedor.Consumer.WebApp.Server;

namespace Ralbedor.Consumer.WebApp.Controllers
{
    /// <summary>
    /// DisplayWebSocketHandler.
    /// </summary>
    public class DisplayWebSocketHandler : WebSocketHandler
    {
        /// <summary>
        /// подключение
        /// </summary>
        private RosterConnection connection;

        /// <summary>
        /// Подключение
        /// </summary>
        public RosterConnection Connection
        {
            get { return connection; }
        }

        /// <summary>
        /// Подключение установлено
        /// </summary>
        public override void OnOpen()
        {
            // The connection is created per socket, so each handler instance owns its own
            // RosterConnection.
            connection = new RosterConnection(this, 1);
        }

        /// <summary>
        /// Получение сообщения
        /// </summary>
        /// <param name="message">сообщение</param>
        public override void OnMessage(string message)
        {
            try
            {
                connection.ProcessCommand(message);            
            }
            catch (Exception ex)
            {
                // Any exception from ProcessCommand is written to the trace log and not rethrown
                // out of OnMessage.
                System.Diagnostics.Trace.TraceError(ex.ToString());
            }
        }

        /// <summary>
        /// Подключение завершено
        /// </summary>
        public override void OnClose()
        {
            // The null check covers a close that arrives when OnOpen has not set the connection.
            if(connection != null)
                connection.Disconnect();
        }
    }
}
