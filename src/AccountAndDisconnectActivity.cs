/*
 * Inflates the AccountAndDisconnectLayout resource as the content of a themed screen, keeping no
 * state and wiring no handlers of its own.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace ServiceTimesheet.App.Native
{
	[Activity (Label = "Harbor Engine Care", Theme = "@style/MMS")]
	public class AccountAndDisconnectActivity : Activity
	{
		protected override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			SetContentView (Resource.Layout.AccountAndDisconnectLayout);
		}
	}
}
