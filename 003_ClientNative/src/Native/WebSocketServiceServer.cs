/*
 * Runs a Fleck WebSocket server on all interfaces that carries the same command protocol as the
 * HTTP API. An incoming JSON ClientRequestEntity with command LoginRequest is reduced to Login,
 * then parsed and processed by the shared MessageHandler. It is answered with a LoginResponse
 * ClientResponseEntity carrying the same Id. Replies go out through ResponseService, which is
 * handed TrySendCommand and broadcasts to up to 20 of the newest connections, not only the sender.
 * The connection list is shared between Fleck callbacks and senders, so each access to it takes a
 * lock.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fleck;
using Newtonsoft.Json;
using Serilog;
using Caltavio.VidSeg.Client.Helper.Controller;
using Caltavio.VidSeg.Client.Native.Profile;
using Caltavio.VidSeg.Client.Native.Service;
using Caltavio.VidSeg.Client.Native.WebSocket;

namespace Caltavio.VidSeg.Client.Native
{
    public class WebSocketServiceServer : IWebSocketServiceServer
    {
        private const int MaxTabNumber = 10;
        
        private readonly ILogger logger;
        private readonly int port;
        private readonly string allowOrigin;
        /// <summary>
        /// Holds connections that passed the origin check and have not closed, in the order they
        /// opened, with the newest at the end.
        /// </summary>
        private readonly List<IWebSocketConnection> sockets = new List<IWebSocketConnection>();
        
        private MessageHandler? messageHandler;
        /// <summary>
        /// Holds the last connection accepted, even one the origin check later closes. In this
        /// class it is read only by TrySendCommand, to tell whether any connection has arrived.
        /// </summary>
        private IWebSocketConnection? socket;
        private WebSocketServer? server;

        #region WebSocket Server

        public WebSocketServiceServer(ILogger logger, ServerSettings settings)
        {
            this.logger = logger;
            this.port = settings.WebSocketPort;
            this.allowOrigin = settings.AllowOrigin;
        }

        public async Task StartServerAsync(MessageHandler messageHandler)
        {
            this.messageHandler = messageHandler;

            server = new WebSocketServer($"ws://0.0.0.0:{port}", true);
            server.Start(socket =>
            {
                // Runs for every new connection, and each run registers TrySendCommand again. That
                // method sends to all tracked sockets, not just this one.
                var responseService = this.messageHandler.Container.Resolve<ResponseService>();
                
                responseService.SetSendCommand(TrySendCommand);
                this.socket = socket;
                socket.OnOpen = () =>
                {
                    // a browser page of another site is held to the same allowed origin as the http server
                    if (allowOrigin != "*" && !string.IsNullOrEmpty(socket.ConnectionInfo.Origin)
                        && !string.Equals(socket.ConnectionInfo.Origin, allowOrigin, System.StringComparison.OrdinalIgnoreCase))
                    {
                        // A rejected connection is closed before it is added to sockets, so it
                        // never receives broadcasts. An empty Origin, or an allowOrigin of *,
                        // skips the check.
                        socket.Close();
                        return;
                    }
                    this.logger.Information($"WebSocket connected:{socket.ConnectionInfo.ClientPort}");
                    lock (sockets) sockets.Add(socket);
                };
                socket.OnClose = () =>
                {
                    this.logger.Information($"WebSocket closed:{socket.ConnectionInfo.ClientPort}");
                    lock (sockets) sockets.Remove(socket);
                };
                // Exceptions from malformed JSON, a short command name or the handler are logged
                // here, and no reply is sent.
                socket.OnMessage = async message =>
                {
                    try
                    {
                        await ProcessWebSocketMessage(message);
                    }
                    catch (System.Exception e)
                    {
                        logger.Error(e, "error process web socket message");
                    }
                };
            });
            this.logger.Information($"Websocket server started at port[{port}]");
        }

        private async Task ProcessWebSocketMessage(string message)
        {
            // Deserialize to get the command name and generic args
            var cmd = JsonConvert.DeserializeObject<ClientRequestEntity>(message)!;
            // Attention: make sure you never alter the inner object of request in request middleware
            var request = JsonConvert.SerializeObject(cmd.Request);
            // The Id is kept so the reply can echo it. A message without an Id deserializes it as
            // 0.
            var id = cmd.Id;
            // Unlike the HTTP path, the command keeps its original case here.
            var rawcmd = GetRawCommandFromRequest(cmd.Command);
            // Simulated controller send
            var (clientRequest, parserResponse) = await messageHandler!.ParseRequestJson(rawcmd, request);

            // Same precedence as the HTTP path: the parser's response first, then 400 for an
            // unparsable request, then ProcessMessage.
            IClientResponse? resp = null;
            if (parserResponse != null)
            {// handle response in parser
                resp = parserResponse;
            }
            else if (clientRequest == null)
            {
                resp = ClientResponse.BadRequest(ErrorCode.RequestAbnormal, "Request cannot be parsed");
            }
            if (resp == null)
                resp = await messageHandler!.ProcessMessage(rawcmd, clientRequest);
            // Unlike HTTP, which answers 500, a null result here sends nothing, so the client gets
            // no reply for that Id.
            if (resp == null)
                return;

            var respSendService = this.messageHandler.Container.Resolve<ResponseService>();
            // Throws NotImplementedException when the command lacks the Request suffix; the
            // OnMessage handler catches and logs it.
            var respCmd = GetCorrespondingResponseCommand(cmd.Command);
            // On failure, resp.Error is passed in place of the result, with the same status and
            // Id.
            if (resp.Status.IsSuccess())
                await respSendService.SendCommand(new ClientResponseEntity(respCmd, id, resp.Status, resp.Response));
            else
                await respSendService.SendCommand(new ClientResponseEntity(respCmd, id, resp.Status, resp.Error));
            if (resp.Status == ResponseStatus.Continue)
            {
                // The process is 'delayed', and when it's done, and it will actively return the response (e.g. in another thread/task)
                // do nothing now
                // we shouldn't reach here in websocket handler, because of the unique await-pattern of websocket
                logger.Warning("Unexpected response: {@resp}", resp);
            }
        }

        /// <summary>
        /// Drops the last seven characters, the length of "Request", without checking the suffix.
        /// LoginRequest gives Login; a name shorter than seven characters makes Substring throw.
        /// </summary>
        private string GetRawCommandFromRequest(string requestCommand)
        {
            return requestCommand.Substring(0, requestCommand.Length - "Request".Length);
        }
        
        private string GetCorrespondingResponseCommand(string requestCommand)
        {
            if(!requestCommand.EndsWith("Request"))
                throw new System.NotImplementedException("not exist");
            return $"{GetRawCommandFromRequest(requestCommand)}Response";
        }
            
        
        /// <summary>
        /// Returns false only before any connection has arrived. Otherwise it returns true even if
        /// every send failed, since each failure is only logged. The list is copied under the lock,
        /// so the sends run outside it.
        /// </summary>
        private async Task<bool> TrySendCommand(ClientCommandEntity command)
        {
            if (socket == null)
                return false;
            
            IEnumerable<IWebSocketConnection> recentSockets;
            lock (sockets) recentSockets = this.sockets.ToArray().Reverse().Take(20);//截取最近连接的20个WebSocket
            foreach (var soc in recentSockets)
            { 
                try
                {
                    await soc.Send(JsonConvert.SerializeObject(command));
                }
                catch (System.Exception e)
                {
                    logger.Warning(e, "failed to send command to a web socket");
                }
            }
            return true;
        }
        
        #endregion

        #region IDisposable Support

        private bool disposedValue = false;

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The disposedValue flag makes repeated Dispose calls dispose the Fleck server only once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    server?.Dispose();
                }

                disposedValue = true;
            }
        }
        #endregion

    }
}
