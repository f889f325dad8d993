/*
 * Uploads a locally stored attachment file as multipart form data to a server-supplied
 * destination. On success, it stores the destination Url on the attachment in the local database.
 * The file stream stays open for the whole request. The destination's params go in as string
 * fields next to the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using PCLStorage;
using GalroVex.Core;
using GalroVex.Services.Interfaces;
using Newtonsoft.Json;
using GalroVex.Database;
using GalroVex.Models.Old;
using GalroVex.Models.Server;

namespace GalroVex.CloudServices
{
    public class ImagesSyncService
    {
        /// <summary>
        /// A single static client is shared by every upload.
        /// </summary>
        static readonly HttpClient client = new HttpClient();

        public class ImageRequest
        {
            public string MimeType { get; set; }

            public long Size { get; set; }
        }

        /// <summary>
        /// Callers await it, so an exception thrown before the try block reaches them.
        /// </summary>
        public static async Task UploadImage(AttachmentDto.UploadDestination destination, Attachment attachment)
        {
            var imageFile = await attachment.LocalUrl.GetFileFromLocal();

            // StreamContent reads this stream while the request is sent, so disposal must wait
            // until SendAsync has finished.
            using (var stream = await imageFile.OpenAsync(PCLStorage.FileAccess.Read))
            {
                Dictionary<string, List<string>> headers = new Dictionary<string, List<string>>();

                // Add the company header.
                var cmpService = IoC.Resolve<ICompanyService>();
                var currentCompany = await cmpService.GetCurrentCompanyAsync();
                headers.Add(Cloud.AuthorizationHttpClientHandler.CompanyHeader, new List<string> { currentCompany.Id.Value.ToString() });

                // Any verb string the destination gives, such as "PUT", is accepted as the request
                // method.
                var method = new HttpMethod(destination.Method);
                var httpRequestMessage = new HttpRequestMessage(method, destination.Url);

                // Params.
                var content = new MultipartFormDataContent();

                // Each param becomes a form field named by its key.
                foreach (var param in destination.Params)
                {
                    content.Add(new StringContent(param.Value), param.Key);
                }

                // File.
                content.Add(new StreamContent(stream), "file");

                httpRequestMessage.Content = content;

                // A failed send, a non-success status or a failed update is swallowed here. The
                // attachment keeps its old Url, and the caller's await completes normally.
                try
                {
                    // Only a successful reply records the destination Url as the attachment's
                    // address.
                    (await client.SendAsync(httpRequestMessage, HttpCompletionOption.ResponseContentRead)).EnsureSuccessStatusCode();
                    attachment.Url = destination.Url;
                    await DatabaseConnection.Instance.UpdateAsync(attachment);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
