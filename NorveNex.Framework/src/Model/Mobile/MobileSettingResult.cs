/*
 * Mobile app settings that extend the version and beacon data of MobileSettingsBase with portal
 * links, a primary pharmacy, additional pharmacies, an optional image and an optional prompt
 * interval.
 */
using NorveNex.Framework.Model.General;
using NorveNex.Framework.Model.Location;
using System;
using System.Collections.Generic;

namespace NorveNex.Framework.Model.Mobile
{
    public class MobileSettingResult : MobileSettingsBase
    {
        public MobileSettingResult() : base() {}
        
        public Guid? GroupOwnerId { get; set; }
        public int? LocationImageID { get; set; }
        public PortalAccess PortalAccessUrls { get; set; }
        public Pharmacy PrimaryLocation { get; set; }
        public List<Pharmacy> AdditionalLocations { get; set; }
        public TimeSpan? PromptInterval { get; set; }
    }
}
