using Plugin.FileUploader;
using Plugin.FileUploader.Abstractions;
using PelbeRa.Core.Models;

namespace NorriNo.Droid.Business
{
    /// <summary>
    /// Supplies the platform's file uploader to the SDK (SdkGlobals.Instance.fileUploadDependency).
    /// </summary>
    public class DroidFileUploadDependency : FileUploadDependency
    {
        public override IFileUploader GetFileUpload()
        {
            return CrossFileUploader.Current;
        }
    }
}
