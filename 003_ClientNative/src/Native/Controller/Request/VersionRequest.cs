/*
 * Request carrying a version string in the four-part dotted format. It is answered by
 * VersionResponse.
 */
using Caltavio.VidSeg.Client.Helper.Controller;
using System.ComponentModel;

namespace Caltavio.VidSeg.Client.Native.Controller.Request
{
    public class VersionRequest : IClientRequest
    {
        /// <summary>
        /// format: `1.1.1.1`
        /// </summary>
        [Description("format: `1.1.1.1`")]
        public string FrontendVersion { get; set; }
    }
}
