/*
 * Shows three buttons, each of which pushes a legal document page of a different type onto the
 * navigation stack.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NorveNex.Models.GlobalID;
using NorveNex.UI.LegalDocumentUI;

namespace NorveNex.UI.LoginMain
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class LegalInformationOptions : NorveNex.UI.ReusableControls.EVVORIOThemedContentPage
	{
		public LegalInformationOptions ()
		{
			InitializeComponent ();
		}

		public async void TermsOfUseClicked(System.Object sender, System.EventArgs args)
		{

			// Only the terms-of-use page passes true as the last argument; exceptions from
			// PushAsync in these async void handlers are not returned to the caller.
			await this.Navigation.PushAsync(LegalDocumentModal.Create(LegalDocumentType.TermsOfUse, false, null, null, true));
		}

		public async void PrivacyPolicyClicked(System.Object sender, System.EventArgs args)
		{

			await this.Navigation.PushAsync(LegalDocumentModal.Create(LegalDocumentType.PrivacyPolicy, false, null, null, false));
		}

		public async void CopyrightClicked(System.Object sender, System.EventArgs args)
		{

			await this.Navigation.PushAsync(LegalDocumentModal.Create(LegalDocumentType.Copyright, false, null, null, false));
		}
	}
}
