/*
 * Names of the messages the client sends on its own initiative. Progress is the name under which
 * ProcessProgressEvent payloads go out.
 */
namespace Caltavio.VidSeg.Client.Native
{
    public static class ClientOutcomingCommands
    {
        /// <summary>
        /// <see cref="Controller.Event.ProcessProgressEvent"/>.
        /// </summary>
        public const string Progress = "Progress";
    }
}
