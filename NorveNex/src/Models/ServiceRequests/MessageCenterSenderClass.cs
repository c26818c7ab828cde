using Xamarin.Forms;

namespace NorveNex.Models.ServiceRequests
{
    /// <summary>
    /// The sender of the app's own MessagingCenter notices that the models raise. Messages with data go out
    /// as Send&lt;MessageCenterSenderClass, string&gt;, so a page subscribes with Subscribe&lt;MessageCenterSenderClass, string&gt;
    /// (e.g. "MessagesAddedOrDeleted" with "patientID" or "patientID|MessageAddedToRealm"); flags go out as
    /// Send&lt;object, bool&gt;, which the Android head subscribes to for "ReloadToolbar".
    /// </summary>
    public class MessageCenterSenderClass
    {
        public static MessageCenterSenderClass Sender { get; } = new MessageCenterSenderClass();

        public void SendMessageWithData(string message, string data)
        {
            MessagingCenter.Send(this, message, data);
        }

        public void SendMessageWithBool(string message, bool value)
        {
            MessagingCenter.Send<object, bool>(this, message, value);
        }
    }
}
