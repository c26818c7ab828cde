/*
 * A ListView whose parameterless constructor picks RecycleElement caching on Android and
 * RetainElement on every other platform.
 */
using Xamarin.Forms;

namespace NorveNex.UI.ReusableControls

{
    public class EVVORIOListViewSelectionModeFixed : ListView
    {
        public EVVORIOListViewSelectionModeFixed() : base(EVVORIOListViewSelectionModeFixed.GetCachingStrategy())
        {
        }

        public EVVORIOListViewSelectionModeFixed(ListViewCachingStrategy cachingStrategy) : base(cachingStrategy)
        {
        }

        /// <summary>
        /// Runs before the base constructor, since the strategy is passed into base(...).
        /// </summary>
        private static ListViewCachingStrategy GetCachingStrategy()
        {
            if (Device.RuntimePlatform == Device.Android)
                return ListViewCachingStrategy.RecycleElement;
            else
                return ListViewCachingStrategy.RetainElement;
        }
    }
}
