/*
 * Result giving the client version string and whether it is compatible.
 */
using System.ComponentModel;

namespace Caltavio.VidSeg.Client.Native.Controller.Response
{
    public class VersionResponse
    {
        [Description("format: `1.1.1.1`")]
        public string Version { get; set; }

        public bool Compatible { get; set; }
    }
}
