/*
 * Tells the user that a newer version of the app is available, from the LatestVersionInfo that the
 * settings call stores. Update opens the store page; Skip, offered only when the version may be
 * ignored, goes on with the startup prompts. An ignorable version is shown once.
 */
using System;
using System.Linq;
using Serilog;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.UpdateVersion
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdateVersion : ContentPage
    {
        readonly LatestVersionInfo VersionInfo;
        readonly Action Completion;

        /// <summary>
        /// Shows the prompt when a newer version is available and has not been shown yet (a version that
        /// may not be ignored is shown every time); otherwise runs completion at once.
        /// </summary>
        public static async void ShowUpdateIfNeeded(Action completion)
        {
            var versionInfo = RealmManager.All<LatestVersionInfo>().FirstOrDefault();

            if (versionInfo == null || !versionInfo.IsVersionAvailable || (versionInfo.IgnoreAllowed && versionInfo.HasPromptedOnce))
            {
                completion();
                return;
            }

            RealmManager.Write(() => versionInfo.HasPromptedOnce = true);

            await Application.Current.MainPage.Navigation.PushAsync(new UpdateVersion(versionInfo, completion));
        }

        UpdateVersion(LatestVersionInfo versionInfo, Action completion)
        {
            InitializeComponent();

            VersionInfo = versionInfo;
            Completion = completion;

            BodyLabel.Text = versionInfo.HtmlBody;
            SkipButton.IsVisible = versionInfo.IgnoreAllowed;
        }

        async void UpdateClicked(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(VersionInfo.AppStoreUrl))
                return;

            try
            {
                await Launcher.OpenAsync(new Uri(VersionInfo.AppStoreUrl));
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to open the app store page {Url}", VersionInfo.AppStoreUrl);
            }
        }

        void SkipClicked(object sender, EventArgs e)
        {
            Completion();
        }

        // The page is left through its buttons, so that Skip goes on with the startup prompts.
        protected override bool OnBackButtonPressed() => true;
    }
}
