/*
 * Contract turning a secure flag on or off with a bool.
 */
namespace NorveNex.DependencyServices
{
    public interface ISecureFlag
    {
        void SetSecureFlag(bool flag);
    }
}
