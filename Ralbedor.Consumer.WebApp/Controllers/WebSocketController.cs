/*
 * Upgrades GET requests on api/websocket to a WebSocket, giving each connection a new
 * DisplayWebSocketHandler and answering 101 Switching Protocols.
 */
using System.Collections.Concurrent;
using System.Web;
using System.Web.Http;
using System.Net.WebSockets;
using System.Net.Http;
using System.Net;
using Microsoft.Web.WebSockets;

namespace Ralbedor.Consumer.WebApp.Controllers
{
    /// <summary>
    /// WebSocketController.
    /// </summary>
    public class WebSocketController : ApiController
    {
        /// <summary>
        /// Get
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("api/websocket")]
        public HttpResponseMessage Get()
        {
            // The handler's OnOpen then creates that socket's RosterConnection.
            HttpContext.Current.AcceptWebSocketRequest(new DisplayWebSocketHandler());
            return Request.CreateResponse(HttpStatusCode.SwitchingProtocols);
        }
    }
}
