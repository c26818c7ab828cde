/*
 * A Xamarin.Forms map that holds a single pin and raises PinAdded whenever that pin is assigned.
 */
using System;
using Xamarin.Forms.Maps;

namespace NorveNex.UI.Messaging.PharmaInfo
{
    public class EVVORIOInfoMap : Map
    {
        public event EventHandler PinAdded;

        Pin infoPin;
        public Pin InfoPin
        {
            get
            {
                return infoPin;
            }
            set
            {
                infoPin = value;
                // Raised on every assignment, even null or the same pin; handlers must read
                // InfoPin themselves.
                PinAdded?.Invoke(this, EventArgs.Empty);
            }
        }

        public EVVORIOInfoMap()
        {
        }
    }
}
