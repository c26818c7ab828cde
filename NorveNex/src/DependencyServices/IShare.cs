/*
 * Contract sharing a file by path and attachment ID, returning success.
 */
namespace NorveNex.DependencyServices
{
    public interface IShare
    {
        bool ShareFile(string filePath, string attachmentID);
    }
}
