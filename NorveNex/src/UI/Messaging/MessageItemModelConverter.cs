/*
 * Maps between the app's MessageItemModel and Telerik chat items. Models become text messages that
 * keep the model as Data, and text the user types becomes an outgoing model.
 */
using Telerik.XamarinForms.ConversationalUI;

namespace NorveNex.UI.Messaging
{
    public class MessageItemModelConverter : IChatItemConverter
    {
        public ChatItem ConvertToChatItem(object dataItem, ChatItemConverterContext context)
        {
            // Direct cast, so any data item other than a MessageItemModel throws.
            MessageItemModel message = (MessageItemModel)dataItem;

            TextMessage textMessage = new TextMessage
            {
                Data = dataItem,
                Author = message.Author,
                Text = message.Text,
            };

            return textMessage;
        }

        public object ConvertToDataItem(object message, ChatItemConverterContext context)
        {
            // The chat's binding context must be a ChatViewModel, whose MessageAuthor becomes the
            // sender.
            ChatViewModel model = (ChatViewModel)context.Chat.BindingContext;

            return new MessageItemModel
            {
                Author = model.MessageAuthor,
                Text = (string)message,
                Category = MessageCategory.Outgoing
            };
        }
    }
}
