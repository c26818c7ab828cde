// Stand-in for Android.Content.Context.
namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
    }
}
