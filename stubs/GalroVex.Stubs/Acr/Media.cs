// Stand-in for Acr's media picker, a device service: the camera "takes" a copy of the photo file
// that the host's settings name, and there is no camera while none is named.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Acr.XamForms.Mobile.Media
{
    public interface IMediaFile
    {
        string Path { get; }
        Stream GetStream();
    }

    public interface IMediaPicker
    {
        bool IsCameraAvailable { get; }
        Task<IMediaFile> TakePhoto();
    }

    public class MediaFile : IMediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        public Stream GetStream()
        {
            return File.OpenRead(Path);
        }
    }

    public class MediaPicker : IMediaPicker
    {
        /// <summary>
        /// The photo the camera takes, set by the host from its settings; null means no camera.
        /// </summary>
        public static string PhotoFile { get; set; }

        public bool IsCameraAvailable
        {
            get { return !string.IsNullOrEmpty(PhotoFile) && File.Exists(PhotoFile); }
        }

        public Task<IMediaFile> TakePhoto()
        {
            if (!IsCameraAvailable)
                return Task.FromResult<IMediaFile>(null);
            var copy = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "camera-" + Guid.NewGuid().ToString("N") + System.IO.Path.GetExtension(PhotoFile));
            File.Copy(PhotoFile, copy);
            return Task.FromResult<IMediaFile>(new MediaFile(copy));
        }
    }
}
