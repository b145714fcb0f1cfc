// Stand-in for the HttpMultipartParser package (not served here): only the streaming parser members the client calls.
// The multipart format itself is read by Microsoft.AspNetCore.WebUtilities' MultipartReader.
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.WebUtilities;

namespace HttpMultipartParser
{
    public class StreamingMultipartFormDataParser
    {
        private const int BufferSize = 81920;
        private readonly Stream stream;

        public StreamingMultipartFormDataParser(Stream stream) => this.stream = stream;

        public delegate void FileStreamDelegate(string name, string fileName, string contentType, string contentDisposition, byte[] buffer, int bytes, int partNumber);

        public event FileStreamDelegate FileHandler;

        public async Task RunAsync(CancellationToken cancellationToken = default)
        {
            // The boundary is the stream's first line, less its leading "--"; peek at it without consuming it.
            var buffered = new BufferedReadStream(stream, BufferSize);
            await buffered.EnsureBufferedAsync(cancellationToken);
            var head = buffered.BufferedData;
            var firstLine = Encoding.ASCII.GetString(head.Array, head.Offset, head.Count).Split('\r', '\n')[0];
            if (!firstLine.StartsWith("--"))
                throw new InvalidDataException("The stream does not start with a multipart boundary.");

            var reader = new MultipartReader(firstLine.Substring(2), buffered);
            MultipartSection section;
            while ((section = await reader.ReadNextSectionAsync(cancellationToken)) != null)
            {
                var disposition = section.GetContentDispositionHeader();
                var fileName = disposition?.FileName.Value?.Trim('"');
                // Parts without a file name are dropped here. The real parser passes them to its
                // ParameterHandler event, which this stub does not have.
                if (fileName == null)
                    continue;
                var buffer = new byte[BufferSize];
                int bytes, partNumber = 0;
                while ((bytes = await section.Body.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) > 0)
                    FileHandler?.Invoke(disposition.Name.Value?.Trim('"'), fileName, section.ContentType, section.ContentDisposition, buffer, bytes, partNumber++);
            }
        }
    }
}
