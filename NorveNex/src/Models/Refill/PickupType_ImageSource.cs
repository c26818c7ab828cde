/*
 * Extension method that maps a pickup type to the localized image source shown for it.
 */
using NorveNex.Framework.Model.Refill;

namespace NorveNex.Models.Refill
{
    public static class PickupType_ImageSource
    {
        public static string ImageSource(this PickupType type)
        {
            switch (type)
            {
                case PickupType.Delivery:
                    return AppResources.LastNote_Delivery_ImageSource;
                
                case PickupType.Mail:
                    return AppResources.LastNote_Mail_ImageSource;
                

                // Every value other than Delivery and Mail, including one not named in the enum,
                // gets the pickup image.
                default:
                    return AppResources.LastNote_PickUp_ImageSource;
            }
        }
    }
}
