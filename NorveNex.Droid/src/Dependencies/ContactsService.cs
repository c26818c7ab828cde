using Android.Content;
using NorveNex.DependencyServices;

namespace NorveNex.Droid.Dependencies
{
    /// <summary>Opens the phone's contacts app on a new contact filled in with the pharmacy's name and numbers, for the user to save.</summary>
    public class ContactsService : IContactsService
    {
        public void SaveToContacts(string name, string callNumber, string extension, string textNumber)
        {
            // ContactsContract.Intents.Insert: the action, the raw contact type and the extras the contacts app fills in.
            var intent = new Intent("android.intent.action.INSERT", Android.Net.Uri.Parse("content://com.android.contacts/raw_contacts"));
            intent.PutExtra("name", name);
            // A comma makes the dialer pause before it sends the extension.
            intent.PutExtra("phone", string.IsNullOrEmpty(extension) ? callNumber : callNumber + "," + extension);
            if (!string.IsNullOrEmpty(textNumber) && textNumber != callNumber)
                intent.PutExtra("secondary_phone", textNumber);
            MainActivity.Instance.StartActivity(intent);
        }
    }
}
