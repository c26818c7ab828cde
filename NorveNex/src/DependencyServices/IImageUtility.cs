/*
 * Declares a service that resizes image bytes to fit maximum dimensions in a chosen format.
 */
using NorveNex.Models.Utility;
namespace NorveNex.DependencyServices
{
    public interface IImageUtility
    {
        byte[] ResizeImage(byte[] imageData, string filePath, int maxWidth, int maxHeight, ImageUtilities.ImageFormat format);
    }
}
