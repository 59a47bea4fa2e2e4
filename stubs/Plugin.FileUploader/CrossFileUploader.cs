// Stand-in for the Plugin.FileUploader package: the shared uploader instance.
using System;
using Plugin.FileUploader.Abstractions;

namespace Plugin.FileUploader
{
    public static class CrossFileUploader
    {
        static readonly Lazy<IFileUploader> implementation = new Lazy<IFileUploader>(() => new FileUploadManager());

        public static IFileUploader Current => implementation.Value;
    }
}
