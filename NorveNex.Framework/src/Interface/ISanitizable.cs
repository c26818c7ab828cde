/*
 * Declares an interface with no members, so implementing it only marks a type.
 */
namespace NorveNex.Framework.Interface
{
    public interface ISanitizable
    {
    }
}
