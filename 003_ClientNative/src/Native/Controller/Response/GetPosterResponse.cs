/*
 * Result holding one poster string. It is declared non-null but starts unset.
 */
namespace Caltavio.VidSeg.Client.Native.Controller.Response
{
    public class GetPosterResponse
    {
        public string Poster { get; set; } = null!;
    }
}
