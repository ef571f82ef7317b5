/*
 * Streams an HTTP GET body to a file, reporting progress after each chunk and deleting the partial
 * file if cancellation stops the copy. DownloadFileAsync reads the body in 8192-byte chunks and
 * writes each one to a file created through the Alphaleonis filesystem types. It passes running
 * totals to TriggerProgressChanged, which adds a percentage before calling the caller's handler.
 * ConfigureKeepAlive is also called before requests that are built elsewhere.
 */
using Alphaleonis.Win32.Filesystem;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace VALVITRA.AppContainer.Infrastructure.ExternalServices.RegistrationAPI.Helpers
{
    public static class HttpClientExtensions
    {
        public delegate void ProgressChangedHandler(long? totalFileSize, long totalBytesDownloaded, double? progressPercentage);

        public static async Task<string> DownloadFileAsync(
            this HttpClient @this,
            string url,
            string destinationFilePath,
            ProgressChangedHandler onProgress = null,
            CancellationToken? cancelToken = null)
        {
            var uri = new Uri(url);
            uri.ConfigureKeepAlive();

            var msg = new HttpRequestMessage { Method = HttpMethod.Get, RequestUri = uri };

            // ResponseHeadersRead returns as soon as the headers arrive, so the body is streamed
            // in chunks instead of being buffered whole in memory.
            using (var response = await @this.SendAsync(msg, HttpCompletionOption.ResponseHeadersRead))
            {
                response.EnsureSuccessStatusCode();
                var totalBytes = response.Content.Headers.ContentLength;

                Directory.CreateDirectory(Path.GetDirectoryName(destinationFilePath));
                using (var contentStream = await response.Content.ReadAsStreamAsync())
                {
                    var totalBytesRead = 0L;
                    var buffer = new byte[8192];
                    var isMoreToRead = true;
                    var wasCancelledIncomplete = false;

                    using (var fileStream =
                        File.Create(destinationFilePath, 8192, System.IO.FileOptions.Asynchronous))
                    {
                        do
                        {
                            // Cancellation is checked only between chunks, and breaking here is
                            // the one path that marks the file as incomplete.
                            if (cancelToken?.IsCancellationRequested == true)
                            {
                                wasCancelledIncomplete = true;
                                break;
                            }

                            var bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length);
                            // A zero read means end of stream: progress is reported once more with
                            // the final total, and continue jumps to the while test, which now
                            // ends the loop.
                            if (bytesRead == 0)
                            {
                                isMoreToRead = false;
                                TriggerProgressChanged(onProgress, totalBytes, totalBytesRead);
                                continue;
                            }
                            await fileStream.WriteAsync(buffer, 0, bytesRead);

                            totalBytesRead += bytesRead;

                            TriggerProgressChanged(onProgress, totalBytes, totalBytesRead);
                        } while (isMoreToRead);
                    }

                    //If Cancelled, we need to remove the half-downloaded file, then rethrow
                    if (cancelToken?.IsCancellationRequested == true && wasCancelledIncomplete)
                    {
                        // The file stream is already closed here, so the file can be deleted; a
                        // cancel that arrives after the last chunk leaves wasCancelledIncomplete
                        // false and keeps the finished file.
                        File.Delete(destinationFilePath);
                        cancelToken?.ThrowIfCancellationRequested();
                    }

                    return destinationFilePath;
                }
            }
        }

        private static void TriggerProgressChanged(ProgressChangedHandler progress, long? totalDownloadSize, long totalBytesRead)
        {
            if (progress == null)
                return;

            double? progressPercentage = null;
            // Without a Content-Length the percentage stays null; 1 byte read of 3 gives 33.33.
            if (totalDownloadSize.HasValue)
                progressPercentage = Math.Round((double)totalBytesRead / totalDownloadSize.Value * 100, 2);

            progress(totalDownloadSize, totalBytesRead, progressPercentage);
        }

        public static void ConfigureKeepAlive(this Uri uri)
        {
            // Probes start after 10000 ms idle and repeat every 3000 ms, on the ServicePoint
            // shared by requests to that host.
            System.Net.ServicePointManager
                .FindServicePoint(uri)
                .SetTcpKeepAlive(true, 10000, 3000);
        }
    }
}
