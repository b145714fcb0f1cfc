/*
 * Streams a multipart form body through HttpMultipartParser and passes each file part to the
 * caller's handler. Cancellation ends the read quietly. The stream is neither opened nor disposed
 * here, so the caller keeps ownership of it.
 */
using HttpMultipartParser;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Caltavio.VidSeg.Client.Native.SharedEntity
{
    public class FormFileUpload
    {
        private readonly Stream stream;

        public FormFileUpload(Stream stream)
        {
            this.stream = stream;
        }

        public async Task ReadAsync(StreamingMultipartFormDataParser.FileStreamDelegate fileHandler,
            CancellationToken cancellationToken = default)
        {
            var parser = new StreamingMultipartFormDataParser(stream);
            parser.FileHandler += fileHandler;
            try
            {
                // A TaskCanceledException is swallowed, so a cancelled upload returns normally;
                // any other exception still propagates.
                await parser.RunAsync(cancellationToken);
            }
            catch (TaskCanceledException)
            {
            }
        }
    }
}
