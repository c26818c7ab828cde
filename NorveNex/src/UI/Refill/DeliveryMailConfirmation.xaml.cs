/*
 * Shows a confirmation page for a refill that goes out by delivery or by mail. For each patient it
 * lists the address picked by the distribution method and the phone number on file, and shows
 * missing values in red. The constructor stores the patients, the callback and the method, then
 * builds either the fixed single-patient layout or a generated stack of per-patient blocks,
 * depending on the patient count. The next button hands control back through the stored callback.
 * The update button opens a messaging screen for one patient, first asking the user to choose a
 * patient when there are several.
 */
using Forms9Patch;
using NorveNex.Framework.Model.Refill;
using NorveNex.Models.Extensions;
using NorveNex.Models.Refill;
using NorveNex.UI.ReusableControls;
using NorveNex.UI.UIStandards;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NorveNex.UI.Refill
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryMailConfirmation : ContentPage
    {
        /// <summary>
        /// Patient entries supplied by the caller; their count decides which layout is built and
        /// how the update button behaves.
        /// </summary>
        private List<ConveyanceOptionsPatient> Patients { get; set; }
        /// <summary>
        /// Callback run by the next button; the page does no navigation of its own for it.
        /// </summary>
        private Action NextButtonAction { get; set; }
        /// <summary>
        /// Chooses between the delivery and mailing address, and between the images and texts,
        /// throughout the page.
        /// </summary>
        private PickupType DistributionMethod { get; set; }
        public DeliveryMailConfirmation(PickupType distributionMethod, List<ConveyanceOptionsPatient> patients, Action nextButtonAction)
        {
            InitializeComponent();

            Patients = patients;
            NextButtonAction = nextButtonAction;
            DistributionMethod = distributionMethod;

            backgroundImage.Source = "baseWizardImageBackground.png";
            // Delivery gets its own confirmation image; any other method falls back to the mail
            // image.
            image.Source = distributionMethod == PickupType.Delivery ? AppResources.DeliveryConfirm_ImageSource : AppResources.MailConfirm_ImageSource;

            // Only more than one entry switches to the generated layout, so a list of one or zero
            // entries uses the single view, where FirstOrDefault yields null for an empty list.
            if (patients.Count > 1)
            {
                SetupMultiPatientView();
            }
            else
            {
                SetupSinglePatientView();
            }

            // Both buttons keep their titles to one line, with the label's fitting mode set to fit
            // the text to that line count.
            nextBtn.TitleTextLabel.Lines = 1;
            nextBtn.TitleTextLabel.AutoFit = AutoFit.Lines;
            updateInfoBtn.TitleTextLabel.Lines = 1;
            updateInfoBtn.TitleTextLabel.AutoFit = AutoFit.Lines;
        }

        /// <summary>
        /// Fills the fixed single-patient controls from the first entry and makes their scroll
        /// visible, since only one of the two scroll views is used.
        /// </summary>
        private void SetupSinglePatientView()
        {
            SinglePatientScroll.IsVisible = true;

            // With no entries the null-conditional leaves address null, and that null is what
            // reaches IsAddressNullOrEmpty.
            var address = DistributionMethod == PickupType.Delivery
                      ? Patients.FirstOrDefault()?.DeliveryAddress
                      : Patients.FirstOrDefault()?.MailingAddress;

            // A present address renders as two lines, for example "12 Oak St" then "Springfield,
            // IL 62701".
            var formattedAddress = address.IsAddressNullOrEmpty()
                               ? AppResources.No_Address
                               : $"{address?.StreetAddress1}\n{address?.City}, {address?.State} {address?.ZipCode}";

            // The placeholder is used when there is no first entry or when formatting returns
            // null.
            var formattedPhoneNumber = Patients.FirstOrDefault()?.PatientPhone.ToFormattedPhone() ?? AppResources.No_Phone_Number;

            sentToLabel.Text = DistributionMethod == PickupType.Delivery
                           ? AppResources.DeliveryConfirm_SendText
                           : AppResources.MailConfirm_SendText;

            addressLabel.Text = formattedAddress;
            // Color, fitting mode and line count all follow the same missing-address test, so the
            // placeholder stays on one red line fitted to width while a real address keeps
            // multiple lines.
            addressLabel.TextColor = address.IsAddressNullOrEmpty()
                                   ? Color.Red
                                   : ColorConstants.ButtonPrimaryColor1;

            addressLabel.AutoFit = address.IsAddressNullOrEmpty()
                                 ? AutoFit.Width
                                 : AutoFit.Lines;

            addressLabel.Lines = address.IsAddressNullOrEmpty()
                               ? 1
                               : 0;

            contactLabel.Text = AppResources.DeliveryMailConfirm_Contact;

            phoneLabel.Text = formattedPhoneNumber;
            // The phone is flagged by comparing the shown text with the placeholder, so red means
            // the fallback text was chosen above.
            phoneLabel.TextColor = phoneLabel.Text == AppResources.No_Phone_Number
                                 ? Color.Red
                                 : ColorConstants.ButtonPrimaryColor1;
        }

        /// <summary>
        /// Builds one block per distinct pair of address ID and patient ID, and places the
        /// generated stack in the multi-patient scroll, replacing its content.
        /// </summary>
        private void SetupMultiPatientView()
        {
            MultiPatientScroll.IsVisible = true;

            var multiPatientstacklayout = new StackLayout();

            var instructionLabel = new Forms9Patch.Label()
            {
                Text = DistributionMethod == PickupType.Delivery
                       ? AppResources.MultiPatientRefill_Delivery
                       : AppResources.MultiPatientRefill_Mail,
                FontSize = 22,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(10, 5, 10, 0),
                Lines = 0,
                AutoFit = AutoFit.Lines,
            };
            multiPatientstacklayout.Children.Add(instructionLabel);

            // Tuple equality compares both values, so an entry that repeats a patient and address
            // pair already shown is skipped, while the same patient with a different address ID
            // gets a second block; a null address contributes a null ID to the pair.
            var addressIndex = new List<(string, string)>();
            foreach (var patient in Patients)
            {
                var address = DistributionMethod == PickupType.Delivery
                       ? patient.DeliveryAddress
                       : patient.MailingAddress;

                if (!addressIndex.Contains((address?.AddressID, patient.NorveNexPatientID)))
                {
                    addressIndex.Add((address?.AddressID, patient.NorveNexPatientID));
                    var addressandpatientstacklayout = new StackLayout()
                    {
                        Margin = new Thickness(0, 20, 0, 0)
                    };

                    var patientNameLabel = new Forms9Patch.Label()
                    {
                        Text = patient.PatientName,
                        FontSize = 24,
                        HorizontalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        Lines = 0,
                        AutoFit = AutoFit.Lines,
                    };

                    var addressLabel = new Forms9Patch.Label()
                    {
                        Text = (address?.IsAddressNullOrEmpty() ?? true)
                         ? AppResources.No_Address
                         : $"{address?.StreetAddress1}\n{address?.City}, {address?.State} {address?.ZipCode}",
                        FontSize = 22,
                        FontAttributes = FontAttributes.Bold,
                        TextColor = (address?.IsAddressNullOrEmpty() ?? true) ? Color.Red : ColorConstants.ButtonPrimaryColor1,
                        HorizontalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        Lines = 0,
                        AutoFit = AutoFit.Lines,
                    };

                    var phoneLabel = new Forms9Patch.Label()
                    {
                        Text = patient.PatientPhone.ToFormattedPhone() ?? AppResources.No_Phone_Number,
                        FontSize = 20,
                        FontAttributes = FontAttributes.Bold,
                        TextColor = string.IsNullOrEmpty(patient.PatientPhone) ? Color.Red : ColorConstants.ButtonPrimaryColor1,
                        HorizontalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        Lines = 0,
                        AutoFit = AutoFit.Lines,
                    };

                    addressandpatientstacklayout.Children.Add(patientNameLabel);
                    addressandpatientstacklayout.Children.Add(addressLabel);
                    addressandpatientstacklayout.Children.Add(phoneLabel);

                    multiPatientstacklayout.Children.Add(addressandpatientstacklayout);
                }
            }

            MultiPatientScroll.Content = multiPatientstacklayout;
        }

        /// <summary>
        /// Hands control back to the caller; nothing happens if no callback was given.
        /// </summary>
        private void NextButtonClicked(object sender, EventArgs e)
        {
            NextButtonAction?.Invoke();
        }

        /// <summary>
        /// Opens the messaging screen preloaded with the incorrect-information message for the
        /// patient whose details need correcting, then logs the identifier and distribution method.
        /// </summary>
        private async void UpdateInfoClicked(object sender, EventArgs e)
        {
            // With exactly one entry no choice is needed, so the first entry is used directly.
            if (Patients.Count == 1)
            {
                await App.Current.MainPage.Navigation.PushAsync(new MessagingScreen(Patients.FirstOrDefault()?.PioneerPersonID,
                                                                        Patients.FirstOrDefault()?.DataExchangeIdentifier,
                                                                        AppResources.Messaging_IncorrectInfo,
                                                                        true));

                Log.Information("REFILL : User Clicked Update my Information. Details: {@Details}",
                     new
                     {
                         DataExchangeIdentifier = Patients.FirstOrDefault()?.DataExchangeIdentifier ?? "DEI was null",
                         DistributionMethod = DistributionMethod.ToString() ?? "Distribution Method was null"
                     });
            }
            else
            {
                // Collects each distinct name once and leaves out the unknown-patient text, so
                // that entry is never offered in the sheet.
                List<string> patientNames = new List<string>();
                foreach (var patient in Patients)
                {
                    if (!(patientNames).Contains(patient?.PatientName) && patient.PatientName != AppResources.Unknown_Patient)
                    {
                        (patientNames).Add(patient?.PatientName);
                    }
                }

                var selectedPatientName = await Application.Current.MainPage.DisplayActionSheet(AppResources.Update_Multi_Patient_Selection, AppResources.Cancel, null, patientNames.ToArray());

                // A dismissed sheet returns null and the cancel button returns its own text; both
                // leave without navigating.
                if (selectedPatientName == null || selectedPatientName == AppResources.Cancel)
                {
                    return;
                }

                // Matching is by name, so when entries share a name the first matching entry
                // supplies the IDs.
                var selectedPatient = Patients.FirstOrDefault(p => p.PatientName == selectedPatientName);

                await App.Current.MainPage.Navigation.PushAsync(new MessagingScreen(selectedPatient?.PioneerPersonID,
                                                                        selectedPatient?.DataExchangeIdentifier,
                                                                        AppResources.Messaging_IncorrectInfo,
                                                                        true));

                Log.Information("REFILL : User Clicked Update my Information. Details: {@Details}",
                     new
                     {
                         DataExchangeIdentifier = selectedPatient?.DataExchangeIdentifier ?? "DEI was null",
                         DistributionMethod = DistributionMethod.ToString() ?? "Distribution Method was null"
                     });
            }
        }
    }
}
