using System;
using System.Threading.Tasks;

namespace Caltavio.VidSeg.Client.Native
{
    public interface IServer: IDisposable
    {
        Task StartServerAsync(MessageHandler messageHandler);
    }
}

namespace Caltavio.VidSeg.Client.Native
{
    public interface IHttpServiceServer : IServer
    {
    }

    public interface IWebSocketServiceServer : IServer
    {
    }
}
