/*
 * Handles a cloud response for an added photo. The JSON is read into a NoteDTO, and its id and its
 * attachment's id and URL are copied into a NoteDto. That NoteDto is broadcast through
 * MessagingCenter, while the signature handler ignores its response.
 */
using Newtonsoft.Json;
using GalroVex.Cloud;
using GalroVex.Cloud.DTO;
using GalroVex.Models.Server;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GalroVex.Services
{
    public class AddPhotoResponseService : IGalroVexCloudResponse
    {
        public AddPhotoResponseService() { }

        public async Task AddSignatureAsync(string response)
        {
        }

        public async Task AddPhotoAsync(string response)
        {
            var noteDto = JsonConvert.DeserializeObject<NoteDTO>(response);
            var actualNote = new NoteDto()
            {
                Id = noteDto.ID,
                Attachment = new AttachmentDto()
                {
                    ID = noteDto.Attachment.ID,
                    Url = noteDto.Attachment.URL
                }
            };

            // Subscribers receive this only if they listen for "UpdatePhoto" with
            // AddPhotoResponseService as the sender type.
            MessagingCenter.Send(this, "UpdatePhoto", actualNote);
        }
    }
}
