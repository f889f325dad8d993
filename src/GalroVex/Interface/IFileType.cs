using System.Threading.Tasks;

namespace GalroVex.Interface
{
    /// <summary>
    /// Opens files that the platform shows with another app.
    /// </summary>
    public interface IFileType
    {
        Task<bool> OpenPDF(string pdfUrl);
    }
}
