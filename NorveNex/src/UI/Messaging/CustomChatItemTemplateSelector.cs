/*
 * Picks the chat bubble layout for each chat item from the category of the MessageItemModel it
 * wraps. Pharmacy text, images and files each get their own template, as do outgoing messages in
 * their sending, sent and failed states, the load-more row and time breaks. The templates are
 * settable properties assigned from the chat's markup or code, and the selector only reads them.
 * Items without a MessageItemModel, or with a category not listed, fall back to the Telerik base
 * selector.
 */
using Telerik.XamarinForms.ConversationalUI;
using Xamarin.Forms;

namespace NorveNex.UI.Messaging
{
    public class CustomChatItemTemplateSelector : ChatItemTemplateSelector
    {
        public DataTemplate PharmacyMessageTemplate { get; set; }
        public DataTemplate PharmacyImageMessageTemplate { get; set; }
        public DataTemplate SendingOutgoingMessageTemplate { get; set; }

        public DataTemplate OutgoingMessageTemplate { get; set; }
        public DataTemplate SendingOutgoingImageMessageTemplate { get; set; }

        public DataTemplate FailedToSendOutgoingImageMessageTemplate { get; set; }
        public DataTemplate OutgoingImageMessageTemplate { get; set; }
        public DataTemplate FailedToSendMessageTemplate { get; set; }
        public DataTemplate PharmacyPdfOrTxtMessageTemplate { get; set; }
        public DataTemplate LoadMoreMessagesTemplate { get; set; }

        public DataTemplate TimeBreakMessageTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Items that are not ChatItem instances give null data here, which fails the type test
            // below and goes to the base selector.
            object data = (item as ChatItem)?.Data;
            if (data is MessageItemModel messageModel)
            {
                // A listed category whose template property was never set returns null rather than
                // falling back.
                switch (messageModel.Category)
                {
                    case MessageCategory.PharmacyMessage:
                        return PharmacyMessageTemplate;
                    case MessageCategory.PharmacyImage:
                        return PharmacyImageMessageTemplate;
                    case MessageCategory.PharmacyPdfOrTxtFile:
                        return PharmacyPdfOrTxtMessageTemplate;
                    case MessageCategory.SendingOutgoing:
                        return SendingOutgoingMessageTemplate;
                    case MessageCategory.Outgoing:
                        return OutgoingMessageTemplate;
                    case MessageCategory.OutgoingImage:
                        return OutgoingImageMessageTemplate;
                    case MessageCategory.SendingOutgoingImage:
                        return SendingOutgoingImageMessageTemplate;
                    case MessageCategory.FailedToSend:
                        return FailedToSendMessageTemplate;
                    case MessageCategory.FailedToSendOutgoingImage:
                        return FailedToSendOutgoingImageMessageTemplate;
                    case MessageCategory.LoadMoreMessages:
                        return LoadMoreMessagesTemplate;
                    case MessageCategory.TimeBreak:
                        return TimeBreakMessageTemplate;
                    // Any category without a case here gets the default Telerik layout.
                    default:
                        return base.OnSelectTemplate(item, container);
                }
            }

            return base.OnSelectTemplate(item, container);
        }
    }
}
