/*
 * Shows the locally stored projects as a tappable list, lets the user filter it, and records the
 * chosen project as the active one. OnCreate reads the stored ActiveProject id, loads projects
 * from ProjectProvider and calls BuildView, which inflates one row per project into the
 * project_list layout and marks the active row. Typing in the filter box or pressing search
 * rebuilds the list from the cached projects field. Refresh runs SyncService on a worker thread,
 * then reloads projects and rebuilds on the UI thread. Tapping a row stores its id as
 * ActiveProject and closes with Result.Ok, and a confirmed logout resets ActiveProject to 0 and
 * opens LoginActivity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Android.Text;
using Android.Content.Res;
using Android.Preferences;
using ServiceTimesheet.App.Native.Providers;
using ServiceTimesheet.App.Native.Models;
using System.Threading;
using Android.Graphics;
using ServiceTimesheet.App.Native.Services;
using System.Diagnostics;
using Android.Net;

namespace ServiceTimesheet.App.Native
{
	[Activity (Label = "Marine Maintenance Service", Theme = "@style/MMS")]			
	public class SelectProjectActivity : Activity
	{
		/// <summary>
		/// Rows made by the last BuildView; once this is non-null, BuildView knows there are old
		/// rows to clear from root.
		/// </summary>
		private List<LinearLayout> items;
		private LinearLayout root;
		private LinearLayout baseListItem;
		private ISharedPreferences prefs;
		private LayoutInflater inflater;
		private TextView SelectionFilter;
		private ImageButton Search;
		private ImageButton RefreshButton;
		private ImageButton LogoutButton;
		/// <summary>
		/// Id read once in OnCreate from the ActiveProject preference, 0 when none is stored;
		/// BuildView compares each project's Id against it to mark the active row.
		/// </summary>
		private int activeProject;

		/// <summary>
		/// Full list from ProjectProvider. Filtering builds a separate list and leaves this one
		/// intact, so clearing the filter shows every project again.
		/// </summary>
		private List<Project> projects;
		protected override void OnCreate (Bundle savedInstanceState)
		{
            // Keeps the keyboard hidden when the screen opens, even though the filter box can take
            // focus.
            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
			base.OnCreate (savedInstanceState);

			prefs = PreferenceManager.GetDefaultSharedPreferences (this);
			this.SetContentView(Resource.Layout.SelectProject);

			this.activeProject = this.prefs.GetInt ("ActiveProject", 0);
			root = this.FindViewById<LinearLayout> (Resource.Id.project_list);
			baseListItem = this.FindViewById<LinearLayout> (Resource.Id.projectlist_item);
			inflater = Android.App.Application.Context.GetSystemService ("layout_inflater") as LayoutInflater;

			RefreshButton = (ImageButton)FindViewById (Resource.Id.RefreshButton);
			RefreshButton.Click += RefreshButton_Click;

			LogoutButton = (ImageButton)FindViewById (Resource.Id.buttonLogout);
			LogoutButton.Click += LogoutButton_Click;

			SelectionFilter = (TextView)FindViewById (Resource.Id.SelectionFilter);
			SelectionFilter.AfterTextChanged += SelectionFilter_AfterTextChanged;

			Search = (ImageButton)FindViewById (Resource.Id.ImageButtonSearch);
			Search.Click += Search_Click;

			// Loaded on the UI thread before BuildView runs, because BuildView iterates this list.
			ProjectProvider provider = new ProjectProvider ();
			this.projects = provider.Get ();	


			BuildView (string.Empty);
		}
		/// <summary>
		/// Only the Yes button acts. It resets the stored active project to 0 and starts
		/// LoginActivity for a result with request code 1; No closes the dialog and changes
		/// nothing.
		/// </summary>
		void LogoutButton_Click (object sender, EventArgs e)
		{
			AlertDialog.Builder alert = new AlertDialog.Builder (this); 
			alert.SetMessage ("Are you sure you want to clear all data on this Device, including all unsynchronised data?");
			alert.SetPositiveButton ("Yes", (s, r) => {

				new DataConnection(true); 

				Intent loginActivity = new Intent (this, typeof(LoginActivity));

				ISharedPreferencesEditor editor = prefs.Edit();
				editor.PutInt ("ActiveProject", 0);
				editor.Apply ();

				this.StartActivityForResult (loginActivity, 1);
			});

			alert.SetNegativeButton ("No", (s, r) => {});

			var dialog = alert.Create ();
			dialog.Show ();
		}
		/// <summary>
		/// The sync runs on a new background thread so the blocking SyncService call does not hold
		/// up the UI thread.
		/// </summary>
		void RefreshButton_Click (object sender, EventArgs e)
		{		
			ThreadStart startSync = delegate {
				SyncUpdateStart();
			};

			var thread = new System.Threading.Thread(startSync);
			thread.Start();
		}

		/// <summary>
		/// Runs on the worker thread. The button is disabled through the main-thread dispatcher,
		/// because views may only be touched on the UI thread. The sync call then blocks this
		/// thread, and its message goes to SyncUpdateComplete back on the UI thread. The service is
		/// disposed when the using block ends, after that completion has been queued.
		/// </summary>
		void SyncUpdateStart(){
			using (SyncService service = new SyncService()) {
				// Disable button
				Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
					RefreshButton.Enabled = false;
					Toast.MakeText(this.ApplicationContext, "Start updating...", ToastLength.Long).Show();
				});
				
				
				string validationMsg = service.SyncAsync();
				this.RunOnUiThread(() => {
					SyncUpdateComplete(validationMsg);
				});
			}
		}
		/// <summary>
		/// Runs on the UI thread after a sync. It reloads projects so synced changes show, then
		/// rebuilds the list unfiltered even if the filter box still holds text. Finally it
		/// re-enables refresh and shows the sync message.
		/// </summary>
		void SyncUpdateComplete(string validationMsg)
		{
			ProjectProvider provider = new ProjectProvider ();
			this.projects = provider.Get ();
			
			BuildView (string.Empty);
			
			RefreshButton.Enabled = true;
			Toast.MakeText(this.ApplicationContext, validationMsg, ToastLength.Short).Show();
		}
		
		/// <summary>
		/// Runs on every keystroke, so filtering is live and the search button gives the same
		/// result.
		/// </summary>
		void SelectionFilter_AfterTextChanged (object sender, AfterTextChangedEventArgs e)
		{
			BuildView (SelectionFilter.Text); 
		}

		/// <summary>
		/// An empty filter shows every project. Rows from the previous build are removed from root
		/// before the new rows are added to it.
		/// </summary>
		private void BuildView(string FilterText = ""){
			if (items != null) {
				root.RemoveAllViews();
			}
			items = new List<LinearLayout> ();
			// A local copy shadows the field, so a filter narrows only this build.
			var projects = this.projects;

			if(!String.IsNullOrEmpty(FilterText)){
				try{
					// Matching is a case-insensitive substring test on "Name DisplayId", the
					// client name, the ship Naam and VesselName; a missing one does not match.
					projects = (from p in this.projects where (p.Name + " " + p.DisplayId).ToUpper().Contains(FilterText.ToUpper()) || (p.Client != null && !String.IsNullOrEmpty(p.Client.Name) && p.Client.Name.ToUpper().Contains(FilterText.ToUpper())) || (p.Ship != null && !String.IsNullOrEmpty(p.Ship.Naam) && p.Ship.Naam.ToUpper().Contains(FilterText.ToUpper()))  || (!String.IsNullOrEmpty(p.VesselName) && p.VesselName.ToUpper().Contains(FilterText.ToUpper())) select p).ToList (); 
				}catch(Exception ex){
					// If the query throws, the error is logged and every project is shown rather
					// than none.
					System.Diagnostics.Debug.Write(ex," BuildView(String FilterText)");
					projects = this.projects;
				}
			}

			foreach (Project entry in projects) {

				// Inflated without a parent. If the result is not a LinearLayout it becomes null,
				// and that project gets no row.
				var item = inflater.Inflate (Resource.Layout.ProjectListItem, null) as LinearLayout;
				if (item != null) {
					// Example: with activeProject 12, a project with Id 12, DisplayId A1 and Name
					// Pump shows as "A1: Pump (Active)"; any other project shows as just "A1:
					// Pump".
					if (entry.Id == this.activeProject) {
						item.FindViewById<TextView> (Resource.Id.listitem_project_name_txt).Text = entry.DisplayId + ": " + entry.Name +" (Active)";
					}else{
						item.FindViewById<TextView> (Resource.Id.listitem_project_name_txt).Text = entry.DisplayId + ": " + entry.Name;
					}

					// Example: vessel X and client Y give "Vessel: X Client: Y - Last modified: "
					// plus the short date. With no Client the client part is dropped, and a null
					// ModifyDate shows "(Unknown)".
					var details = "";
					details += "Vessel: " + entry.VesselName + " ";
					details += entry.Client != null ? ("Client: " + entry.Client.Name + " - ") : "";
					details += "Last modified: " + (entry.ModifyDate != null ? entry.ModifyDate.Value.ToShortDateString () : "(Unknown)");
					item.FindViewById<TextView> (Resource.Id.listitem_project_modifydate_txt).Text = details;

					// In C# 5 and later, foreach gives each iteration its own entry variable, so
					// each row's handler reports its own project id.
					item.Click += (s, ev) => {
						Item_Click (entry.Id);
					};

					items.Add (item);
					root.AddView (item);
				}
			}
		}

		void Search_Click (object sender, EventArgs e)
		{
			BuildView (SelectionFilter.Text); 
		}

		/// <summary>
		/// Marks a row as selected by giving it the selected background drawable and setting both
		/// of its text views to white.
		/// </summary>
		public void setAsSelected(LinearLayout listitem) {
			listitem.SetBackgroundResource (Resource.Drawable.SelectedListBackground);
			listitem.FindViewById<TextView> (Resource.Id.listitem_project_name_txt).SetTextColor (Color.White);
			listitem.FindViewById<TextView> (Resource.Id.listitem_project_modifydate_txt).SetTextColor (Color.White);
		}

		/// <summary>
		/// Apply writes the preference in the background. The activity then returns Result.Ok to
		/// whoever started it and closes.
		/// </summary>
		private void Item_Click(int ProjectId)
		{
			ISharedPreferencesEditor editor = prefs.Edit();
			editor.PutInt("ActiveProject", ProjectId);
			editor.Apply();

			this.SetResult(Result.Ok);	
			Debug.WriteLine("ActiveProject: " + ProjectId);
			this.Finish();
		}

		// The activity is released once Android has destroyed it, not while its life cycle still runs.
		protected override void OnDestroy ()
		{
			base.OnDestroy ();
			this.Dispose ();
		}
	}
}
