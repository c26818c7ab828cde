/*
 * Shows a refill's pickup, delivery and mail choices and hands the chosen option and an optional
 * comment back to the caller through a supplied callback. The constructor stores the options, the
 * selected medications and the callback, then builds the buttons once from the availability flags.
 * The comment is edited on a separate page, which saves into CurrentComment on this page instance
 * and pops back here. Whatever comment is stored is sent with whichever option button is clicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NorveNex.Framework.Model.Refill;
using NorveNex.Models.Refill;
using NorveNex.ServiceRequests.Refill.GetRefills;
using NorveNex.UI.ReusableControls;
using NorveNex.UI.UIStandards;
using Serilog;

namespace NorveNex.UI.Refill
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PickUpInfoSubmitRefillPage : EVVORIOThemedContentPage
    {
        /// <summary>
        /// Invoked with the chosen PickupType and the current comment when an option button is
        /// clicked; this page does not submit the refill itself.
        /// </summary>
        public Action<PickupType, string> RefillPassedTask;
        public ConveyanceOptionsResponse PickupOptions;
        readonly List<RefillPrescriptionInfo> SelectedMedications;

        // Comment should remain between navigation redo's
        public string CurrentComment;

        public PickUpInfoSubmitRefillPage(ConveyanceOptionsResponse pickupOptions, List<RefillPrescriptionInfo> selectedMedications, Action<PickupType, string> refillAction)
        {
            InitializeComponent();

            RefillPassedTask = refillAction;
            PickupOptions = pickupOptions;
            SelectedMedications = selectedMedications;
            // PopulateUI reads PickupOptions and SelectedMedications, so both must be assigned
            // before this call.
            PopulateUI();
        }

        private void PopulateUI()
        {
            if (PickupOptions.IsPickupAvailable)
            {
                PickupButton.TitleText = AppResources.PickUpInfoSubmitRefillPage_PickupButtonText + PickupOptions.Location.Name;
                PickupButton.IsVisible = true;
            }
            else
            {
                PickupButton.IsVisible = false;
            }

            // The count of this list decides the delivery and mail layout: with exactly one
            // patient that patient's address is shown as button subtext, otherwise only a generic
            // title appears.
            var patientList = PickupOptions?.GetConveyanceOptionsPatientsWithSelectedMeds(SelectedMedications);

            if (PickupOptions.IsDeliveryAvailable)
            {
                DeliveryButton.IsVisible = true;

                if (patientList.Count == 1)
                {
                    DeliveryButton.TitleText = AppResources.PickUpInfoSubmitRefillPage_DeliveryButtonText;
                    DeliveryButton.SubText = patientList.FirstOrDefault()?.DeliveryAddress?.GetPatientAddress();

                    // A flagged address turns the subtext red and is logged with only the
                    // location's identifier and the address type, not the address text.
                    bool? wrongAddressDetected = patientList.FirstOrDefault()?.DeliveryAddress.ProblemWithAddress();

                    if (wrongAddressDetected == true)
                    {
                        DeliveryButton.SubTextLabel.TextColor = Color.Red;
                        Log.Information(
                            "REFILL : Patient Address was Invalid. Details: {@Details}",
                            new
                            {
                                DEI = PickupOptions?.Location?.DataExchangeIdentifier ?? "DEI was null",
                                AddressType = "Delivery",
                            }
                        );
                    }
                }
                else
                {
                    // With several patients there is no single address to show, so only a generic
                    // title is set.
                    DeliveryButton.TitleText = AppResources.Deliver_My_Prescriptions;
                }
            }
            else
            {
                DeliveryButton.IsVisible = false;
            }

            if (PickupOptions.IsMailAvailable)
            {
                MailButton.IsVisible = true;

                if (patientList.Count == 1)
                {
                    MailButton.TitleText = AppResources.PickUpInfoSubmitRefillPage_MailButtonText;
                    MailButton.SubText = patientList.FirstOrDefault()?.MailingAddress?.GetPatientAddress();

                    bool? wrongAddressDetected = patientList.FirstOrDefault()?.MailingAddress.ProblemWithAddress();

                    if (wrongAddressDetected == true)
                    {
                        MailButton.SubTextLabel.TextColor = Color.Red;
                        Log.Information(
                            "REFILL : Patient Address was Invalid. Details: {@Details}",
                            new
                            {
                                DEI = PickupOptions?.Location?.DataExchangeIdentifier ?? "DEI was null",
                                AddressType = "Mail",
                            }
                        );
                    }
                }
                else
                {
                    MailButton.TitleText = AppResources.Mail_My_Prescriptions;
                }
            }
            else
            {
                MailButton.IsVisible = false;
            }
        }

        /// <summary>
        /// Hands the current comment to the comment page along with RefillCommentPageSave, so the
        /// comment is kept when leaving and coming back.
        /// </summary>
        async private void CommentMessageNavigation(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new RefillCommentPage(CurrentComment, RefillCommentPageSave));
        }

        void PickupOptionButton_Clicked(Object sender, EventArgs e)
        {
            EVVORIORoundedButton clickedButton = (EVVORIORoundedButton)sender;
            // The PickupType reported comes from the clicked button's CommandParameter, so each
            // button's parameter decides which option is passed on.
            PickupType pickupType = (PickupType)clickedButton?.CommandParameter;

            RefillPassedTask.Invoke(pickupType, CurrentComment);
        }

        /// <summary>
        /// Called by the comment page; the comment is stored before the pop, so this page shows the
        /// new value as soon as it is visible again.
        /// </summary>
        public async void RefillCommentPageSave(string comment)
        {
            CurrentComment = comment;

            await Navigation.PopAsync();
        }
    }
}
