/*
 * Starts Android activities to pick an image through a chooser or to capture one with the camera.
 * Each method stores a new TaskCompletionSource on MainActivity and returns its task.
 * MainActivity's result handling completes that task, keyed by PickImageId or TakeImageId.
 * Captures are written to one fixed temp file that is shared through a FileProvider.
 */
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Provider;

using AndroidX.Core.Content;
using NorveNex.DependencyServices;
using NorveNex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using File = Java.IO.File;
using Uri = Android.Net.Uri;

namespace NorveNex.Droid.Dependencies
{
    public class PhotoGrabber : IPhotoGrabber
    {
        /// <summary>
        /// The path is fixed, so each capture replaces the one before it.
        /// </summary>
        public static readonly File TempPic = new File(MainActivity.Instance.GetExternalFilesDir(Environment.DirectoryPictures), "tmp.jpg");


        public Task<ImageInfo> PickPhotoAsync()
        {
            Intent intent = new Intent();
            intent.SetType("image/*");
            intent.SetAction(Intent.ActionGetContent);
            MainActivity.Instance.StartActivityForResult(Intent.CreateChooser(intent, "Select Picture"), MainActivity.PickImageId);

            MainActivity.Instance.PickImageTaskCompletionSource = new TaskCompletionSource<ImageInfo>();

            return MainActivity.Instance.PickImageTaskCompletionSource.Task;

        }

        public Task<ImageInfo> TakePhotoAsync()
        {
            // Removes the old capture so that a leftover image does not remain if the camera
            // writes nothing.
            if (TempPic.Exists())
            {
                TempPic.Delete();
            }

            Intent intent = new Intent(MediaStore.ActionImageCapture);
            System.Console.WriteLine(TempPic.AbsolutePath);
            // The authority must match the FileProvider declared for this package, because the
            // camera app needs a content URI rather than a file path.
            Uri outputFileUri = FileProvider.GetUriForFile(MainActivity.Instance,
                MainActivity.Instance.PackageName + ".fileprovider", TempPic);
            System.Console.WriteLine(outputFileUri);
            intent.PutExtra(MediaStore.ExtraOutput, outputFileUri);
            intent.AddFlags(ActivityFlags.GrantReadUriPermission);

            MainActivity.Instance.StartActivityForResult(intent, MainActivity.TakeImageId);

            MainActivity.Instance.TakeImageTaskCompletionSource = new TaskCompletionSource<ImageInfo>();

            return MainActivity.Instance.TakeImageTaskCompletionSource.Task;

        }
    }
}
