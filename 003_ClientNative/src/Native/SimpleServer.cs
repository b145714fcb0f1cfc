/*
 * Builds a MessageHandler and starts it with the caller's container setup, then provisions
 * activity storage. It then resolves the HTTP and WebSocket servers from that container and starts
 * them in that order, each sharing the same handler. Dispose tears down whichever servers exist.
 */
using System;
using System.Threading.Tasks;
using Serilog;
using Caltavio.VidSeg.Client.Helper;
using Caltavio.VidSeg.Client.Native.Storage;

namespace Caltavio.VidSeg.Client.Native
{
    public class SimpleServer : IDisposable
    {
        private readonly MessageHandler messageHandler;
        private readonly ILogger logger;
        private readonly Action<Container> configureServices;

        /// <summary>
        /// Assigned only in StartServerAsync. Dispose substitutes an empty array while it is still
        /// null, so disposing a server that was never started does nothing.
        /// </summary>
        private IServer?[] servers = null!;

        public SimpleServer(ILogger logger, Action<Container> configureServices)
        {
            this.logger = logger;
            this.configureServices = configureServices;
            this.messageHandler = new MessageHandler(this.logger);
        }

        /// <summary>
        /// Server-side use. Start the service and all web servers provided.
        /// </summary>
        public async Task StartServerAsync()
        {
            void ConfigureContainer(Container container)
            {
                // here can add extra service configuration

                configureServices(container);
            };

            // Start runs before any Resolve call, because the resolutions below use the container
            // it configures through ConfigureContainer.
            messageHandler.Start(ConfigureContainer);
            // Before start more service, provision the data structure.
            messageHandler.Container.Resolve<IActivityStorage>().Provision();
            // Start more additional services (e.g. web server.)
            servers = new IServer[]
            {
                messageHandler.Container.Resolve<IHttpServiceServer>(),
                messageHandler.Container.Resolve<IWebSocketServiceServer>()
            };
            
            // Servers start one after another. An exception from one ends the loop, leaving the
            // later servers unstarted.
            foreach (var server in servers)
            {
                await server.StartServerAsync(messageHandler);
            }
        }

        #region IDisposable Support
        private bool disposedValue = false;

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Each server in the array is disposed, and null entries are skipped.
                    foreach (var server in servers ?? Array.Empty<IServer?>())
                        server?.Dispose();
                }

                disposedValue = true;
            }
        }
        #endregion
    }
}
