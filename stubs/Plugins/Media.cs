// Stand-in for Xam.Plugin.Media (camera only): a photo is a blank image written to the path
// asked for, under the device folder's Pictures.
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Android.Graphics;
using AndroidStub;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
        public bool SaveToAlbum { get; set; }
    }

    public class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }

    public interface IMedia
    {
        bool IsCameraAvailable { get; }
        Task<bool> Initialize();
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token = default(CancellationToken));
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new BlankCamera();
    }

    internal class BlankCamera : IMedia
    {
        public bool IsCameraAvailable => true;

        public Task<bool> Initialize() => Task.FromResult(true);

        /// <summary>
        /// SaveToAlbum and the token are ignored, and a file is always returned. The plug-in opens
        /// the camera and gives null when the user cancels.
        /// </summary>
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token = default(CancellationToken))
        {
            var dir = System.IO.Path.Combine(DeviceStorage.Folder("Pictures"), options.Directory ?? string.Empty);
            Directory.CreateDirectory(dir);
            var path = System.IO.Path.Combine(dir, string.IsNullOrEmpty(options.Name) ? "photo.jpg" : options.Name);
            var image = new Bitmap(640, 480);
            for (var i = 0; i < image.Pixels.Length; i++) image.Pixels[i] = -1;
            using (var fs = File.Create(path))
                image.Compress(Bitmap.CompressFormat.Jpeg, 90, fs);
            return Task.FromResult(new MediaFile(path));
        }
    }
}
