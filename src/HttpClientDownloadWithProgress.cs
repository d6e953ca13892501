/*
 * Downloads one url into memory with an authentication cookie and reports progress and errors
 * through events instead of return values. StartDownload sends the request, the response step
 * checks the status and opens the body stream, and the read loop copies chunks into memory,
 * setting _data at the end. An exception at any stage goes to ClientError and leaves _data null,
 * so callers test _data after awaiting.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace EduSystemViewer
{
    public class HttpClientDownloadWithProgress : IDisposable
    {
        private readonly string _downloadUrl;
        /// <summary>
        /// Holds the whole body after a finished read, or the bytes read so far after a cancel. It
        /// is null before a read and after a failure.
        /// </summary>
        public byte[] _data;
        private string _cookie;
        private HttpClient _httpClient;
        public event ProgressChangedHandler ProgressChanged;
        public event ClientErrorHandler ClientError;
        private bool _cancel = false;

        public delegate void ProgressChangedHandler(long? totalFileSize, long totalBytesDownloaded, double? progressPercentage);

        public delegate void ClientErrorHandler(Exception error);


        public HttpClientDownloadWithProgress(string downloadUrl, string cookie)
        {
            _downloadUrl = downloadUrl;
            _cookie = cookie;
        }

        public async Task StartDownload()
        {
            // Reset on each call so an instance can run again.
            _cancel = false;
            _data = null;
            try
            {
                Uri baseAddress = new Uri(_downloadUrl);
                CookieContainer cookieContainer = new CookieContainer();
                using (var handler = new HttpClientHandler() { CookieContainer = cookieContainer })
                using (_httpClient = new HttpClient(handler) { BaseAddress = baseAddress })
                {
                    _httpClient.DefaultRequestHeaders.Add("User-Agent", "edusystem-viewer");
                    // The caller's cookie text is sent as the value of an EduSystemAuthentication
                    // cookie for the download host.
                    cookieContainer.Add(baseAddress, new Cookie("EduSystemAuthentication", _cookie));

                    // ResponseHeadersRead returns once the headers arrive, so the body is streamed
                    // and progress can be reported during the download.
                    using (var response = await _httpClient.GetAsync(_downloadUrl, HttpCompletionOption.ResponseHeadersRead))
                        await DownloadFileFromHttpResponseMessage(response);
                }
            }
            catch (Exception ex)
            {
                ClientError(ex);
            }
        }
        
        private async Task DownloadFileFromHttpResponseMessage(HttpResponseMessage response)
        {
            try
            {
                response.EnsureSuccessStatusCode();

                // Content-Length may be absent; totalBytes is then null and so is the percentage.
                var totalBytes = response.Content.Headers.ContentLength;

                using (var contentStream = await response.Content.ReadAsStreamAsync())
                    await ProcessContentStream(totalBytes, contentStream);
            }
            catch (Exception ex)
            {
                ClientError(ex);
            }
        }

        /// <summary>
        /// Reads in 8,192-byte chunks. Progress fires every 100 reads, about every 819,200 bytes,
        /// and once more at the end.
        /// </summary>
        private async Task ProcessContentStream(long? totalDownloadSize, Stream contentStream)
        {
            long totalBytesRead = 0;
            long readCount = 0L;
            byte[] buffer = new byte[8192];
            var isMoreToRead = true;
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    do
                    {
                        var bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length);
                        // A zero-byte read marks the end of the stream; continue goes to the loop
                        // test, which then exits.
                        if (bytesRead == 0)
                        {
                            isMoreToRead = false;
                            TriggerProgressChanged(totalDownloadSize, totalBytesRead);
                            continue;
                        }
                        ms.Write(buffer, 0, bytesRead);
                        totalBytesRead += bytesRead;
                        readCount += 1;

                        if (readCount % 100 == 0)
                            TriggerProgressChanged(totalDownloadSize, totalBytesRead);
                    }
                    while (isMoreToRead && !_cancel);
                    _data = ms.ToArray();
                }
            }
            catch (Exception ex)
            {
                ClientError(ex);
            }
        }

        /// <summary>
        /// The percent is rounded to two places: 409,600 of 1,638,400 bytes gives 25. With no known
        /// size it stays null.
        /// </summary>
        private void TriggerProgressChanged(long? totalDownloadSize, long totalBytesRead)
        {
            if (ProgressChanged == null)
                return;

            double? progressPercentage = null;
            if (totalDownloadSize.HasValue)
                progressPercentage = Math.Round((double)totalBytesRead / totalDownloadSize.Value * 100, 2);

            ProgressChanged(totalDownloadSize, totalBytesRead, progressPercentage);
        }

        public void cancel()
        {
            _cancel = true;
        }

        public void Dispose()
        {
            _httpClient?.Dispose();
        }
    }
}
