/*
 * Holds the delegate that pushes commands to the connected client. Until SetSendCommand is called,
 * the default delegate returns false and SendCommand throws.
 */
using Caltavio.VidSeg.Client.Native.WebSocket;
using System;
using System.Threading.Tasks;

namespace Caltavio.VidSeg.Client.Native.Service
{
    public class ResponseService
    {
        private bool isInitialized;

        public ResponseService()
        {
        }

        /// <summary>
        /// Callers that use TrySendCommand directly before setup get false rather than an
        /// exception.
        /// </summary>
        public Func<ClientCommandEntity, Task<bool>> TrySendCommand { get; private set; } = _ => { return Task.FromResult(false); };

        public void SetSendCommand(Func<ClientCommandEntity, Task<bool>> trySendCommand)
        {
            TrySendCommand = trySendCommand;
            isInitialized = true;
        }

        public async Task SendCommand(ClientCommandEntity command)
        {
            if (!isInitialized) throw new ArgumentException("too early to call this command, please wait server to started");
            // A false result from the delegate becomes an InvalidOperationException here.
            if (!await TrySendCommand(command)) throw new InvalidOperationException("Unable to send.");
        }
    }
}
