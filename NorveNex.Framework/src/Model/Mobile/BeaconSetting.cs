/*
 * BeaconRegion names one beacon region by identifier, region Guid and integer major and minor
 * values. BeaconSetting lists those regions along with a notification interval in seconds.
 */
using System;
using System.Collections.Generic;

namespace NorveNex.Framework.Model.Mobile
{
    public class BeaconRegion
    {
        public string Identifier { get; set; }
        public Guid RegionID { get; set; }
        public Int32 Major { get; set; }
        public Int32 Minor { get; set; }
    }
    
    public class BeaconSetting
    {
        public List<BeaconRegion> BeaconRegions { get; set; }
        public int NotificationIntervalSeconds { get; set; }
    }
}
