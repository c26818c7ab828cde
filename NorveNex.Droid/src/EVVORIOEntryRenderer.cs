/*
 * Styles the native Android text field behind an Entry and, for EVVORIOEntry on Android 8.0 (API
 * 26) or later, turns its TextContentType into an autofill hint so the system autofill service
 * knows what the field holds. OnElementChanged does all the work: the base class creates Control,
 * then padding and a drawable background are applied, then the switch picks one hint per content
 * type. Hints come either from the platform's View.AutofillHint constants or from literal hint
 * strings. Content types without a case get no hint, but the field is still flagged as important
 * for autofill.
 */
using Android.Content;
using Android.Widget;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Views;
using AndroidX.Core.Content;
using Serilog;
using NorveNex.UI.ReusableControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace NorveNex.Droid
{
    class EVVORIOEntryRenderer : EntryRenderer
    {
        public EVVORIOEntryRenderer(Context context) : base(context)
        { }

        /// <summary>
        /// Runs whenever the renderer is attached to or detached from an element. The base call
        /// must come first because it creates or reuses Control, and every later step depends on
        /// Control.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // When the base class has produced a native view, its top padding is set to 0 and its
            // left, right and bottom padding copy the renderer view's own padding. The platform's
            // default field background is then replaced by the drawable.
            if (Control != null)
            {
                // Padding
                Control.SetPadding(PaddingLeft, 0, PaddingRight, PaddingBottom);

                // Rounded corners!
                Control.Background = ContextCompat.GetDrawable(Context, Resource.Drawable.EntryLayout);

                // Both conditions are needed. TextContentType exists only on EVVORIOEntry, and
                // ImportantForAutofill and SetAutofillHints are available only from API 26. On
                // older versions, and for plain Entry controls, the field keeps its default
                // autofill behavior.
                if (Element is EVVORIOEntry evvorioEntry && Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {

                    // This is set before the switch, so the field is offered to autofill even when
                    // its content type has no matching case.
                    Control.ImportantForAutofill = ImportantForAutofill.Yes;
                    // Each case passes exactly one hint. A content type not listed here leaves the
                    // hint list unset.
                    switch (evvorioEntry.TextContentType)
                    {
                        // AddressCity and Address_Locality further down send the same
                        // "addressLocality" hint, so the autofill service cannot tell the two
                        // apart.
                        case EVVORIOEntry.ContentType.AddressCity:
                    
                            Control.SetAutofillHints("addressLocality");
                            break;


                        case EVVORIOEntry.ContentType.CountryName:
                            Control.SetAutofillHints("addressCountry");
                            break;

                        case EVVORIOEntry.ContentType.CreditCardNumber:

                            Control.SetAutofillHints(Android.Views.View.AutofillHintCreditCardNumber);
                            break;

                        case EVVORIOEntry.ContentType.EmailAddress:
                            Control.SetAutofillHints(Android.Views.View.AutofillHintEmailAddress);
                            break;

                        case EVVORIOEntry.ContentType.FamilyName:
                            Control.SetAutofillHints("personFamilyName");
                            break;

                        case EVVORIOEntry.ContentType.FullStreetAddress:

                            Control.SetAutofillHints(Android.Views.View.AutofillHintPostalAddress);
                            break;

                        case EVVORIOEntry.ContentType.GivenName:

                            Control.SetAutofillHints("personGivenName");
                            break;


                        case EVVORIOEntry.ContentType.MiddleName:
                            Control.SetAutofillHints("personMiddleName");
                            break;
                        case EVVORIOEntry.ContentType.Name:
                            Control.SetAutofillHints("personName");
                            break;
                        case EVVORIOEntry.ContentType.NamePrefix:
                            Control.SetAutofillHints("personNamePrefix");
                            break;

                        case EVVORIOEntry.ContentType.NameSuffix:

                            Control.SetAutofillHints("personNameSuffix");
                            break;


                        case EVVORIOEntry.ContentType.NewPassword:
                            Control.SetAutofillHints("newPassword");
                            break;

                        case EVVORIOEntry.ContentType.OneTimeCode:
                            Control.SetAutofillHints("smsOTPCode");
                            break;

                        case EVVORIOEntry.ContentType.Password:

                            Control.SetAutofillHints(Android.Views.View.AutofillHintPassword);
                            break;
                        case EVVORIOEntry.ContentType.PostalCode:

                            Control.SetAutofillHints(Android.Views.View.AutofillHintPostalCode);
                            break;

                        case EVVORIOEntry.ContentType.StreetAddressLine1:

                            Control.SetAutofillHints("streetAddress");
                            break;


                        case EVVORIOEntry.ContentType.TelephoneNumber:

                            Control.SetAutofillHints("phoneNumber");
                            break;

                        case EVVORIOEntry.ContentType.Username:

                            Control.SetAutofillHints(Android.Views.View.AutofillHintUsername);
                            break;
                        // The four birth date cases split the date into day, full date, month and
                        // year hints; DOB_Date is the day part.
                        case EVVORIOEntry.ContentType.DOB_Date:
                    
                                Control.SetAutofillHints("birthDateDay");

                            break;
                        case EVVORIOEntry.ContentType.DOB:

                                Control.SetAutofillHints("birthDateFull");

                            break;
                        case EVVORIOEntry.ContentType.DOB_Month:

                                Control.SetAutofillHints("birthDateMonth");

                            break;
                        case EVVORIOEntry.ContentType.DOB_Year:

                                Control.SetAutofillHints("birthDateYear");

                            break;
                        // The credit card expiry and security code cases use the platform
                        // constants rather than literal strings.
                        case EVVORIOEntry.ContentType.CreditCard_ExpirationDate:

                                Control.SetAutofillHints(Android.Views.View.AutofillHintCreditCardExpirationDate);


                            break;
                        case EVVORIOEntry.ContentType.CreditCard_ExpirationDay:

                                Control.SetAutofillHints(Android.Views.View.AutofillHintCreditCardExpirationDay);

                            break;
                        case EVVORIOEntry.ContentType.CreditCard_ExpirationMonth:

                                Control.SetAutofillHints(Android.Views.View.AutofillHintCreditCardExpirationMonth);

                            break;
                        case EVVORIOEntry.ContentType.CreditCard_ExpirationYear:

                                Control.SetAutofillHints(Android.Views.View.AutofillHintCreditCardExpirationYear);

                            break;
                        case EVVORIOEntry.ContentType.CreditCard_SecurityCode:

                                Control.SetAutofillHints(Android.Views.View.AutofillHintCreditCardSecurityCode);

                            break;
                        case EVVORIOEntry.ContentType.Gender:

                                Control.SetAutofillHints("gender");

                            break;
                        case EVVORIOEntry.ContentType.NewUsername:

                                Control.SetAutofillHints("newUsername");

                            break;
                        case EVVORIOEntry.ContentType.MiddleNameInitial:
                                Control.SetAutofillHints("personMiddleInitial");

                            break;
                        // PhoneNumber_CountryCode and PhoneNumber_Device get their own hints,
                        // distinct from the "phoneNumber" hint used for TelephoneNumber.
                        case EVVORIOEntry.ContentType.PhoneNumber_CountryCode:
                                Control.SetAutofillHints("phoneCountryCode");

                            break;
                        case EVVORIOEntry.ContentType.PhoneNumber_Device:

                                Control.SetAutofillHints("phoneNumberDevice");

                            break;
                        case EVVORIOEntry.ContentType.Address_Locality:
                                Control.SetAutofillHints("addressLocality");

                            break;
                        // AddressState is sent as "addressRegion", the hint name for a state or
                        // province.
                        case EVVORIOEntry.ContentType.AddressState:
                                Control.SetAutofillHints("addressRegion");

                            break;

                    }

                }
            }
        }
    }
}
