/*
 * Request for a QR code. ForceRefresh is false unless the caller sets it.
 */
using Caltavio.VidSeg.Client.Helper.Controller;

namespace Caltavio.VidSeg.Client.Native.Controller.Request
{
    public class GetQrCodeRequest : IClientRequest
    {
        public bool ForceRefresh { get; set; } = false;
    }
}
