/*
 * Process-wide singleton that holds the file upload dependency, which is null until assigned.
 */
namespace PelbeRa.Core.Models
{
    public sealed class SdkGlobals
    {
        public static SdkGlobals Instance { get; } = new SdkGlobals();
        
        public IFileUploadDependency fileUploadDependency = null;
    }

}
