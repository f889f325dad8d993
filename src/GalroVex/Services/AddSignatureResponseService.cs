/*
 * Turns a cloud JSON response describing a signature attachment into an attachment object and
 * broadcasts it through MessagingCenter. A single shared instance is handed out through Instance,
 * and AddSignatureAsync passes the data from the cloud DTO to a local DTO, then to ToAttachment
 * for the current company, then to subscribers.
 */
using Newtonsoft.Json;
using GalroVex.Cloud;
using GalroVex.Core;
using GalroVex.Models.Old;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using GalroVex.Models.Server;

namespace GalroVex.Services
{
    public class AddSignatureResponseService :IGalroVexCloudResponse
    {
        private static AddSignatureResponseService _instance;
        [JsonConstructor]
        private AddSignatureResponseService()
        {
            
        }

        public static AddSignatureResponseService Instance
        {
            get
            {
                // The instance is created on first access and reused afterwards.
                if (_instance == null)
                {
                    _instance = new AddSignatureResponseService();
                }
                return _instance;
            }
        }

        

        public async Task AddSignatureAsync(string response)
        {
            try
            {
                // A JSON null response deserializes to null, so the property reads below would
                // throw.
                var attachment = JsonConvert.DeserializeObject<GalroVex.Cloud.DTO.AttachmentDTO>(response);
                var attach = new AttachmentDto()
                {
                    ID =attachment.ID,
                    JobID=attachment.JobID,
                    MimeType=attachment.MimeType,
                    Uploaded=true,
                    Url=attachment.URL
                };
                // The conversion depends on Settings.CurrentCompany being set before this call.
                var sig = await attach.ToAttachment(Settings.CurrentCompany);
                // Only subscribers registered for "UpdateSignature" with this sender type receive
                // sig.
                MessagingCenter.Send(this, "UpdateSignature", sig);
            }
            catch (Exception)
            {

                // A bare throw rethrows with the original stack trace intact.
                throw;
            }
        }

        public async Task AddPhotoAsync(string response)
        {
            try
            {



            }
            catch (Exception)
            {

                throw;
            }
        }
    }
}
