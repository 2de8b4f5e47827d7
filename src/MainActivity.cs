/*
 * Serves as the launcher screen. On creation it reads the signed-in user and the stored active
 * project id. It then opens the sign-in screen, the locked-account screen or project selection, or
 * builds the project view directly. Child activities report back through OnActivityResult, where
 * the request code picks the next step: relaunch the account screen (3), re-read the active
 * project and maybe reopen selection (0), or rebuild the view. The active project id is kept in
 * default shared preferences under "ActiveProject", and 0 means none. A manual refresh runs the
 * sync on a worker thread and hands its message back to the UI thread.
 */
using System;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Preferences;
using Android.Widget;
using ServiceTimesheet.App.Native.Activities;
using ServiceTimesheet.App.Native.Models;
using ServiceTimesheet.App.Native.Providers;
using ServiceTimesheet.App.Native.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace ServiceTimesheet.App.Native
{
    [Activity(Label = "Marine Maintenance Service v1.1.170615", MainLauncher = true, Icon = "@drawable/ic_launcher", Theme = "@style/MMS")]
    public class MainActivity : Activity
    {
        private ProgressDialog progress;
        private Toolbar selectProjectButton;
        private ImageButton RefreshButton;
        private ImageButton LogoutButton;

        private ExpandableListView expandableListView;
        private ExpandableListAdapter expandableListAdapter;

        private User CurrentUser;
        private ISharedPreferences prefs;

        /// <summary>
        /// Copy of the "ActiveProject" preference; 0 means no project has been chosen.
        /// </summary>
        private int ActiveProjectId = 0;
        private Project ActiveProject;

        /// <summary>
        /// Public and static, so other code can see it; true only between OnStart and OnStop of
        /// this activity.
        /// </summary>
        public static bool active = false;

        protected override void OnStart()
        {
            base.OnStart();
            active = true;

            // The project view is only for a signed-in user who is not locked; otherwise the
            // sign-in or account screen is open over this one.
            if (CurrentUser != null && !CurrentUser.Locked)
                this.UpdateView();
        }

        protected override void OnStop()
        {
            base.OnStop();
            active = false;
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Reads DataConnection.Current and discards the value, so whatever that getter does
            // runs before Forms and the preferences are set up.
            _ = DataConnection.Current;

            // Must run before Device.BeginInvokeOnMainThread is used in SyncUpdateStart.
            Forms.Init(this, bundle);

            this.prefs = PreferenceManager.GetDefaultSharedPreferences(this);

            // Falls back to 0 when the key has never been written, which leads to project
            // selection below.
            this.ActiveProjectId = this.prefs.GetInt("ActiveProject", 0);
            this.SetContentView(Resource.Layout.Main);

            this.CurrentUser = SettingsProvider.ApplicationUser;

            this.RefreshButton = this.FindViewById<ImageButton>(Resource.Id.refreshButton);
            RefreshButton.Click += RefreshButton_Click;

            this.LogoutButton = this.FindViewById<ImageButton>(Resource.Id.logoutButton);
            LogoutButton.Click += LogoutButton_Click;

            this.FindViewById<ImageButton>(Resource.Id.logButton).Click += LogEntryButton_Click;

            this.selectProjectButton = this.FindViewById<Toolbar>(Resource.Id.selectProjectButton);
            this.selectProjectButton.Enabled = true;
            this.selectProjectButton.Click += SelectProjectButton_Click;

            if (CurrentUser == null)
            {
                var logInActivity = new Intent(this, typeof(LoginActivity));
                StartActivityForResult(logInActivity, 0);
            }
            else
            {
                if (CurrentUser.Locked)
                {
                    // Makes the same call the logout handler makes after the user confirms that
                    // all device data will be cleared.
                    new DataConnection(true);
                    var accountAndDisconnect = new Intent(this, typeof(AccountAndDisconnectActivity));
                    // Request code 3: Android delivers no result for a negative one.
                    this.StartActivityForResult(accountAndDisconnect, 3);
                }
                else
                {
                    // Start the service that will handle the backgorundsync
                    this.StartService(new Intent(this, typeof(Services.SyncService)));

                    // A stored id that no longer resolves is still handled, because
                    // CreateProjectView resets it and opens selection.
                    if (this.ActiveProjectId != 0)
                    {
                        CreateProjectView();
                    }
                    else
                    {
                        Intent selectProject = new Intent(this, typeof(SelectProjectActivity));

                        this.StartActivityForResult(selectProject, 0);
                    }
                }
            }

            // Created after the routing above; in this class only SettingsButton_Click uses it.
            this.progress = new ProgressDialog(this);
            this.progress.Indeterminate = true;
            this.progress.SetProgressStyle(ProgressDialogStyle.Spinner);
        }

        private void LogoutButton_Click(object sender, EventArgs e)
        {
            var alert = new AlertDialog.Builder(this);
            alert.SetMessage("Are you sure you want to clear all data on this Device, including all unsynchronised data?");
            // After clearing data and resetting the stored project to 0, login is started with
            // request code 1, and its result reaches the final branch of OnActivityResult.
            alert.SetPositiveButton("Yes", (s, r) =>
            {
                new DataConnection(true);
                var loginActivity = new Intent(this, typeof(LoginActivity));
                var editor = this.prefs.Edit();

                editor.PutInt("ActiveProject", 0);
                editor.Apply();

                this.StartActivityForResult(loginActivity, 1);
            });

            // Choosing No only closes the dialog and leaves the data untouched.
            alert.SetNegativeButton("No", (s, r) => { });

            var dialog = alert.Create();
            dialog.Show();
        }

        private void RefreshButton_Click(object sender, EventArgs e)
        {
            // SyncUpdateStart blocks until the sync finishes, so it runs on a separate thread to
            // keep the UI responsive.
            new Thread(
                () =>
                    {
                        this.SyncUpdateStart();
                    }).Start();
        }

        private void LogEntryButton_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Debug.WriteLine("LogEntryButton_Click");
            var logEntryActivity = new Intent(this, typeof(Activities.LogEntryActivity));
            this.StartActivity(logEntryActivity);
        }

        /// <summary>
        /// Sets the progress message, and the completion callback dismisses the dialog whatever the
        /// sync stats are.
        /// </summary>
        private void SettingsButton_Click(object sender, EventArgs e)
        {
            this.progress.SetMessage("Synchronizing Projects... Please wait...");
            SyncService syncService = new SyncService();
            syncService.Sync(
                (stats) =>
                {
                    this.progress.Dismiss();
                });
        }

        private void SelectProjectButton_Click(object sender, EventArgs e)
        {
            Intent selectProject = new Intent(this, typeof(SelectProjectActivity));

            this.StartActivityForResult(selectProject, 0);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            System.Diagnostics.Debug.Write(requestCode + ", " + resultCode.ToString(), "OnActivityResult(int requestCode, Result resultCode, Intent data) " + DateTime.UtcNow.ToShortTimeString());

            if (requestCode == 3)
            {
                // A result for request code 3 always relaunches the account screen under the same
                // code, so a locked user cannot get back to the project view from it.
                var accountAndDisconnect = new Intent(this, typeof(AccountAndDisconnectActivity));
                this.StartActivityForResult(accountAndDisconnect, 3);
            }
            else if (requestCode == 0)
            {
                base.OnActivityResult(requestCode, resultCode, data);
                // Preferences are read again because the selection activity may have written a new
                // "ActiveProject" value.
                this.prefs = PreferenceManager.GetDefaultSharedPreferences(this);
                this.ActiveProjectId = this.prefs.GetInt("ActiveProject", 0);
                System.Diagnostics.Debug.WriteLine("ActiveProject: " + this.ActiveProject);

                this.CurrentUser = SettingsProvider.ApplicationUser;

                // Example: selection returns Ok with id 7, so the view is built. If it is
                // cancelled while a user is signed in, selection opens again. If no user is
                // stored, for example after login was abandoned, nothing is started.
                if (resultCode == Result.Ok && this.ActiveProjectId > 0)
                {
                    this.UpdateView();
                }
                else if (CurrentUser != null)
                {
                    Intent selectProject = new Intent(this, typeof(SelectProjectActivity));

                    this.StartActivityForResult(selectProject, 0);
                }
            }
            else
            {
                // Any other child activity (1, 2, 99) returning rebuilds the view.
                this.UpdateView();
            }
        }

        /// <summary>
        /// Runs on the worker thread. It disables refresh and shows a toast on the main thread,
        /// syncs synchronously, then queues completion on the UI thread. The queued callback
        /// captures only the returned string, so disposing the service at the end of the using
        /// block leaves it unaffected.
        /// </summary>
        private void SyncUpdateStart()
        {
            using (var syncService = new SyncService())
            {
                Device.BeginInvokeOnMainThread(
                    () =>
                    {
                        this.RefreshButton.Enabled = false;
                        Toast.MakeText(
                            this.ApplicationContext,
                            "Start updating...",
                            ToastLength.Long).Show();
                    });

                // Synchronise
                var validationMsg = syncService.SyncAsync();

                // SyncUpdateComplete touches views, so it must run on the UI thread and not on
                // this worker.
                this.RunOnUiThread(
                    () =>
                    {
                        this.SyncUpdateComplete(validationMsg);
                    });
            }
        }

        private void SyncUpdateComplete(string validationMsg)
        {
            // Rebuilds the view from the freshly synced local data before re-enabling the refresh
            // button that SyncUpdateStart disabled.
            this.CreateProjectView();
            this.RefreshButton.Enabled = true;

            Toast.MakeText(
                this.ApplicationContext,
                validationMsg,
                ToastLength.Long).Show();
        }

        private void UpdateView()
        {
            this.CreateProjectView();
        }

        // This will fill the header with Project/ship information and create the expandable listview
        private void CreateProjectView()
        {
            var projectProvider = new ProjectProvider();
            // Reloads the project on every call, so the header and list always reflect the latest
            // stored data.
            this.ActiveProject = projectProvider.Get(this.ActiveProjectId, false);

            // Check if there is an active project, if not, open the project window
            if (this.ActiveProject == null)
            {
                // A project id that cannot be found is cleared to 0, and the user is sent to
                // selection. Its Ok result comes back as request code 0.
                var editor = this.prefs.Edit();
                editor.PutInt("ActiveProject", 0);
                editor.Apply();

                this.SelectProjectButton_Click(null, null);
                return;
            }

            var tb = this.FindViewById<Toolbar>(Resource.Id.selectProjectButton);

            if (tb != null)
            {
                tb.Title = this.ActiveProject.Name;

                string s = string.Empty;

                if (this.ActiveProject.Client != null)
                    s += "Client: " + this.ActiveProject.Client.Name + " - ";

                // Example: with a client the subtitle reads "Client: <name> - Last modified:
                // <date>"; without a modify date it ends in "(Unknown)".
                s += "Last modified: " + (this.ActiveProject.ModifyDate.HasValue ? this.ActiveProject.ModifyDate.Value.ToShortDateString() : "(Unknown)");

                tb.Subtitle = s;
            }

            // A missing ship shows "(unknown)" and not an empty label.
            this.FindViewById<TextView>(Resource.Id.shipNameView).Text = this.ActiveProject.Ship == null ? "(unknown)" : this.ActiveProject.Ship.Naam;

            // A new adapter is built each time, so the list never keeps data from a previous
            // project.
            this.expandableListAdapter = new ExpandableListAdapter(this.ApplicationContext, this.ActiveProject, this);
            this.expandableListView = this.FindViewById<ExpandableListView>(Resource.Id.expandableListView);
            this.expandableListView.SetAdapter(this.expandableListAdapter);

            // Expand both groups
            this.expandableListView.ExpandGroup(0);
            // Assumes the adapter always supplies at least two groups; expanding a group index
            // that does not exist would fail.
            this.expandableListView.ExpandGroup(1);

            // Update the ExpandableListView 
            this.expandableListView.RequestLayout();
        }
    }
}
