// Stand-in for the Fleck package (not served here): only the members WebSocketServiceServer and VideoService use.
// The WebSocket protocol itself is WebSocketSharp's.
using System;
using System.Threading.Tasks;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Fleck
{
    public interface IWebSocketConnectionInfo
    {
        int ClientPort { get; }
        string Origin { get; }
    }

    public interface IWebSocketConnection
    {
        Action OnOpen { get; set; }
        Action OnClose { get; set; }
        Action<string> OnMessage { get; set; }
        IWebSocketConnectionInfo ConnectionInfo { get; }
        Task Send(string message);
        void Close();
    }

    public class ConnectionNotAvailableException : Exception
    {
        public ConnectionNotAvailableException(string message) : base(message) { }
    }

    public class WebSocketServer : IDisposable
    {
        private readonly WebSocketSharp.Server.WebSocketServer server;

        /// <summary>
        /// supportDualStack is ignored in this stub; Fleck uses it to decide whether its socket
        /// also accepts IPv4 alongside IPv6.
        /// </summary>
        public WebSocketServer(string location, bool supportDualStack = true)
        {
            server = new WebSocketSharp.Server.WebSocketServer(location);
        }

        public void Start(Action<IWebSocketConnection> config)
        {
            server.AddWebSocketService<Connection>("/", connection =>
            {
                connection.IgnoreExtensions = true; // Fleck negotiates no extension
                config(connection);
            });
            server.Start();
        }

        public void Dispose() => server.Stop();

        private class Connection : WebSocketBehavior, IWebSocketConnection, IWebSocketConnectionInfo
        {
            private Action onOpen = () => { }, onClose = () => { };
            private Action<string> onMessage = _ => { };
            Action IWebSocketConnection.OnOpen { get => onOpen; set => onOpen = value; }
            Action IWebSocketConnection.OnClose { get => onClose; set => onClose = value; }
            Action<string> IWebSocketConnection.OnMessage { get => onMessage; set => onMessage = value; }
            public IWebSocketConnectionInfo ConnectionInfo => this;
            public int ClientPort { get; private set; } // taken when the connection opens, as Fleck does at its handshake
            public string Origin => Context.Origin;

            public Task Send(string message)
            {
                // This stub throws at once when the connection is not open; Fleck instead returns
                // a task already faulted with ConnectionNotAvailableException.
                if (State != WebSocketState.Open)
                    throw new ConnectionNotAvailableException("The WebSocket connection is not open.");
                var done = new TaskCompletionSource<bool>();
                SendAsync(message, sent => done.TrySetResult(sent));
                return done.Task;
            }

            public void Close() => Context.WebSocket.Close();

            protected override void OnOpen()
            {
                ClientPort = Context.UserEndPoint.Port;
                onOpen();
            }
            protected override void OnClose(CloseEventArgs e) => onClose();
            protected override void OnMessage(MessageEventArgs e) => onMessage(e.Data);
        }
    }
}
