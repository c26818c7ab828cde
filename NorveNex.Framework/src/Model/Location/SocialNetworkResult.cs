/*
 * One social network entry for a location, with its identifier, type, display text and link, keyed
 * by data exchange identifier.
 */
using System;

namespace NorveNex.Framework.Model.Location
{
    public class SocialNetworkResult
    {
        public Guid SocialNetworkID { get; set; }
        public Guid DataExchangeIdentifier { get; set; }
        public SocialNetworkType Type { get; set; }
        public String Text { get; set; }
        public String Link { get; set; }
    }
}
