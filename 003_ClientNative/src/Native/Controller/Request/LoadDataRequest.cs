/*
 * Request naming one file by Id. It is answered by LoadDataResponse.
 */
using Caltavio.VidSeg.Client.Helper.Controller;

#nullable enable

namespace Caltavio.VidSeg.Client.Native.Controller.Request
{
    public class LoadDataRequest : IClientRequest
    {
        public string? Id { get; set; }
    }
}
