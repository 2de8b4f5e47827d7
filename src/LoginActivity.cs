/*
 * Signs a user in: the entered credentials go with the device's details as JSON to the login URL,
 * and the returned user is stored on the device. A project sync then runs on a background task.
 * When the sync completes, the sync service starts, the active project preference resets to 0, and
 * the activity finishes with Result.Ok. A failed post or a failed local store closes the progress
 * dialog, shows a message and re-enables the button. The dialog cannot be cancelled, so the screen
 * stays blocked until one of these paths runs.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views.Animations;
using Android.Widget;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Android.Content;
using ServiceTimesheet.App.Native.Models;
using ServiceTimesheet.App.Native.Services;
using ServiceTimesheet.App.Native.Providers;
using Android.Views.InputMethods;
using System.Security;
using Android.Preferences;

namespace ServiceTimesheet.App.Native
{
	[Activity (Label="Marine Maintenance Service", Theme="@style/MMS")]	
	public class LoginActivity : Activity
	{
		ISharedPreferences prefs;

		Button loginButton;
		TextView userName;
		TextView password;
		TextView errorOutput;
		ProgressDialog progress;

		protected override void OnCreate (Bundle savedInstanceState)
		{
			
			base.OnCreate (savedInstanceState);
			// Default shared preferences; the sync callback writes the ActiveProject key here.
			prefs = global::Android.Preferences.PreferenceManager.GetDefaultSharedPreferences (this);
			SetContentView (Resource.Layout.Login);
			
			// Create your application here
			progress = new ProgressDialog (this);
			progress.Indeterminate = true;
			progress.SetProgressStyle (ProgressDialogStyle.Spinner);
			progress.SetCancelable (false);
			
			userName = FindViewById<TextView> (Resource.Id.txtUsername);
			password = FindViewById<TextView> (Resource.Id.txtPassword);
			password.EditorAction += Password_EditorAction;
			
			loginButton = FindViewById<Button> (Resource.Id.button_login);
			loginButton.Enabled = true;
			loginButton.Click += LoginButton_Click;
			
			errorOutput = FindViewById<TextView> (Resource.Id.errorOutput);
			errorOutput.Text = string.Empty;
		}
		
		void Password_EditorAction (object sender, TextView.EditorActionEventArgs e)
		{
			// Left unhandled so the keyboard's default handling still runs after a login is
			// started.
			e.Handled = false;
			// The Go key on the password field follows the same path as tapping the login button.
			if (e.ActionId == ImeAction.Go) {
				LoginButton_Click (sender, EventArgs.Empty);
			}
		}
		
		private void LoginButton_Click (object sender, EventArgs e)
		{
			progress.SetMessage ("Logging in and downloading projects... Please wait...");
			progress.Show ();
			FindViewById<TextView>(Resource.Id.button_login).Text = "Please wait...";
			// Disabled while the post is pending; every failure path below sets the text back to
			// "Login" and enables it again.
			FindViewById<TextView>(Resource.Id.button_login).Enabled = false;
			
			
			// Credentials travel in the same object as the hardware identity, and all of it is
			// serialized into one JSON body.
			var deviceInfo = new DeviceInfo {
					DeviceId = HardwareProvider.Default.DeviceId,
					DeviceModel = HardwareProvider.Default.Model,
					DeviceName = HardwareProvider.Default.DeviceName,
					DeviceUser = HardwareProvider.Default.User,
					DeviceVersion = HardwareProvider.Default.Version,
					Password = password.Text,
					UserName = userName.Text
			};
			var jsonService = new JsonService ();
            jsonService.Post<User>(SettingsProvider.Urls.LoginUrl, JsonConvert.SerializeObject(deviceInfo),
				// if post went ok
				(successResponse) =>
				{
                    // save user and sync helper                    
                    var userprovider = new UserProvider(true);
					// The returned user is stored unlocked, whatever the server sent for Locked.
					successResponse.Locked = false;
                    // If storing the user fails, the progress dialog closes and the button is
                    // enabled again, as after a failed post.
                    if (userprovider.CreateOrUpdate (successResponse))
                    {
						progress.SetMessage ("Synchronizing Projects... Please wait...");
						// Called only after the user has been stored.
						SettingsProvider.updateUser();
						var syncService = new SyncService ();
						// The sync starts on a separate task, so this callback returns while the
						// progress dialog still shows the synchronizing message.
						Task.Factory.StartNew( () => {
							syncService.Sync((a) =>
							{
								// start service so the images wil be uploaded
								this.StartService (new Intent(this, typeof(ServiceTimesheet.App.Native.Services.SyncService)));
								
								ISharedPreferencesEditor edit = prefs.Edit ();
								
								// Resets the active project to 0 after a fresh login; Apply writes
								// the preference asynchronously.
								edit.PutInt ("ActiveProject", 0);
								edit.Apply ();
								progress.Dismiss ();
								// Result.Ok tells the activity that started the login that sign-in
								// and sync completed.
								SetResult (Result.Ok);
								Finish ();
							});
						});
                    }
                    else
                    {
						progress.Dismiss ();
						errorOutput.Text = "Could not store the user on this device, please try again.";
						FindViewById<TextView>(Resource.Id.button_login).Text = "Login";
						FindViewById<TextView>(Resource.Id.button_login).Enabled = true;
                    }
				},
                // if post failed
				(errorResponse) =>
				{
					progress.Dismiss ();
					// Strips the web client's 404 prefix so only the server's text shows: "The
					// remote server returned an error: (404) Unknown user" becomes "Unknown user".
					errorOutput.Text = errorResponse.Message.Replace("The remote server returned an error: (404) ", "");
					FindViewById<TextView>(Resource.Id.button_login).Text = "Login";
					FindViewById<TextView>(Resource.Id.button_login).Enabled = true;
					Toast.MakeText(this, errorResponse.Message.Replace("The remote server returned an error: (404) ", ""), ToastLength.Long).Show();
				}
            );
		}
	}
}
