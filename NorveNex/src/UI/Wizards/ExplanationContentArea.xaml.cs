/*
 * Wizard step view that shows HTML text with an optional image. Text comes either from a dynamic
 * string given to the constructor or from resource strings named after the step, with token
 * replacements applied. On Samsung devices, CreateContentText strips outer font tags before the
 * text reaches the label. LoadResourceData also fills the image and background from resources and
 * hides the image row when neither is set.
 */
using NorveNex.UI.Utilities;
using NorveNex.UI.UIStandards;
using System.Collections.Generic;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.Web;
using NorveNex.Models.Validation;

namespace NorveNex.UI.Wizards
{
	public partial class ExplanationContentArea : WizardContentView
    {
		public string ContentText
		{ 
			get
			{
				// Returns the stored HTML, which can differ from what was assigned (Samsung
				// stripping) and is null after blank input.
				return ECALabel.HtmlText;
			}
			set
			{
                ECALabel.HtmlText = CreateContentText(value);
            }
		} 

        public ImageSource Image
        {
            get
            {
                return explanationImage.ImageSource;
            }
            set
            {
                explanationImage.ImageSource = value;
            }
        }

        public ImageSource BackgroundImage
        {
            get
            {
                return explanationImage.BackgroundImageSource;
            }
            set
            {
                explanationImage.BackgroundImageSource = value;
            }
        }

        public override bool ShowsKeyboard => false;
        public bool IgnoreSamsungFormatting { get; set; } = false;

        private Dictionary<string, string> TokenReplacements { get; set; }
        private bool UseDynamicContentText { get; set; }

        public bool ImageVisible
        {
            get
            {
                return explanationImage.IsVisible;
            }
            set
            {
                explanationImage.IsVisible = value;
                // Hiding the image also collapses its row to zero height, and showing it restores
                // the standard image height.
                imageRowDefinition.Height = value ? new GridLength(DimensionConstants.InformationImageHeight.Value) : new GridLength(0);
            }
        }

        /// <summary>
        /// The default tuple is (null, false), so text is taken from it only when the flag is true
        /// and the content is not empty.
        /// </summary>
        public ExplanationContentArea(Dictionary<string, string> tokenReplacements = null, (string content, bool useDynamicContentText) dynamicTextTuple = default, Style style = null) {
            InitializeComponent();

            TokenReplacements = tokenReplacements;

            if (style != null)
            {
                ECALabel.Style = style;
            }

            if (dynamicTextTuple.useDynamicContentText && !string.IsNullOrEmpty(dynamicTextTuple.content))
            {
                ContentText = dynamicTextTuple.content;
                // Once this is set, LoadResourceData keeps the dynamic text instead of overwriting
                // it with resource text.
                UseDynamicContentText = true;
            }
        }

        /// <summary>
        /// Creates the formatted string necessary for the Explanation Content text
        /// </summary>
        private string CreateContentText(string innerText)
        {
            // Blank input gives null, which clears the label.
            if (string.IsNullOrWhiteSpace(innerText))
            {
                return null;
            }

            if (DeviceInfo.Manufacturer != null && DeviceInfo.Manufacturer.ToLower() == "samsung")
            {
                innerText = FormatAppResourceStringForSamsung(innerText);
            }

            return innerText;
        }

        /// <summary>
        /// Loads information about the ContentArea based on some resourceTypeName key
        /// </summary>
        public override void LoadResourceData(string resourceTypeName)
        {
            base.LoadResourceData(resourceTypeName);

            ResourceManager rm = AppResources.ResourceManager;
            if (string.IsNullOrWhiteSpace(resourceTypeName) == false)
            {
                // Keys are the step name plus a suffix; a step named Intro reads
                // Intro_ContentText.
                string contentText = rm.GetString(resourceTypeName + "_ContentText");

                if (TokenReplacements != null && TokenReplacements.Keys.Count > 0)
                {
                    foreach (var keyValue in TokenReplacements)
                    {
                        // Each key is replaced everywhere it occurs, in dictionary order: {count}
                        // mapped to 3 turns "Take {count} doses" into "Take 3 doses".
                        contentText = contentText.Replace(keyValue.Key, keyValue.Value);
                    }
                }


                // The raw resource is checked for blankness, and dynamic text takes priority over
                // it.
                if (!string.IsNullOrWhiteSpace(rm.GetString(resourceTypeName + "_ContentText")) && !UseDynamicContentText)
                {
                    ContentText = contentText;
                }

                if (!string.IsNullOrWhiteSpace(rm.GetString(resourceTypeName + "_ImageSource")))
                {
                    // The string converts implicitly to an ImageSource.
                    Image = rm.GetString(resourceTypeName + "_ImageSource");
                }

                if (!string.IsNullOrWhiteSpace(rm.GetString(resourceTypeName + "_BackgroundImageSource")))
                {
                    BackgroundImage = rm.GetString(resourceTypeName + "_BackgroundImageSource");
                }

                // This only hides the image; nothing here shows it again.
                if (Image == null && BackgroundImage == null)
                {
                    ImageVisible = false;
                }
            }
        }

        /// <summary>
        /// Removes the outer font tags from the content text on Samsung devices.
        /// </summary>
        private string FormatAppResourceStringForSamsung(string innerText)
        {
            if (string.IsNullOrEmpty(innerText))
            {
                return null;
            }

            // Returns the text unchanged when IgnoreSamsungFormatting is set or "font" appears
            // nowhere.
            if (innerText.Contains("font") && !IgnoreSamsungFormatting)
            {
                // The leading tag is dropped only when the text starts with "<font": "<font
                // color='x'>Hi</font>" becomes "Hi</font>".
                if (innerText.IndexOf("font") == 1 && innerText.IndexOf("<") == 0 && innerText.IndexOf(">") > 0)
                {
                    innerText = innerText.Remove(innerText.IndexOf("<"), (innerText.IndexOf(">") - innerText.IndexOf("<") + 1));
                }
                // Everything from the last "<" to the end is removed if it mentions font, so
                // "Hi</font>" becomes "Hi".
                if (innerText.LastIndexOf("<") >= 0 && innerText.Substring(innerText.LastIndexOf("<")).Contains("font"))
                {
                    innerText = innerText.Remove(innerText.LastIndexOf("<"), innerText.Length - innerText.LastIndexOf("<"));
                }
            }

            return innerText;
        }
    }
}
