/*
 * Contract that exposes the display's height and width as doubles.
 */
namespace GalroVex.Services.Interfaces
{
    public interface IDisplayService
    {
        double Height { get; }
        double Width { get; }
    }
}
