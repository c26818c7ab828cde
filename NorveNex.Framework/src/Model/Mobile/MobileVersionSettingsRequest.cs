/*
 * Request for mobile version settings, carrying an optional data exchange identifier, a phone
 * number and a version check model.
 */
using System;
namespace NorveNex.Framework.Model.Mobile
{
    public class MobileVersionSettingsRequest
    {
        public Guid? DataExchangeIdentifier { get; set; }
        public string PhoneNumber { get; set; }
        public VersionCheckBindingModelV2 VersionCheckModel { get; set; }
    }
}
