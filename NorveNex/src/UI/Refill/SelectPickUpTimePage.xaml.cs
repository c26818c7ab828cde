/*
 * Shows one rounded button for each pickup time option in the given conveyance response, ordered
 * by SortOrder. A tap reports that option's TimeOptionType through the caller's callback.
 * InitializeComponent runs first so ButtonList exists when PopulateUI adds the buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorveNex.Models.Refill;
using NorveNex.UI.ReusableControls;
using NorveNex.UI.Wizards;
using NorveNex.Framework.Model.Refill;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.Refill
{
    public partial class SelectPickUpTimePage : EVVORIOThemedContentPage
    {
        readonly Action<PickupTimeType> PickUpButtonAction;
        /// <summary>
        /// The caller's response replaces this default instance in the constructor.
        /// </summary>
        public ConveyanceOptionsResponse ScriptPickupOptions = new ConveyanceOptionsResponse();

        public SelectPickUpTimePage(ConveyanceOptionsResponse scriptPickupOptions, Action<PickupTimeType> pickUpButtonAction)
        {
            InitializeComponent();
            ScriptPickupOptions = scriptPickupOptions;
            PickUpButtonAction = pickUpButtonAction;

            PopulateUI();
        }

        void PopulateUI()
        {
            List<AvailablePickupTimeOptions> sortedPickupTimeOptions = ScriptPickupOptions.PickupTimeOptions.OrderBy(p=>p.SortOrder).ToList();
            List<EVVORIORoundedButton> buttons = new List<EVVORIORoundedButton> ();
            foreach (var pickUpTimeOption in sortedPickupTimeOptions) {
                // A foreach loop variable is fresh on each pass, so each lambda reports its own
                // option.
                buttons.Add (new EVVORIORoundedButton(pickUpTimeOption.Label, () => { PickUpTimeClicked(pickUpTimeOption); }));
            }
            ButtonList.AddButtons(buttons);
        }

        void PickUpTimeClicked(AvailablePickupTimeOptions selectedPickUpTime)
        {
            PickUpButtonAction.Invoke(selectedPickUpTime.TimeOptionType);
        }
    }
}
