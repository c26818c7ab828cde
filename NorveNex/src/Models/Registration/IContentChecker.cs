/*
 * Contract for checking public content; the overloads take strings, string arrays, ISanitizable
 * objects or ICheckExplicit lists, some also take extra filtered words, and each returns a bool.
 */
using NorveNex.Framework.Interface;
using System.Collections.Generic;

namespace NorveNex.Models.Registration
{
    public interface IContentChecker
    {
        bool ValidatePublicContent<T>(T sanitizableObject) where T : ISanitizable;
        /// <summary>
        /// Takes ICheckExplicit items, whose HasNoExplicitContent accepts a checker of this type.
        /// </summary>
        bool ValidatePublicContentList<T>(IEnumerable<T> target) where T : ICheckExplicit;
        /// <summary>
        /// By C# overload resolution, a call with one string binds to the string overload below,
        /// not to this params form.
        /// </summary>
        bool ValidatePublicContent(params string[] content);
        bool ValidatePublicContent(string content);
        bool ValidatePublicContent<T>(T sanitizableObject, IEnumerable<string> filteredWords) where T : ISanitizable;
        bool ValidatePublicContent(IEnumerable<string> filteredWords, params string[] content);
        bool ValidatePublicContent(string content, IEnumerable<string> filteredWords);
    }
}
