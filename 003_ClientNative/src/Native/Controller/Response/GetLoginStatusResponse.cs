/*
 * Result holding a single logged-in flag.
 */
namespace Caltavio.VidSeg.Client.Native.Controller.Response
{
    public class GetLoginStatusResponse
    {
        public bool IsLoggedIn { get; set; }
    }
}
