/*
 * Request with no fields. The command it selects takes no input.
 */
using Caltavio.VidSeg.Client.Helper.Controller;

namespace Caltavio.VidSeg.Client.Native.Controller.Request
{
    public class GetPosterRequest : IClientRequest
    {
    }
}
