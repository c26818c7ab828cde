/*
 * Contract for an object to report, through a given content checker, that it holds no explicit
 * content.
 */
namespace NorveNex.Models.Registration
{
    public interface ICheckExplicit
    {
        bool HasNoExplicitContent(IContentChecker checker);
    }
}
