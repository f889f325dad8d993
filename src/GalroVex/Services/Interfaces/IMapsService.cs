using Xamarin.Forms.Maps;

namespace GalroVex.Services.Interfaces
{
    /// <summary>
    /// Defines the interface for the platform specific manipulation of the maps service.
    /// </summary>
    public interface IMapsService
    {
        /// <summary>
        /// Navigates to the specified position using the native maps service.
        /// </summary>
        /// <param name="position">The position to navigate to.</param>
        void NavigateTo(Position position);
    }
}
