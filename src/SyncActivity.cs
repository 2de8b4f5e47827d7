/*
 * Screen that only inflates the Sync layout; it attaches no handlers and loads no data itself.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics.Drawables;
using Android.Preferences;
using ServiceTimesheet.App.Native.Providers;
namespace ServiceTimesheet.App.Native
{
    [Activity(Label = "Marine Maintenance Service", Theme = "@style/MMS")]			
    public class SyncActivity : Activity
    {
		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetContentView (Resource.Layout.Sync);
		}
	}
}
