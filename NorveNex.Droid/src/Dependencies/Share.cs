using System.IO;
using Android.Content;
using AndroidX.Core.Content;
using NorveNex.DependencyServices;

namespace NorveNex.Droid.Dependencies
{
    /// <summary>Offers a file to the apps that can take it (Android's share sheet), through the app's FileProvider.</summary>
    public class Share : IShare
    {
        public bool ShareFile(string filePath, string attachmentID)
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
                return false;

            var activity = MainActivity.Instance;
            // The cached attachment is encrypted: the other app gets a decrypted copy beside it.
            var uri = FileProvider.GetUriForFile(activity, activity.PackageName + ".fileprovider", new Java.IO.File(UI.Utilities.AttachmentUtilities.DecryptAndStore(filePath, "_shared", out _)));
            var send = new Intent("android.intent.action.SEND");
            send.SetType("*/*");
            send.PutExtra("android.intent.extra.STREAM", uri);
            send.PutExtra("android.intent.extra.SUBJECT", Path.GetFileName(filePath));
            send.AddFlags(ActivityFlags.GrantReadUriPermission);
            activity.StartActivity(Intent.CreateChooser(send, null));
            return true;
        }
    }
}
