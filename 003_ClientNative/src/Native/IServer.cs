/*
 * Contracts for the local servers. Each one is started asynchronously with a MessageHandler and
 * disposed when done. The HTTP and WebSocket interfaces add no members and only tell the two kinds
 * apart.
 */
using System;
using System.Threading.Tasks;

namespace Caltavio.VidSeg.Client.Native
{
    public interface IServer: IDisposable
    {
        Task StartServerAsync(MessageHandler messageHandler);
    }

    public interface IHttpServiceServer : IServer
    {
    }

    public interface IWebSocketServiceServer : IServer
    {
    }
}
