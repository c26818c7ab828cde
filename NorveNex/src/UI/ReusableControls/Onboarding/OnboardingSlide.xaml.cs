using Microsoft.AppCenter.Crashes;
using NorveNex.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using NorveNex.UI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.IO;
using NorveNex.UI.ReusableControls;
using ImageButton = Xamarin.Forms.ImageButton;

namespace NorveNex.UI.ReusableControls.Onboarding
{
    /// <summary>
    /// OnboardingSlide is a single slide of an Onboarding experience. Is intended to be a sub-view of the
    /// OnboardingController.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnboardingSlide : ContentView
    {
        // Skip button of type ImageButton when present
        private ImageButton skipBtn;

        // The text of the onboarding slide
        public string Text
        {
            set { body.HtmlText = value; }
        }

        /// <summary>
        /// Icon image shown at the top of the slide.
        /// </summary>
        public string Icon
        {
            set { headerImage.Source = value; }
        }

        // The background color of the page
        public string Color
        {
            set { frame.BackgroundColor = Xamarin.Forms.Color.FromHex(value); }
        }

        /// <summary>
        /// Background gradient start and end color respectively 
        /// </summary>
        public string StartColor
        {
            set { frame.StartColor = Xamarin.Forms.Color.FromHex(value); }
        }
        public string EndColor
        {
            set { frame.EndColor = Xamarin.Forms.Color.FromHex(value); }
        }

        // File name
        public string File { get; set; }

        // File type
        public SlideFileType FileType { get; set; }

        // IF the slide is skippable
        public bool Skippable
        {
            set { if (value) AddSkipButton(); }
        }

        // If the slide should display disable/enable functionality
        public bool IsPermissionSlide
        {
            set
            {
                disable.IsVisible = value;
                enable.IsVisible = value;
            }
        }

        // If the slide is the last in the slides chain
        public bool IsEndingSlide
        {
            set
            {
                if (value)
                {
                    next.GestureRecognizers.Clear();
                    var tgr = new TapGestureRecognizer
                    {
                        NumberOfTapsRequired = 1
                    };
                    tgr.Tapped += OnDoneTappedAsync;
                    next.GestureRecognizers.Add(tgr);
                }
            }
        }
    
        // If the slide is the first in the slides chain
        public bool IsFirstSlide
        {
            set { back.Opacity = 0; }
        }

        public OnboardingController ParentController { get; set; }

        public Action EnableAction { get; set; }

        public Action DisableAction { get; set; }

        public bool NavEnabled { get; set; } = true;

        public OnboardingSlide()
        {
            InitializeComponent();
        }

        public void UpdateSlideDots(int position)
        {
            if (ParentController == null)
            {
                return;
            }
            for (int i = 0; i < ParentController.Slides.Count; i++)
            {
                Thickness margin = new Thickness(0, 0, 0, 0);
                // add left padding dot if first
                if (i == 0)
                {
                    margin = new Thickness(100, 0, 0, 0);
                }
                // add right padding dot if last                
                else if (i == ParentController.Slides.Count - 1)
                {
                    margin = new Thickness(0, 0, 100, 0);
                }
                dots.Children.Add(new Image
                {
                    Source = i == position ? "blue_circle" : "default_Dot",
                    WidthRequest = 8,
                    HeightRequest = 8,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = margin
                });
            }
        }

        /// <summary>
        /// Recompute the position of the relative layout element footer of the slide
        /// </summary>
        public void RepositionElements()
        {
            double footerHeight = footer.Height;
            layout.Children.Remove(footer);
            layout.Children.Add(footer,
                yConstraint: Constraint.RelativeToView(
                frame, (p, f) =>
                {
                    return f.Height - footerHeight;
                }),
                widthConstraint: Constraint.RelativeToView(
                frame, (p, f) =>
                {
                    return f.Width;
                }));

            if (skipBtn != null)
            {
                // Doesn't work without re-adding it.
                layout.Children.Remove(skipBtn);AddSkipButton();
            }
        }

        private void AddSkipButton()
        {
            skipBtn = new ImageButton
            {
                Source = "sl_skipbutton",
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                BorderColor = Xamarin.Forms.Color.Transparent
            };
            layout.Children.Add(
                skipBtn,
                null,
                null,
                null,
                Constraint.RelativeToParent(p => 25));

            var btn = skipBtn;

            var leftPadding = 10;
            layout.Children.Remove(skipBtn);
            layout.Children.Add(
                skipBtn,
                Constraint.RelativeToParent(
                p => {
                    return p.Width - btn.Measure(p.Width, 25).Request.Width - leftPadding;
                }),
                Constraint.RelativeToParent( p => {return p.Y + 10;}),
                null,
                Constraint.RelativeToParent(p => 25));
            (layout.Children.Last() as ImageButton).Pressed += OnSkipTapped;
    }

        protected void OnLeftArrowTapped(object sender, EventArgs args)
        {
            if (!NavEnabled) return;
            ParentController.MoveToPreviousSlide();
        }

        protected void OnRightArrowTapped(object sender, EventArgs args)
        {
            if (!NavEnabled) return;
            ParentController.MoveToNextSlide();
        }

        private void Disable_Pressed(object sender, EventArgs e)
        {
            DisableAction?.Invoke();
        }

        private void Enable_Pressed(object sender, EventArgs e)
        {
            EnableAction?.Invoke();
        }

        // Onboarding is exited when Skip is tapped or the Slide is the last one and the Done button is tapped
        private async void OnDoneTappedAsync(object sender, EventArgs e)
        {
            await ParentController.Close();
        }
        private async void OnSkipTapped(object sender, EventArgs e)
        {
            await ParentController.Close();
        }
    }
}
