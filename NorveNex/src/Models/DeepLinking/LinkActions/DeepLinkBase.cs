/*
 * Parses a deep link URI once, at construction, into its action text, query parameters and action
 * type, which subclasses then read.
 */
using System;
using System.Collections.Specialized;

namespace NorveNex.Models.DeepLinking.LinkActions
{
    public class DeepLinkBase
    {
        /// <summary>
        /// Gets the deep link URI.
        /// </summary>
        /// <value>The deep link URI.</value>
        public Uri DeepLinkUri { get; }

        public string ActionText { get; }

        public NameValueCollection AllParameters { get; }

        public DeepLinkActionType ActionType { get; }

        public DeepLinkBase(Uri deepLinkUri)
        {
            DeepLinkUri = deepLinkUri;
            ActionText = DeepLinkUtilities.GetActionText(DeepLinkUri);
            AllParameters = DeepLinkUtilities.GetAllParameters(DeepLinkUri);
            // Needs ActionText set first; e.g. a path of /refills/ gives text refills/, which then
            // gives type Refill.
            ActionType = DeepLinkUtilities.GetActionType(ActionText);
        }
    }
}
