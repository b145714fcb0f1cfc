/*
 * Result carrying an optional uri, id, size and info text. Every field is nullable.
 */
#nullable enable

namespace Caltavio.VidSeg.Client.Native.Controller.Response
{
    public class ExportResponse
    {
        public string? Uri { get; set; }

        public string? Id { get; set; }

        public long? FileSize { get; set; }

        public string? Info { get; set; }
    }
}
