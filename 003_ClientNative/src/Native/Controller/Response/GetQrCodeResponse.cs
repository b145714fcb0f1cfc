/*
 * Result holding a QR code string and its matching auth token.
 */
namespace Caltavio.VidSeg.Client.Native.Controller.Response
{
    public class GetQrCodeResponse
    {
        public string QrCode { get; set; } = null!;

        public string AuthToken { get; set; } = null!;
    }
}
