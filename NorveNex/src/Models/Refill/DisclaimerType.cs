/*
 * Disclaimer kinds numbered implicitly from 1, so each stored value depends on the member's
 * position in this list.
 */
namespace NorveNex.Models.Refill
{
    public enum DisclaimerType
    {
        SMSTextMessages = 1,
        Search,
        ViewRefills,
        PickupOptions,
        RefillTimes,
        Autofill,
        PaymentOptions,
        Review,
        Receipt,
        NoDevicesRegistered,
        CodeAutomaticallySent,
        MessageSelection,
        EnterYourAuthorizationCode,
        BrowserAuthorizationCodeSent,
        BrowserIsNowAuthorized,
        NoDevicesRegisteredMobile,
        MessageSelectionMobile,
        EnterYourAuthorizationCodeMobile,
        CodeAutomaticallySentMobile,

        /// <summary>
        /// Delivery continues the count at 20, after CodeAutomaticallySentMobile at 19; inserting a
        /// member above it shifts every later value.
        /// </summary>
        Delivery,
        DeliveryAddressMessage,
        DeliveryPhoneMessage,
        PickupDisclaimerMobile,
        PickupLastNote,
        DeliveryLastNote,
        
        /// <summary>
        /// Mail is 26 and MailLastNote 27.
        /// </summary>
        Mail,
        MailLastNote
    }
}
