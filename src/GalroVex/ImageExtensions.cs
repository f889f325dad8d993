namespace GalroVex
{
    using System;
    using System.IO;
    using System.Net.Http;
    using System.Threading.Tasks;
    using Acr.XamForms.Mobile.Media;
    using GalroVex.Database;
    using GalroVex.Models.Old;
    using PCLStorage;
    using Xamarin.Forms;

    /// <summary>
    /// Images kept in the app's local storage: attachments' files, photos from the camera.
    /// A LocalUrl is a file name in the local storage folder.
    /// </summary>
    public static class ImageExtensions
    {
        static readonly HttpClient Client = new HttpClient();

        /// <summary>
        /// A photo just taken: its file in local storage, its size and its image.
        /// </summary>
        public class CameraImageDetails
        {
            public IFile File { get; set; }
            public long FileSize { get; set; }
            public ImageSource ImageSource { get; set; }
        }

        public static Task<IFile> GetFileFromLocal(this string localUrl)
        {
            return FileSystem.Current.LocalStorage.GetFileAsync(localUrl);
        }

        public static Task<ImageSource> FromLocal(string localUrl)
        {
            return FromLocal(localUrl, FileSystem.Current);
        }

        public static async Task<ImageSource> FromLocal(string localUrl, IFileSystem fileSystem)
        {
            var file = await fileSystem.LocalStorage.GetFileAsync(localUrl);
            return ImageSource.FromFile(file.Path);
        }

        /// <summary>
        /// The attachment's image: its local file when it has one, else its Url.
        /// </summary>
        public static async Task<ImageSource> FromImageDetails(this Attachment attachment)
        {
            if (attachment == null)
                return null;
            if (attachment.LocalUrl != null)
                return await FromLocal(attachment.LocalUrl);
            return attachment.Url != null ? ImageSource.FromUri(new Uri(attachment.Url)) : null;
        }

        /// <summary>
        /// Keeps a local copy of an uploaded image, downloading it when there is none yet; a
        /// failed download leaves the attachment as it was. A PDF stays remote: the viewer opens
        /// its Url.
        /// </summary>
        public static async Task<Attachment> ToLocal(this Attachment attachment)
        {
            if (attachment.Url == null || attachment.MimeType == "application/pdf" || (attachment.LocalUrl != null && File.Exists(Path.Combine(FileSystem.Current.LocalStorage.Path, attachment.LocalUrl))))
                return attachment;
            try
            {
                var bytes = await Client.GetByteArrayAsync(attachment.Url);
                var file = await FileSystem.Current.LocalStorage.CreateFileAsync(attachment.Id + ".jpg", CreationCollisionOption.ReplaceExisting);
                using (var stream = await file.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
                    await stream.WriteAsync(bytes, 0, bytes.Length);
                attachment.LocalUrl = file.Name;
                await DatabaseConnection.Instance.UpdateAsync(attachment);
            }
            catch (Exception)
            {
            }
            return attachment;
        }

        /// <summary>
        /// Takes a photo and keeps it in local storage; null when none was taken.
        /// </summary>
        public static async Task<CameraImageDetails> GetImageFromCamera(IMediaPicker mediaPicker)
        {
            var photo = await mediaPicker.TakePhoto();
            if (photo == null)
                return null;
            var file = await FileSystem.Current.LocalStorage.CreateFileAsync("photo" + Path.GetExtension(photo.Path), CreationCollisionOption.GenerateUniqueName);
            using (var source = photo.GetStream())
            using (var target = await file.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
                await source.CopyToAsync(target);
            return new CameraImageDetails
            {
                File = file,
                FileSize = new FileInfo(file.Path).Length,
                ImageSource = ImageSource.FromFile(file.Path)
            };
        }
    }
}
