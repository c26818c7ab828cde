using System.IO;
using System.Threading.Tasks;

namespace NorveNex.DependencyServices
{
    public interface IPhotoGrabber
    {
        Task<Stream> PickPhotoAsync();
        Task<Stream> TakePhotoAsync();
        byte[] CheckAndShrinkImage(byte[] imageBytes);
    }
}
