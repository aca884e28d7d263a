// Stand-in for Microsoft.Web.WebSockets (not on NuGet): a handler with the members Ralbedor's display channel
// uses, run over System.Web's own AcceptWebSocketRequest. Mono's System.Web cannot accept a WebSocket request,
// so there the request fails; the handler's receive loop runs where the host supports WebSockets.
using System;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.WebSockets;

namespace Microsoft.Web.WebSockets
{
    public class WebSocketHandler
    {
        WebSocket _socket;

        public virtual void OnOpen() { }
        public virtual void OnMessage(string message) { }
        public virtual void OnClose() { }
        public virtual void OnError() { }
        public Exception Error { get; set; }

        public void Send(string message)
        {
            _socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(message)), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
        }

        public void Close()
        {
            _socket.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).Wait();
        }

        internal async Task ProcessWebSocketRequestAsync(AspNetWebSocketContext context)
        {
            _socket = context.WebSocket;
            OnOpen();
            var buffer = new byte[4096];
            try
            {
                while (_socket.State == WebSocketState.Open)
                {
                    var text = new StringBuilder();
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await _socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                        text.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
                    } while (!result.EndOfMessage);
                    if (result.MessageType == WebSocketMessageType.Close) break;
                    // Binary frames also arrive here, decoded as UTF-8 text, whereas the library
                    // passes binary messages to a separate byte-array OnMessage overload.
                    OnMessage(text.ToString());
                }
            }
            catch (Exception ex)
            {
                Error = ex;
                OnError();
            }
            OnClose();
        }
    }

    public static class HttpContextExtension
    {
        public static void AcceptWebSocketRequest(this HttpContext context, WebSocketHandler handler)
        {
            context.AcceptWebSocketRequest(handler.ProcessWebSocketRequestAsync);
        }
    }
}
