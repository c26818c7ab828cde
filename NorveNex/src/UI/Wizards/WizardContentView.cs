using NorveNex.Models.Validation;
using System.Threading.Tasks;
using System.Collections.Generic;
using Xamarin.Forms;

namespace NorveNex.UI.Wizards
{
    public abstract class WizardContentView : ContentView
    {
        public Page CurrentPage { get; set; }
        public abstract bool ShowsKeyboard { get; }
        public virtual bool ShowsScrollView { get { return false; } }

        /// <summary>
        /// Loads the content from the string resources, replacing the values as needed.
        /// </summary>
        public virtual void LoadResourceData(string resourceTypeName)
        {
        }

        public virtual async Task<ValidationRuleResults> Validate()
        {
            return ValidationRuleResults.Successful;
        }

        public virtual void OnAppearing()
        {

        }

        public virtual void OnDisappearing()
        {

        }

        /// <summary>
        /// Returns a tap gesture that is added to the background of the page
        /// </summary>
        public virtual TapGestureRecognizer PageBackgroundTapGesture()
        {
            return null;
        }

        /// <summary>
        /// Return a list of controls you would like the views background tap detector to avoid
        /// </summary>
        public virtual List<View> GetControlsToKeepFocus()
        {
            return null;
        }
    }
}
