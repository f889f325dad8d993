/*
 * Declares two async methods, AddSignatureAsync and AddPhotoAsync, each taking a string like
 * IGalroVexCloud's same-named calls return.
 */
using System.Threading.Tasks;

namespace GalroVex.Cloud
{
    public interface IGalroVexCloudResponse
    {
        Task AddSignatureAsync(string response);
        Task AddPhotoAsync(string response);
    }
}
