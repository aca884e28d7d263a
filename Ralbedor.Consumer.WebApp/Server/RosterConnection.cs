using System.Collections.Concurrent;
using System.Collections.Generic;
using Microsoft.Web.WebSockets;

namespace Ralbedor.Consumer.WebApp.Server
{
    /// <summary>
    /// Подключение устройства отображения к каналу табло: устройство называет себя командой (своим идентификатором)
    /// и до отключения числится в списке подключённых
    /// </summary>
    public class RosterConnection
    {
        /// <summary>
        /// Подключённые устройства по идентификатору
        /// </summary>
        private static readonly ConcurrentDictionary<string, RosterConnection> _roster = new ConcurrentDictionary<string, RosterConnection>();

        /// <summary>
        /// Обработчик сокета подключения
        /// </summary>
        private readonly WebSocketHandler _handler;

        /// <summary>
        /// Вид устройства (1 — табло)
        /// </summary>
        private readonly int _kind;

        /// <summary>
        /// Идентификатор устройства
        /// </summary>
        private string _deviceId;

        public RosterConnection(WebSocketHandler handler, int kind)
        {
            _handler = handler;
            _kind = kind;
        }

        /// <summary>
        /// Команда устройства: его идентификатор; ответ — тот же идентификатор в знак того, что устройство в списке
        /// </summary>
        public void ProcessCommand(string message)
        {
            // Leaving the roster first means a device that sends a new identifier drops its old
            // entry. Repeated commands never leave a stale id behind.
            Disconnect();
            // The trimmed text is the roster key and the reply, so " A1 " and "A1" register as the
            // same device.
            _deviceId = message.Trim();
            _roster[_deviceId] = this;
            _handler.Send(_deviceId);
        }

        /// <summary>
        /// Исключает устройство из списка подключённых
        /// </summary>
        public void Disconnect()
        {
            // Before the first command there is no id, so nothing is removed.
            if (_deviceId != null)
                ((ICollection<KeyValuePair<string, RosterConnection>>)_roster).Remove(new KeyValuePair<string, RosterConnection>(_deviceId, this));
        }
    }
}
