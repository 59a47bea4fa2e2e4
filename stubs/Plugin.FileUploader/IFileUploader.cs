// Stand-in for the Plugin.FileUploader package: the uploader contract that the SDK and the app use.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Plugin.FileUploader.Abstractions
{
    public interface IFileUploader
    {
        event EventHandler<FileUploadResponse> FileUploadCompleted;
        event EventHandler<FileUploadResponse> FileUploadError;
        event EventHandler<FileUploadProgress> FileUploadProgress;

        /// <summary>
        /// Sends the file as a multipart/form-data POST to url, with the headers and the form
        /// parameters given. The events carry tag (the file path when tag is null).
        /// </summary>
        Task<FileUploadResponse> UploadFileAsync(string url, FilePathItem fileItem, IDictionary<string, string> headers = null, IDictionary<string, string> parameters = null, string tag = null);
    }
}
