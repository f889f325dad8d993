namespace GalroVex.Services.Interfaces
{
    /// <summary>
    /// Marks the app's services.
    /// </summary>
    public interface IService
    {
    }
}
