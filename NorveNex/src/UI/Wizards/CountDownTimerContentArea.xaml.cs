/*
 * Shows the lockout explanation page with a live countdown below its text. BaseWizardPage calls
 * LoadResourceData, which fills in the text and images from resources and then adds a
 * CountDownTimer. A "WaitTimeFinished" message switches the text to the wait-over wording and sets
 * WaitTimeElapsed.
 */
using NorveNex.UI.ReusableControls;
using NorveNex.UI.UIStandards;
using System;
using System.Collections.Generic;
using System.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.Wizards
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CountDownTimerContentArea : ExplanationContentArea
    {
        private Dictionary<string, string> TokenReplacements { get; set; } = null;
        /// <summary>
        /// Becomes true once a "WaitTimeFinished" message arrives, so callers can check whether the
        /// lockout has ended.
        /// </summary>
        public bool WaitTimeElapsed = false;
        private int UserUnlockedInXSeconds = 0;

        public CountDownTimerContentArea(int unlockInXSeconds) : base(null)
        {
            InitializeComponent();
            UserUnlockedInXSeconds = unlockInXSeconds;
        }
        /// <summary>
        /// The replacement map is stored after the base constructor runs, and it is read later, in
        /// LoadResourceData.
        /// </summary>
        public CountDownTimerContentArea(int unlockInXSeconds, Dictionary<string, string> tokenReplacements) : this(unlockInXSeconds) {
            TokenReplacements = tokenReplacements;
        }

        public override void LoadResourceData(string resourceTypeName)
        {
            base.LoadResourceData(resourceTypeName);
            var resourceManager = AppResources.ResourceManager;
            if (!string.IsNullOrWhiteSpace(resourceTypeName))
            {
                string contentText = resourceManager.GetString(resourceTypeName + "_ContentText");
                // Only the key "DisplayErrorMessage" is acted on. Its value takes the place of the
                // whole resource text, because the text is replaced with itself as the search
                // string. Other keys are ignored.
                if (TokenReplacements != null && TokenReplacements.Keys.Count > 0)
                {
                    foreach (var t in TokenReplacements)
                    {
                        switch (t.Key)
                        {
                            case "DisplayErrorMessage":
                                {
                                    contentText = contentText.Replace(contentText, t.Value);
                                    break;
                                }
                            default:
                                break;
                        }
                    }
                }

                // The text is only applied when the resource key exists, so a replacement alone
                // does not set ContentText.
                if (!string.IsNullOrWhiteSpace(resourceManager.GetString(resourceTypeName + "_ContentText")))
                {
                    ContentText = contentText;
                }
                if (!string.IsNullOrWhiteSpace(resourceManager.GetString(resourceTypeName + "_ImageSource")))
                {
                    // The string converts to an ImageSource through Xamarin.Forms' implicit
                    // conversion from a file name or URI.
                    Image = (ImageSource)resourceManager.GetString(resourceTypeName + "_ImageSource");
                }
                if (!string.IsNullOrWhiteSpace(resourceManager.GetString(resourceTypeName + "_BackgroundImageSource")))
                {
                    BackgroundImage = (ImageSource)resourceManager.GetString(resourceTypeName + "_BackgroundImageSource");
                }
                // The image is hidden unless both the image and the background image are set.
                if (Image == null || BackgroundImage == null)
                {
                    ImageVisible = false;
                }

                // Runs only when a resource prefix is given, so without one no timer is shown.
                SetUpCountDownTimer(UserUnlockedInXSeconds);
            }
        }

        private void SetUpCountDownTimer(int unlockInXSeconds)
        {
            ResourceManager resourceManager = AppResources.ResourceManager;
            // A negative number of seconds shows the fixed error text and adds no timer.
            if (unlockInXSeconds < 0)
            {
                string contentTextWaitOver = resourceManager.GetString("InformationMismatchTimeoutPage_ContentText_Error");
                ContentText = contentTextWaitOver;
            }
            else
            {
                CountDownTimer singleObject = new CountDownTimer(unlockInXSeconds);
                bottomRowStackLayout.Children.Add(singleObject);
                // The subscription accepts the message from any CountDownTimer sender, not only
                // the one just created.
                MessagingCenter.Subscribe<CountDownTimer>(this, "WaitTimeFinished", (sender) =>
                {
                    string contentTextWaitOver = resourceManager.GetString("InformationMismatchTimeoutPage_ContentText_WaitOver");
                    if (!string.IsNullOrWhiteSpace(contentTextWaitOver))
                    {
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            // On Android the font size inside the text is raised from 1.1em to
                            // 1.3em, and IgnoreSamsungFormatting is set before the text is
                            // applied.
                            contentTextWaitOver = contentTextWaitOver.Replace("\"1.1em\"", "\"1.3em\"");
                            IgnoreSamsungFormatting = true;
                        }
                        ContentText = contentTextWaitOver;
                    }
                    this.WaitTimeElapsed = true;
                });
            }
        }
    }
}
