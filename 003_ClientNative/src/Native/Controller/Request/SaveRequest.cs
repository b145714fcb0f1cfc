/*
 * Request that pairs a file Id with an arbitrary Data object of any shape.
 */
using Caltavio.VidSeg.Client.Helper.Controller;

namespace Caltavio.VidSeg.Client.Native.Controller.Request
{
    public class SaveRequest : IClientRequest
    {
        public string Id { get; set; } = null!;

        public object? Data { get; set; }
    }
}
