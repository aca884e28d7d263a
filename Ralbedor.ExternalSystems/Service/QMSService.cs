using System;
using System.Linq;
using System.Web.Services;
using Ralbedor.ExternalSystems.Controller;
using Ralbedor.ExternalSystems.Model;
using Ralbedor.Kernel.Common.Data;

namespace Ralbedor.ExternalSystems.Service
{
    /// <summary>
    /// Сервис QMS: принимает события ММС (ДАЛТЕЛИКС) по талонам
    /// </summary>
    [WebService(Namespace = "http://ralbedor/qms/")]
    public class QMSService
    {
        /// <summary>
        /// Событие по талону: каждое событие передаётся контроллеру строкой "код=параметры" (например "Test_pmnt=status=paid")
        /// </summary>
        [WebMethod]
        public EventFiredResult eventFired(eventFiredRequest request)
        {
            eventFiredNotification notification = request.eventFiredNotification;

            // Int64.Parse throws on a null or non-numeric ticketId, and a null event array makes
            // Select throw. Either way, such a request fails before EventFired runs. A null params
            // still yields "code=" because string concatenation treats null as empty.
            return new QMSController().EventFired(new StoreConnectionType(), Int64.Parse(notification.ticketId),
                notification.@event.Select(e => e.code + "=" + e.@params).ToArray());
        }
    }

    /// <summary>
    /// Запрос события ММС
    /// </summary>
    public class eventFiredRequest
    {
        public eventFiredNotification eventFiredNotification { get; set; }
    }

    /// <summary>
    /// Уведомление о событиях по талону
    /// </summary>
    public class eventFiredNotification
    {
        public string ticketId { get; set; }

        public eventFiredNotificationEvent[] @event { get; set; }
    }

    /// <summary>
    /// Событие ММС: код признака и его параметры ("status=значение")
    /// </summary>
    public class eventFiredNotificationEvent
    {
        public string code { get; set; }

        public string @params { get; set; }
    }
}
