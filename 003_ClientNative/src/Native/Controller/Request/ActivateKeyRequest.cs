/*
 * Request that carries a single key string. The key is declared non-null but starts unset.
 */
using Caltavio.VidSeg.Client.Helper.Controller;

namespace Caltavio.VidSeg.Client.Native.Controller.Request
{
    public class ActivateKeyRequest : IClientRequest
    {
        public string Key { get; set; } = null!;
    }
}
