using System.IO;
using PCLStorage;
using Xamarin.Forms;

namespace GalroVex.ViewModels
{
    public partial class SignItViewModel
    {
        /// <summary>
        /// Writes the signature image to a file in local storage, signs the job with it and goes
        /// back; "JobSigned" then tells the job's page, which listens while it is shown.
        /// </summary>
        async void SaveSignature()
        {
            if (Image == null)
                return;

            var file = await FileSystem.LocalStorage.CreateFileAsync("signature-" + Job.Id + ".png", CreationCollisionOption.ReplaceExisting);
            using (var target = await file.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
            {
                await Image.CopyToAsync(target);
            }

            Job = await JobService.Sign(Job.Id, file.Name, new FileInfo(file.Path).Length);
            await Navigation.PopAsync();
            MessagingCenter.Send(this, "JobSigned", Job);
        }
    }
}
