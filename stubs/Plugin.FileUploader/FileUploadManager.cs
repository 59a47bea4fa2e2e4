// Stand-in for the Plugin.FileUploader package: uploads for real with HttpClient (multipart POST)
// and raises the completed / error / progress events with the caller's tag.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Plugin.FileUploader.Abstractions;

namespace Plugin.FileUploader
{
    public class FileUploadManager : IFileUploader
    {
        static readonly HttpClient client = new HttpClient();

        public event EventHandler<FileUploadResponse> FileUploadCompleted;
        public event EventHandler<FileUploadResponse> FileUploadError;
        public event EventHandler<FileUploadProgress> FileUploadProgress;

        public async Task<FileUploadResponse> UploadFileAsync(string url, FilePathItem fileItem, IDictionary<string, string> headers = null, IDictionary<string, string> parameters = null, string tag = null)
        {
            tag = tag ?? fileItem.Path;
            FileUploadResponse response;
            try
            {
                using (var file = File.OpenRead(fileItem.Path))
                using (var content = new MultipartFormDataContent())
                using (var request = new HttpRequestMessage(HttpMethod.Post, url))
                {
                    if (parameters != null)
                    {
                        foreach (var p in parameters)
                            content.Add(new StringContent(p.Value ?? ""), p.Key);
                    }
                    var progressStream = new ProgressStream(file, percentage => FileUploadProgress?.Invoke(this, new FileUploadProgress(percentage, tag)));
                    content.Add(new StreamContent(progressStream), fileItem.FieldName, Path.GetFileName(fileItem.Path));
                    request.Content = content;
                    if (headers != null)
                    {
                        foreach (var h in headers)
                            request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }

                    using (var httpResponse = await client.SendAsync(request).ConfigureAwait(false))
                    {
                        var body = await httpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                        response = new FileUploadResponse(body, (int)httpResponse.StatusCode, tag);
                    }
                }
            }
            catch (Exception ex)
            {
                response = new FileUploadResponse(ex.Message, 0, tag);
            }

            if (response.StatusCode >= 200 && response.StatusCode < 300)
                FileUploadCompleted?.Invoke(this, response);
            else
                FileUploadError?.Invoke(this, response);
            return response;
        }

        /// <summary>
        /// Read-only wrapper of the file stream that reports the share read so far as the request
        /// body is sent.
        /// </summary>
        class ProgressStream : Stream
        {
            readonly Stream inner;
            readonly Action<double> report;
            long sent;

            public ProgressStream(Stream inner, Action<double> report)
            {
                this.inner = inner;
                this.report = report;
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                var read = inner.Read(buffer, offset, count);
                if (read > 0)
                {
                    sent += read;
                    report(inner.Length == 0 ? 100 : sent * 100.0 / inner.Length);
                }
                return read;
            }

            public override bool CanRead => true;
            public override bool CanSeek => inner.CanSeek;
            public override bool CanWrite => false;
            public override long Length => inner.Length;
            public override long Position { get => inner.Position; set { inner.Position = value; sent = value; } }
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) { sent = inner.Seek(offset, origin); return sent; }
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        }
    }
}
