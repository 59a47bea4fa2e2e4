// Stand-in for Plugin.Media (Xam.Plugin.Media): the device's camera. Taking a photo writes a blank
// placeholder image (a white 64x48 PNG) under the device's files folder and returns it; picking a photo
// returns the newest picture taken. The camera permission is the device's answer for "Camera"
// (Xamarin.Essentials.DeviceStandIn).
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        Task<bool> Initialize();
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> PickPhotoAsync();
    }

    public enum PhotoSize
    {
        Medium
    }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public int CompressionQuality { get; set; }
        public PhotoSize PhotoSize { get; set; }
    }

    public class MediaFile
    {
        internal MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new MediaImplementation();
    }

    internal class MediaImplementation : IMedia
    {
        static readonly byte[] BlankImage =
        {
            0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0x00, 0x00, 0x00, 0x0D, 0x49, 0x48, 0x44, 0x52,
            0x00, 0x00, 0x00, 0x40, 0x00, 0x00, 0x00, 0x30, 0x08, 0x00, 0x00, 0x00, 0x00, 0x84, 0x20, 0x23,
            0xC3, 0x00, 0x00, 0x00, 0x25, 0x49, 0x44, 0x41, 0x54, 0x78, 0xDA, 0xED, 0xCC, 0x41, 0x11, 0x00,
            0x00, 0x0C, 0x02, 0x20, 0xFB, 0x97, 0xD6, 0x10, 0xFB, 0xED, 0x20, 0x00, 0xE9, 0x51, 0x04, 0x02,
            0x81, 0x40, 0x20, 0x10, 0x08, 0x04, 0x02, 0xC1, 0xD7, 0x60, 0x31, 0x05, 0xF4, 0xA6, 0x6B, 0x50,
            0x56, 0x37, 0x00, 0x00, 0x00, 0x00, 0x49, 0x45, 0x4E, 0x44, 0xAE, 0x42, 0x60, 0x82,
        };

        static string PicturesDir => Path.Combine(Xamarin.Essentials.DeviceStandIn.FilesDir, "Pictures");

        public Task<bool> Initialize()
        {
            return Task.FromResult(true);
        }

        // The stand-in device has a camera that takes photos.
        public bool IsCameraAvailable => true;

        public bool IsTakePhotoSupported => true;

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            // Without the camera permission the camera does not open and no photo is taken.
            if (!Xamarin.Essentials.DeviceStandIn.Request("Camera"))
                return Task.FromResult<MediaFile>(null);

            string folder = Path.Combine(PicturesDir, options?.Directory ?? string.Empty);
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".png");
            File.WriteAllBytes(path, BlankImage);
            return Task.FromResult(new MediaFile(path));
        }

        public Task<MediaFile> PickPhotoAsync()
        {
            // The gallery holds the photos taken on this device; the newest is picked, none when empty.
            string newest = Directory.Exists(PicturesDir)
                ? new DirectoryInfo(PicturesDir).GetFiles("*", SearchOption.AllDirectories).OrderByDescending(f => f.LastWriteTimeUtc).Select(f => f.FullName).FirstOrDefault()
                : null;
            return Task.FromResult(newest == null ? null : new MediaFile(newest));
        }
    }
}
