// Stand-in for Xamarin.Forms' two calls the app makes; the served Xamarin.Forms needs real Android.
using System;
using Android.App;
using Android.OS;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(Activity activity, Bundle bundle)
        {
        }
    }

    public static class Device
    {
        public static void BeginInvokeOnMainThread(Action action)
        {
            StandIn.Post(action);
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    // The app imports this namespace for nothing in it; a namespace needs one type to exist.
    internal class Namespace
    {
    }
}
