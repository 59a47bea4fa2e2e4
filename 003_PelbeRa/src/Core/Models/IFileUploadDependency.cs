/*
 * Declares a single method for obtaining an IFileUploader instance.
 */
using Plugin.FileUploader.Abstractions;

namespace PelbeRa.Core.Models
{
    public interface IFileUploadDependency
    {
        IFileUploader GetFileUpload();
    }
}
