// Stand-in for Android.App.Activity: a plain object the phone stand-in drives through its lifecycle calls.
namespace Android.App
{
    public class Activity : Android.Content.Context
    {
    }
}
