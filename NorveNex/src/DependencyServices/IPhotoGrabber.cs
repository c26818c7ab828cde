/*
 * Contract yielding an ImageInfo either by picking a photo or taking one.
 */
using System.IO;
using System.Threading.Tasks;
using NorveNex.Models;

namespace NorveNex.DependencyServices
{
    public interface IPhotoGrabber
    {
        Task<ImageInfo> PickPhotoAsync();
        Task<ImageInfo> TakePhotoAsync();
    }
}
