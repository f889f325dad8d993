/*
 * Downloads a PDF from a URL into one fixed file under the external cache directory, then hands it
 * to Android through a view intent; any failure shows a toast and returns false.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Android.Content;
using Android.Widget;
using GalroVex.Interface;
using Toast = Android.Widget.Toast;
using Uri = Android.Net.Uri;

namespace GalroVex.Android
{
	public class FileType : IFileType
	{
		public FileType()
		{
		}

		public async Task<bool> OpenPDF(string pdfUrl)
	    {
	        try
	        {
	            using WebClient webClient = new WebClient();
	            string filePath = Path.Combine(Xamarin.Forms.Forms.Context.ExternalCacheDir.AbsolutePath, "tempPDF.pdf");
	            // Removes the previous download first, because every call reuses the same file
	            // name.
	            File.Delete(filePath);
	            await webClient.DownloadFileTaskAsync(pdfUrl, filePath);
	            Uri path = Uri.FromFile(new Java.IO.File(filePath));
	            Intent intent = new Intent(Intent.ActionView);
	            intent.SetDataAndType(path, "application/pdf");
	            Xamarin.Forms.Forms.Context.StartActivity(intent);
	        }
	        catch (Exception)
	        {
	            // Shown for any exception, including a failed download, not only a missing viewer.
	            Toast.MakeText(Xamarin.Forms.Forms.Context, "No PDF Viewer available", ToastLength.Short).Show();
	            return false;
	        }
	        return true;
        }
    }
}
