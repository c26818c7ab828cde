/*
 * Binding context for the chat, holding the user as message author, the message collection and a
 * bubble width derived from the screen.
 */
using System.Collections.ObjectModel;
using Telerik.XamarinForms.Common;
using Telerik.XamarinForms.ConversationalUI;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NorveNex.UI.Messaging
{
    public class ChatViewModel : NotifyPropertyChangedBase
    {
        public Author MessageAuthor { get; set; }
        public ObservableCollection<MessageItemModel> ListOfMessages { get; set; }

        public double ChatWidth
        {
            get
            {
                // Width in device-independent units minus a margin for each platform: 1080 px at
                // density 3 on Android gives 360 - 135 = 225.
                var offset = Device.RuntimePlatform == "iOS" ? 145 : 135;
                return DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density - offset;

        }
        }

        public ChatViewModel()
        {
            ListOfMessages = new ObservableCollection<MessageItemModel>();
        }
    }
}
