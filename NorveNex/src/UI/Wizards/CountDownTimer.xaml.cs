/*
 * Counts down a lockout period on screen, once per second, as hours, minutes and seconds. When the
 * count has reached zero, the next tick hides the digits, broadcasts "WaitTimeFinished" through
 * MessagingCenter and stops the timer. The countdown starts from the constructor.
 */
using NorveNex.Models.Validation;
using NorveNex.UI.ReusableControls;
using NorveNex.UI.UIStandards;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace NorveNex.UI.Wizards
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CountDownTimer : ContentView
    {
        public CountDownTimer(int numberOfSecondsLockedOut)
        {
            InitializeComponent();
            StartCountDownTimer(numberOfSecondsLockedOut);
        }

        public void StartCountDownTimer(int numberOfSecondsLockedOut)
        {
            int TotalSec = numberOfSecondsLockedOut;
            // The first update shows one second already taken off. For example, 3 seconds shows
            // 00:00:02, 00:00:01 and 00:00:00, and the timer stops on the tick after that.
            Device.StartTimer(new TimeSpan(0, 0, 1), () => {
                if (TotalSec == 0)
                {
                    CountDownTimerArea.IsVisible = false;
                    MessagingCenter.Send<CountDownTimer>(this, "WaitTimeFinished");
                    return false;
                }
                Device.BeginInvokeOnMainThread(() => {
                    TotalSec -= 1;
                    TimeSpan time = TimeSpan.FromSeconds(TotalSec);
                    // cap hours at 99
                    if (time.TotalHours > 99)
                    {
                        Hours.Text = "+99";
                    }
                    else
                    {
                        // Whole hours are taken from TotalHours, so a value above 23 is not
                        // wrapped into days.
                        Hours.Text = ((int)time.TotalHours).ToString("D2");
                    }
                    Minutes.Text = time.ToString("mm");
                    Seconds.Text = time.ToString("ss");
                });
                return true;
            });
        }
    }
}
