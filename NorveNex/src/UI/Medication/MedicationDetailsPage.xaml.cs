/*
 * Shows one medication's details: the name, the imprint description, the pill side markings, a
 * list of detail rows, a cached or downloaded image and an optional video link. The constructor
 * fills the labels through PopulateUI, stores the medication and the return-button flag, and sets
 * up the bottom button. It then starts SetMedicationImage without awaiting it, so the image
 * appears after the page is built. That method shows the encrypted cached image first, then
 * replaces it and re-caches it when the server returns different bytes. The bottom button either
 * pops back or opens reminder creation with this medication pre-selected.
 */
using NorveNex.Models.Medication;
using NorveNex.Models.Patients;
using NorveNex.Models.Security;
using NorveNex.Models.ServiceRequests;
using NorveNex.Models.Utility;
using NorveNex.UI.Reminders;
using NorveNex.UI.ReusableControls;
using NorveNex.UI.UIStandards;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Serilog;

namespace NorveNex.UI.Medication
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MedicationDetailsPage: EVVORIOThemedContentPage
	{
        /// <summary>
        /// Kept so the button handlers can use the same medication after construction;
        /// BottomButtonClicked matches owners by its RxID and MedicationVideoClicked opens its
        /// MedsOnCueURL.
        /// </summary>
        private MedicationInformation Medication;

        /// <summary>
        /// When true, BottomButtonClicked only pops this page and skips reminder creation.
        /// </summary>
        private Boolean HasReturnButton;
		public MedicationDetailsPage (MedicationInformation passedMedicationInformation, Boolean shouldAllowReminderCreation, Boolean shouldShowReturnButton = false)
		{

            InitializeComponent ();

            PopulateUI(passedMedicationInformation);

            Medication = passedMedicationInformation;

            // The return-button branch below runs after the reminder check, so a return button is
            // shown and enabled even when reminder creation is disallowed.
            HasReturnButton = shouldShowReturnButton;
            if (!shouldAllowReminderCreation){
                BottomButton.IsVisible = false;
                BottomButton.IsEnabled = false;
            }

            if(shouldShowReturnButton){
                ((EVVORIORoundedButton)BottomButton).ReverseArrows = true;
                BottomButton.IsVisible = true;
                BottomButton.IsEnabled = true;
                BottomButton.TitleText = AppResources.RefillMedicationSelectionPage_BackButton;
            }

            // The frame stays hidden until SetMedicationImage has an image or the unavailable
            // placeholder to show.
            MedicationImageFrame.IsVisible = false;

            SetMedicationImage(passedMedicationInformation);
		}

        /// <summary>
        /// Shows the image in up to three stages: the decrypted cache file, then the server copy if
        /// it differs from the cache, then the placeholder if neither produced an image.
        /// ImageWasLoaded records whether any stage succeeded.
        /// </summary>
        private async Task SetMedicationImage(MedicationInformation medication)
        {
            Boolean ImageWasLoaded = false;
            byte[] LoadedImageData = null;
            try
            {
                // A missing or unreadable cache file throws into the catch below; the server
                // request still runs either way.
                byte[] imageSavedFile = FileHandler.LoadAndDecrypt("MedicationImages/rxImage" + medication.RxId, FileHandler.FileLocation.Cache);

                ((Image)MedicationImage).Source = ImageSource.FromStream(() => new MemoryStream(imageSavedFile));
                MedicationImageFrame.IsVisible = true;

                // Kept so the server bytes can be compared against it and re-rendering can be
                // skipped when nothing changed.
                LoadedImageData = imageSavedFile;
                ImageWasLoaded = true;
            }
            //End file does not exist
            catch (Exception e)
            {
                Console.WriteLine("LoadImageException: " + e.Message);
                Serilog.Log.Debug("LoadImageException: {Message}", e.Message);
            }
            try
            {
                ImageLoadingLabel.Text = "";
                BaseResponseString baseResponseString = await GetItemImage.SendGetItemImageRequest(medication.NDC);
                if (baseResponseString != null)
                {
                    if (!baseResponseString.IsError)
                    {

                        // Takes the text after the first comma as Base64; a response without a
                        // comma throws IndexOutOfRangeException, which the outer catch handles.
                        string base64String = baseResponseString.String.Split(',')[1];
                        byte[] ByteData = Convert.FromBase64String(base64String);
                        
                        // The image is replaced when the length or any byte differs. For example,
                        // a 10-byte cache against a 12-byte download fails the length test at i =
                        // 0 and updates the image at once. Identical data leaves the cached image
                        // in place.
                        if (LoadedImageData != null)
                        {
                            //Check each byte until you determine that the images are different
                            for (int i = 0; i < ByteData.Length; i++)
                            {
                                if (LoadedImageData.Length != ByteData.Length || LoadedImageData[i] != ByteData[i])
                                {
                                    //Update image
                                    MedicationImageFrame.IsVisible = true;
                                    MedicationImage.Source = ImageSource.FromStream(() => new MemoryStream(ByteData));
                                    ImageWasLoaded = true;
                                    break;
                                }
                            }
                           
                        }
                        //or if null
                        else
                        {
                            MedicationImageFrame.IsVisible = true;
                            MedicationImage.Source = ImageSource.FromStream(() => new MemoryStream(ByteData));
                            ImageWasLoaded = true;
                        }


                        // Runs after every successful decode, even when the bytes matched, so the
                        // cache is rewritten each time.
                        FileHandler.SaveAndEncrypt("MedicationImages/rxImage" + medication.RxID, ByteData, FileHandler.FileLocation.Cache);
                    }
                }
            }
            //End Get Image
            catch (Exception e)
            {
                // Shows the placeholder only when the cache stage also failed; otherwise the
                // cached image stays visible after a network or decode error.
                if (!ImageWasLoaded)
                {
                    MedicationImageFrame.IsVisible = true;
                    MedicationImage.Source = ImageSource.FromFile("ic_img_unavailable.png");
                }

                Console.WriteLine("WebService/CopyTo/SaveEncryptError" + e);
                Serilog.Log.Debug("WebService/CopyTo/SaveEncryptError: {Message}", e.Message);
            }

            // Covers the cases without an exception: a null or error response while no cache file
            // was found.
            if(!ImageWasLoaded)
            {
                MedicationImageFrame.IsVisible = true;
                MedicationImage.Source = ImageSource.FromFile("ic_img_unavailable.png");
            }


        }

        /// <summary>
        /// Fills the list and labels from the medication and hides rows whose data is absent. It
        /// runs before the constructor stores Medication, so it relies only on its argument.
        /// </summary>
        public void PopulateUI(MedicationInformation PassedMedicationInformation){

            //populate the listview
            var LIST = new System.Collections.ObjectModel.ObservableCollection<MedicationDetail>();

            for (int x = 0; x < PassedMedicationInformation.ListItems.Count; x++)
            {
                LIST.Add(PassedMedicationInformation.ListItems[x]);
            }

            // The collection is a copy of ListItems, so later changes to the model list do not
            // reach the view.
            mListView.ItemsSource = LIST;

            // This is a plain null check, unlike the side checks, so an empty description still
            // shows the "Description: " prefix.
            if (PassedMedicationInformation.ItemImprintDescription != null) {
                Part1DescriptionLabel.Text = "Description: ";
                Part2DescriptionLabel.Text = PassedMedicationInformation.ItemImprintDescription;
            } else {
                DescriptionLabel.Text = "Description Unavailable";
                DescriptionLabel.FontSize = 17;
            }

            if (!String.IsNullOrEmpty(PassedMedicationInformation.ItemImprintSide1)) {
                Part1SideOneLabel.Text = "Side 1: ";
                Part2SideOneLabel.Text = PassedMedicationInformation.ItemImprintSide1;
            } else {
                // Side 1 also has its height set to 0 so that no space is kept for it; side 2 is
                // only hidden.
                SideOneLabel.IsVisible = false;
                SideOneLabel.HeightRequest = 0;
            }

            if (!String.IsNullOrEmpty(PassedMedicationInformation.ItemImprintSide2)) {
                Part1SideTwoLabel.Text = "Side 2: ";
                Part2SideTwoLabel.Text = PassedMedicationInformation.ItemImprintSide2;
            } else {
                SideTwoLabel.IsVisible = false;
            }

            if (!String.IsNullOrEmpty(PassedMedicationInformation.DispensedItemName)){
                MedicationNameLabel.Text = PassedMedicationInformation.DispensedItemName.ToUpper();
                // When the dispensed and prescribed names match, the subtitle is redundant and is
                // hidden. When they differ, the dispensed item is labeled as the generic for the
                // prescribed one. The last branch is reached only when PrescribedItemName is null.
                if(PassedMedicationInformation.DispensedItemName == PassedMedicationInformation.PrescribedItemName){
                    MedicationDetailLabel.IsVisible = false;
                } else if(PassedMedicationInformation.PrescribedItemName != null){
                    MedicationDetailLabel.Text = "Generic for " + PassedMedicationInformation.PrescribedItemName;
                } else if(String.IsNullOrEmpty(PassedMedicationInformation.PrescribedItemName)){
                    MedicationDetailLabel.IsVisible = false;
                }
            }
            else if (!String.IsNullOrEmpty(PassedMedicationInformation.PrescribedItemName)){
                MedicationNameLabel.Text = PassedMedicationInformation.PrescribedItemName.ToUpper();
                MedicationDetailLabel.IsVisible = false;
            } else {
                MedicationNameLabel.IsVisible = false;
                MedicationDetailLabel.IsVisible = false;
            }
        

            // Counts the visible imprint rows. For example, a description plus side 1 gives 2, so
            // the rows are centered; a lone description gives 1, so it is top-aligned.
            if ((DescriptionLabel.IsVisible ? 1 : 0) + (SideOneLabel.IsVisible ? 1 : 0) + (SideTwoLabel.IsVisible ? 1 : 0) > 1)
            {
                DescriptionLabel.VerticalTextAlignment = TextAlignment.Center;
                SideOneLabel.VerticalTextAlignment = TextAlignment.Center;
                SideTwoLabel.VerticalTextAlignment = TextAlignment.Center;
            }
            else
            {
                DescriptionLabel.VerticalTextAlignment = TextAlignment.Start;
                SideOneLabel.VerticalTextAlignment = TextAlignment.Start;
                SideTwoLabel.VerticalTextAlignment = TextAlignment.Start;
            }

            // The video link is hidden when the URL is null, empty or fails the ValidURL pattern.
            // The failure is logged at Error level, with name, NDC and URL destructured through
            // {@Details}, and "null" written for any missing value.
            if(String.IsNullOrEmpty(PassedMedicationInformation?.MedsOnCueURL) || !RegexUtilities.ValidURL.IsMatch(PassedMedicationInformation?.MedsOnCueURL)){
                medicationVideo.IsVisible = false;
                var errorData = new
                {
                    title = PassedMedicationInformation?.DispensedItemName ?? "null",
                    ndc = PassedMedicationInformation?.NDC ?? "null",
                    url = PassedMedicationInformation?.MedsOnCueURL ?? "null"
                };
                Serilog.Log.Error(new Exception("MedsOnCueURL was not valid"), "MedsOnCueURL was not valid, Error Info: {@Details}", errorData);
            }

        }

        /// <summary>
        /// An async void event handler, so exceptions thrown after an await are not returned to any
        /// caller.
        /// </summary>
        public async void BottomButtonClicked(object sender, EventArgs e){
            if(HasReturnButton){
                await Navigation.PopAsync();
            }
            else{
                Patient currentPatient = null;
                // Scans every stored patient and loads each patient's medications in turn. It
                // stops at the first patient holding an RxID equal to this one, ignoring case. A
                // null RxID on this medication matches no patient and leads to the error alert.
                foreach (Patient p in RealmManager.All<Patient>().ToList())
                {
                    List<MedicationInformation> patientMeds = await p.GetMedicationsAsync();
                    if (this.Medication.RxID != null && patientMeds.Any(m => m.RxID?.ToLower() == this.Medication.RxID.ToLower()))
                    {
                        currentPatient = p;
                        break;
                    }
                }

                if (currentPatient == null)
                {
                    await DisplayAlert("Error", "The patient that owns this medication could not be found. Please return to the home page and try again", "Dismiss");
                    return;
                }
			
				// The back callback removes every page between this page and the top of the stack,
				// then pops the top. For example, [this, A, B, top] becomes [this, top] and then
				// [this]. The loop relies on this page still being in the stack.
				ReminderMedicationListPage ReminderPage = new ReminderMedicationListPage(currentPatient, null, 1, 3, () => //Back button
				{
					while (Navigation.NavigationStack[Navigation.NavigationStack.Count - 2] != this) //Remove any page before this one
					{
						Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);
					}

					Navigation.PopAsync(); //Go back to last nav controller page (This page)
				});

                // Called before the push so the page opens with this medication already selected.
                ReminderPage.SelectMedications(new List<MedicationInformation>() { Medication }); //This will pre check the medication for the creation of the reminder
				await Navigation.PushAsync(ReminderPage);

			}

        }

        private void MedicationVideoClicked(object sender, EventArgs e){
            var webviewer = new NorveNexWebViewer(Medication.MedsOnCueURL);
            // Pushes on the application's main page navigation rather than this page's own
            // Navigation, and the push is not awaited.
            App.Current.MainPage.Navigation.PushAsync(webviewer);
        }
	}
}
