/*
 * Default IFileUploadDependency whose virtual GetFileUpload returns null until a subclass
 * overrides it.
 */
using Plugin.FileUploader.Abstractions;

namespace PelbeRa.Core.Models
{
    public class FileUploadDependency : IFileUploadDependency    {
        public virtual IFileUploader GetFileUpload()
        {
            return null;
        }
    }
}
