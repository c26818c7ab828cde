/*
 * Runs an onboarding sequence of slides loaded from an embedded JSON resource when the page is
 * constructed. Each slide is shown as a panel filling the lower half of a relative layout, with
 * animated transitions between slides. When the page appears, the first slide rises from below the
 * screen. MoveToNextSlide and MoveToPreviousSlide slide the current panel out and a neighbouring
 * slide in. After every change, TryDisplayFile pushes an OnboardingBackground page for the current
 * slide and removes the one before it, and Close clears those pages and hides the popup;
 * currentSlide and showingFile carry this state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using NorveNex.DependencyServices;
using NorveNex.UI.Utilities;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.ReusableControls.Onboarding
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnboardingController : ContentPage
    {
        /// <summary>
        /// The one slide attached to the layout between transitions, and the reference point for
        /// next and previous navigation.
        /// </summary>
        protected OnboardingSlide currentSlide;

        const string JSON_DIRECTORY = "slides.json";

        /// <summary>
        /// True from the first background push until Close. While true, pushes are not animated and
        /// the older background is removed.
        /// </summary>
        bool showingFile;
        bool closedClicked;

        public List<OnboardingSlide> Slides { get; set; }

        public OnboardingController()
        {
            InitializeComponent();
            Slides = new List<OnboardingSlide>();
            ReadJson();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // With no slides, nothing is laid out and no background page is pushed.
            if (Slides.Count == 0)
            {
                return;
            }

            // A single slide is marked as both first and ending. Every slide gets its index for
            // the dots and this page as its ParentController.
            for (var i = 0; i < Slides.Count; i++)
            {
                if (i == 0)
                {
                    Slides[i].IsFirstSlide = true;
                }
                if (i == Slides.Count - 1)
                {
                    Slides[i].IsEndingSlide = true;
                }

                Slides[i].ParentController = this;
                Slides[i].UpdateSlideDots(i);
            }

            currentSlide = Slides.First();
           
            // The y constraint equals the parent height, so the slide starts just below the
            // visible area, full width and half height.
            layout.Children.Add(currentSlide,
                                null,
                                Constraint.RelativeToParent(p => p.Height),
                                Constraint.RelativeToParent(p => p.Width),
                                Constraint.RelativeToParent(p => p.Height / 2));
            currentSlide.RepositionElements();

            //Adding currentSlide twice to make it load properly on iOS
            if (Device.RuntimePlatform == Device.iOS)
            {
                layout.Children.Remove(currentSlide);
                layout.Children.Add(currentSlide,
                                    null,
                                    Constraint.RelativeToParent(p => p.Height),
                                    Constraint.RelativeToParent(p => p.Width),
                                    Constraint.RelativeToParent(p => p.Height / 2));
            }

            await Task.Delay(10);
            // Moving up by its own height lands the slide in the lower half. For example, with a
            // parent 800 tall the slide is 400 tall, starts at y 800 and ends at 400.
            await currentSlide.TranslateTo(currentSlide.X, -currentSlide.Height, 250, Easing.CubicInOut);

            // The translation is swapped for a real position: TranslationY goes back to 0 and y
            // becomes half the parent height, so the slide stays where the animation left it.
            layout.Children.Remove(currentSlide);
            currentSlide.TranslationY = 0;
            layout.Children.Add(currentSlide,
                                null,
                                Constraint.RelativeToParent(p => p.Height - p.Height / 2),
                                Constraint.RelativeToParent(p => p.Width),
                                Constraint.RelativeToParent(p => p.Height / 2));
            currentSlide.RepositionElements();

            TryDisplayFile();
        }

        public async void MoveToNextSlide()
        {
            // On the last slide the call does nothing.
            if (currentSlide == Slides.Last())
            {
                return;
            }

            var index = Slides.IndexOf(currentSlide);
            var nextSlide = Slides[index + 1];

            // Navigation on both slides stays off while they animate.
            currentSlide.NavEnabled = false;
            nextSlide.NavEnabled = false;

            // The incoming slide is placed one full width to the right, in the lower half.
            layout.Children.Add(nextSlide,
                                Constraint.RelativeToParent(p => p.Width),
                                Constraint.RelativeToParent(p => p.Height - p.Height / 2),
                                Constraint.RelativeToParent(p => p.Width),
                                Constraint.RelativeToParent(p => p.Height / 2));
            nextSlide.RepositionElements();

          //Adding nextSlide twice to make it load properly on iOS
          if (Device.RuntimePlatform == Device.iOS)
            {
                layout.Children.Remove(nextSlide);
                layout.Children.Add(nextSlide,
                                    Constraint.RelativeToParent(p => p.Width),
                                    Constraint.RelativeToParent(p => p.Height - p.Height / 2),
                                    Constraint.RelativeToParent(p => p.Width),
                                    Constraint.RelativeToParent(p => p.Height / 2));
            }

            await Task.Delay(10);
            // Both calls target the same absolute TranslationX of minus one width. The incoming
            // slide, laid out at x equal to the width, therefore comes to rest at the left edge.
            // WhenAll waits for both 250 ms animations.
            await Task.WhenAll(currentSlide.TranslateTo(-currentSlide.Width, 0, 250, Easing.CubicInOut),
                               nextSlide.TranslateTo(-nextSlide.Width, 0, 250, Easing.CubicInOut));

            // The outgoing slide leaves the layout but stays in Slides, so it can be added again
            // later.
            layout.Children.Remove(currentSlide);
            currentSlide = nextSlide;

            // Reset nav state
            currentSlide.NavEnabled = true;
            // nextSlide is now the same object as currentSlide, so only the incoming slide is
            // re-enabled. The outgoing one keeps NavEnabled false until it is shown again.
            nextSlide.NavEnabled = true;

            TryDisplayFile();
        }

        public async void MoveToPreviousSlide()
        {
            // On the first slide the call does nothing.
            if (currentSlide == Slides.First())
            {
                return;
            }

            var index = Slides.IndexOf(currentSlide);
            var prevSlide = Slides[index - 1];

            currentSlide.NavEnabled = false;
            prevSlide.NavEnabled = false;

            // The incoming slide starts one width to the left, mirroring MoveToNextSlide.
            layout.Children.Add(prevSlide,
                                Constraint.RelativeToParent(p => -p.Width),
                                Constraint.RelativeToParent(p => p.Height - p.Height / 2),
                                Constraint.RelativeToParent(p => p.Width),
                                Constraint.RelativeToParent(p => p.Height / 2));
            prevSlide.RepositionElements();

           //Adding prevSlide twice to make it load properly on iOS
           if (Device.RuntimePlatform == Device.iOS)
            {
                layout.Children.Remove(prevSlide);
                layout.Children.Add(prevSlide,
                                    Constraint.RelativeToParent(p => -p.Width),
                                    Constraint.RelativeToParent(p => p.Height - p.Height / 2),
                                    Constraint.RelativeToParent(p => p.Width),
                                    Constraint.RelativeToParent(p => p.Height / 2));
            }

            await Task.Delay(10);
            // Both slides animate to a TranslationX of plus one width, so the slide laid out at
            // minus one width ends at the left edge.
            await Task.WhenAll(currentSlide.TranslateTo(currentSlide.Width, 0, 250, Easing.CubicInOut),
                               prevSlide.TranslateTo(prevSlide.Width, 0, 250, Easing.CubicInOut));

            layout.Children.Remove(currentSlide);
            currentSlide = prevSlide;

            // Reset nav state
            currentSlide.NavEnabled = true;
            prevSlide.NavEnabled = true;

            TryDisplayFile();
        }

        /// <summary>
        /// Read JSON Directory with slide information
        /// </summary>
        void ReadJson()
        {
            // The resource name is the assembly name plus the folder path. If no embedded resource
            // matches, GetManifestResourceStream returns null and the StreamReader constructor
            // throws.
            var assembly = GetType().GetTypeInfo().Assembly;
            // Might have build errors if Class directory is not exact so ------->
            using (var stream = new System.IO.StreamReader(assembly.GetManifestResourceStream(assembly.GetName().Name + @".UI.ReusableControls.Onboarding.slides.json")))
            {
                var json = stream.ReadToEnd();
                // The deserialized list replaces the empty list set in the constructor.
                Slides = JsonConvert.DeserializeObject<List<OnboardingSlide>>(json);
            }
        }


        async void TryDisplayFile()
        {
            var background = new OnboardingBackground(currentSlide);
            var mainPage = Application.Current.MainPage;
            // The push is animated only when no background is already showing, so later
            // replacements appear without a transition.
            await mainPage.Navigation.PushAsync(background, !showingFile);

            if (showingFile)
            {
                //Remove the previously pushed page after the new push
                var pageToRemove = mainPage.Navigation.NavigationStack[mainPage.Navigation.NavigationStack.Count - 2];
                mainPage.Navigation.RemovePage(pageToRemove);

            }

            showingFile = true;
        }

        public async Task Close()
        {
            // closedClicked stops a second call from running the removal again while the first is
            // still awaiting.
            if (showingFile && !closedClicked)
            {
                closedClicked = true;
                await ContentPageUtilities.RemoveAllPagesOfType(typeof(OnboardingBackground));
                DependencyService.Get<IOnboarding>().HideOnboardingPopup();
                // Resetting showingFile makes the next TryDisplayFile animate its push and skip
                // the removal step.
                showingFile = false;
                closedClicked = false;
            }
        }
    }
}
