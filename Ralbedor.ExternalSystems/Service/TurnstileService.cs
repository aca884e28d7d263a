using System.Collections.Concurrent;
using System.Web.Services;
using Ralbedor.ExternalSystems.Controller;
using Ralbedor.ExternalSystems.Model;
using Ralbedor.Kernel.Common.Data;

namespace Ralbedor.ExternalSystems.Service
{
    /// <summary>
    /// Сервис турникетов: проход талона и сообщения табло турникета
    /// </summary>
    [WebService(Namespace = "http://ralbedor/turnstile/")]
    public class TurnstileService
    {
        /// <summary>
        /// Последний результат прохода по идентификатору табло
        /// </summary>
        private static readonly ConcurrentDictionary<string, TurnstileDisplayInfo> _displays = new ConcurrentDictionary<string, TurnstileDisplayInfo>();

        /// <summary>
        /// Начинает проход: true — турникет открывается
        /// </summary>
        [WebMethod]
        public bool BeginPassage(string id, long ticketId)
        {
            TurnstileResult result = new TurnstileController().BeginPassage(new StoreConnectionType(), ticketId, id);

            // _displays is static, so messages outlive the request and the service instance. The
            // indexer overwrites, so an unread message for a monitor is replaced by a newer pass.
            // A pass with no MonitorID leaves no message.
            if (result.MonitorID != null)
                _displays[result.MonitorID] = new TurnstileDisplayInfo { Message = result.Message, Kind = result.CaseKind };

            return result.IsSuccess;
        }

        /// <summary>
        /// Завершает проход талона через турникет
        /// </summary>
        [WebMethod]
        public void PassageComplete(string id, long ticketId)
        {
            // Nothing is removed from _displays here, so a pending message stays until
            // GetDisplayInfo collects it.
            new TurnstileController().EndPassage(new StoreConnectionType(), ticketId, id);
        }

        /// <summary>
        /// Сообщение для табло: результат последнего прохода выдаётся один раз, затем табло в ожидании
        /// </summary>
        [WebMethod]
        public TurnstileDisplayInfo GetDisplayInfo(string deviceId)
        {
            TurnstileDisplayInfo info;

            // TryRemove makes each message one-shot: among concurrent readers of one deviceId,
            // only one receives it. deviceId must equal the MonitorID used as the key, and a null
            // deviceId throws ArgumentNullException.
            return _displays.TryRemove(deviceId, out info) ? info : new TurnstileDisplayInfo { Message = "", Kind = TurnstileDisplayCase.Idle };
        }
    }

    /// <summary>
    /// Сообщение табло турникета
    /// </summary>
    public class TurnstileDisplayInfo
    {
        public string Message { get; set; }

        /// <summary>
        /// Вид сообщения для озвучки (<see cref="TurnstileDisplayCase"/>)
        /// </summary>
        public string Kind { get; set; }
    }
}
