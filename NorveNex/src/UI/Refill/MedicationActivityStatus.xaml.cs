/*
 * Shows a modal page with caller-supplied title and message text, and closes it when okay is
 * clicked.
 */
using System;
using Xamarin.Forms;

namespace NorveNex.UI.Refill
{
    public partial class MedicationActivityStatus : ContentPage
    {
        public MedicationActivityStatus(string titleText, string contentText)
        {
            // Must run first, since it creates the XAML elements PageTitle and ContentText.
            InitializeComponent();
            PageTitle.Text = titleText;
            ContentText.Text = contentText;
        }

        void OkayButton_Clicked(object sender, EventArgs e)
        {
            // Pops the topmost modal page without awaiting it.
            App.Current.MainPage.Navigation.PopModalAsync();
        }
    }
}
