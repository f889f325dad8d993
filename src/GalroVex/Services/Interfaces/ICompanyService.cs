/*
 * Contract for asynchronously loading the current company and the user's permissions.
 */
namespace GalroVex.Services.Interfaces
{
    using System.Threading.Tasks;
    using GalroVex.Models.Old;

    public interface ICompanyService : IService
    {
        Task<Company> GetCurrentCompanyAsync();
        Task<UserPermission> GetUserPermissionsAsync();
    }
}
