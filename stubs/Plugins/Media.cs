// Stand-in for Xam.Plugin.Media (no registry here serves it): the gallery pick returns a copy of the photo
// the host or a test has handed the device (CrossMedia.GalleryPhotoPath), or null as a cancelled pick.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
    public class MediaFile : IDisposable
    {
        public MediaFile(string path) => Path = path;

        public string Path { get; }

        public Stream GetStream() => new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);

        public void Dispose()
        {
            try { File.Delete(Path); } catch (IOException) { }
        }
    }

    public interface IMedia
    {
        bool IsPickPhotoSupported { get; }
        Task<MediaFile> PickPhotoAsync();
    }
}

namespace Plugin.Media
{
    using Plugin.Media.Abstractions;

    public static class CrossMedia
    {
        static string galleryPhotoPath;

        public static IMedia Current { get; } = new DeviceMedia();

        public static string GalleryPhotoPath
        {
            get => galleryPhotoPath;
            set => galleryPhotoPath = value;
        }

        class DeviceMedia : IMedia
        {
            public bool IsPickPhotoSupported => true;

            public Task<MediaFile> PickPhotoAsync()
            {
                var source = Interlocked.Exchange(ref galleryPhotoPath, null);
                if (source == null)
                    return Task.FromResult<MediaFile>(null);
                var copy = Path.Combine(Path.GetTempPath(), "pick-" + Guid.NewGuid().ToString("N") + Path.GetExtension(source));
                File.Copy(source, copy);
                return Task.FromResult(new MediaFile(copy));
            }
        }
    }
}
