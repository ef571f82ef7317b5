using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace VALVITRA.AppContainer.Infrastructure.ExternalServices.FeedbackAPI.Helpers
{
    /// <summary>
    /// Streams a file as request content and raises OnProgress with the percentage sent after each chunk.
    /// </summary>
    internal class ProgressableStreamContent : HttpContent
    {
        private const int BufferSize = 8192;
        private readonly Stream _content;

        public event Action<double> OnProgress;

        public ProgressableStreamContent(Stream content)
        {
            _content = content ?? throw new ArgumentNullException(nameof(content));
        }

        protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
        {
            var buffer = new byte[BufferSize];
            // Length needs a seekable stream. Reading starts at the current position, so a stream
            // not at 0 ends below 100.
            long size = _content.Length;
            long uploaded = 0;
            int read;

            while ((read = await _content.ReadAsync(buffer, 0, buffer.Length)) > 0)
            {
                await stream.WriteAsync(buffer, 0, read);
                uploaded += read;
                // For a 20000-byte file the reports are 40.96, 81.92 and 100.
                OnProgress?.Invoke(size == 0 ? 100 : uploaded * 100.0 / size);
            }
        }

        protected override bool TryComputeLength(out long length)
        {
            // The length given must equal the bytes SerializeToStreamAsync writes, so _content
            // must not be read before sending.
            length = _content.Length;
            return true;
        }
    }
}
