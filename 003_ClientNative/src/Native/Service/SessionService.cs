/*
 * Relays project status changes to the callback given at construction; a null callback makes
 * firing a no-op.
 */
using Caltavio.VidSeg.Client.Native.Storage;
using System;

namespace Caltavio.VidSeg.Client.Native.Service
{
    public class SessionService
    {
        private readonly Action<object, Project> onProgressChanged;

        public SessionService(Action<object, Project> onProgressChanged)
        {
            this.onProgressChanged = onProgressChanged;
        }

        public void FireStatusChangedEvent(object sender, Project file)
        {
            onProgressChanged?.Invoke(sender, file);
        }
    }
}
