/*
 * Shows and edits one timesheet for a ship project. It reads ids from the launching intent and
 * either loads a stored timesheet from TimeSheetProvider or builds a new "Open" one. It then binds
 * the timesheet to the header fields, the engine spinner and an expandable list of entries. Each
 * header edit is copied straight into the Timesheet model, so the model matches the screen
 * whenever CreateUpdate stores it. Save, Submit and the service report button all write through
 * the providers. The service report path also finds or creates the matching ServiceReport and
 * opens ServicereportActivity with request code 2, whose result this activity passes back to its
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.OS;
using Android.Content;

using ServiceTimesheet.App.Native.Models;
using ServiceTimesheet.App.Native.Providers;
using Android.Views;
using Android.Widget;
using Android.Graphics;

namespace ServiceTimesheet.App.Native.Activities
{
	[Activity (Label = "Marine Maintenance Service",
		Theme = "@style/MMS")]			
	public class TimesheetActivity : Activity
	{
		/// <summary>
		/// The model on screen; CreateUpdateView and UpdateTimeSheet replace it, and the list
		/// adapter receives it.
		/// </summary>
		public Timesheet Timesheet { get; set; }
		/// <summary>
		/// Engines of the ship; spinner positions index this list directly.
		/// </summary>
		private List<Engine> Engines;
		private TimesheetChildrenAdapter adapter;
		/// <summary>
		/// Server id; 0 means the timesheet has none yet.
		/// </summary>
		private int timesheetId;
		/// <summary>
		/// Local storage id; 0 means not stored locally yet. CreateUpdate sets it after the first
		/// local create.
		/// </summary>
		private int timesheetLocalId;
		private int projectId;
		private int shipId;
		private TimeSheetProvider provider; 
		public static bool created = false;
		/// <summary>
		/// Static, so shared by every instance; true between OnStart and OnStop.
		/// </summary>
		public static bool active = false;
		// Button
		private ImageButton Submit;
		private ImageButton Save;
		private ImageButton Cancel;
		private ImageButton ServiceReport;
		// Header
		private EditText EngineType;
		private EditText SerialNumber;
		private EditText RunningHours;
		private EditText Location;
		private EditText Description;
		private EditText SheetNumber;
		// List
		private ExpandableListView TimesheetChildren;
		// Engine Spinner
		private Spinner EngineSpinner;

		protected override void OnCreate( Bundle savedInstanceState )
		{
			// SetContentView must run before the FindViewById calls, and the views must be found
			// before CreateUpdateView fills them.
			base.OnCreate (savedInstanceState);
			provider = new TimeSheetProvider ();

			// Get the values from the intent.
			SetContentView (Resource.Layout.Timesheet);
			// A missing extra defaults to 0; when both ids are 0, CreateUpdateView builds a new
			// timesheet instead of loading one.
			timesheetId = Intent.GetIntExtra ("TimesheetId", 0);
			timesheetLocalId = Intent.GetIntExtra ("TimesheetLocalId", 0);
			projectId = Intent.GetIntExtra("ProjectId", 0);
			shipId = Intent.GetIntExtra ("ShipId", 0);
			// Get View elements from xml.
			Submit = FindViewById<ImageButton>(Resource.Id.TimesheetSubmit);
			ServiceReport = FindViewById<ImageButton> (Resource.Id.TimesheetServiceReport);
			TimesheetChildren = FindViewById<ExpandableListView>(Resource.Id.TimesheetChildren);
			Save = FindViewById<ImageButton>(Resource.Id.TimesheetSave);
			Cancel = FindViewById<ImageButton>(Resource.Id.TimesheetCancel);
			EngineSpinner = FindViewById<Spinner> (Resource.Id.TimesheetEngineSpinner);
			EngineType = FindViewById<EditText>(Resource.Id.TimesheetEngineType);
			SerialNumber = FindViewById<EditText>(Resource.Id.TimesheetSerialNumber);
			RunningHours = FindViewById<EditText>(Resource.Id.TimesheetRunningHours);
			Location = FindViewById<EditText>(Resource.Id.TimesheetLocation);
			Description = FindViewById<EditText>(Resource.Id.TimesheetDescription);
			SheetNumber = FindViewById<EditText>(Resource.Id.TimesheetSheetNumber);

			// Setup the view with the given data.
			CreateUpdateView (timesheetId, shipId);

			// Handlers are attached only after CreateUpdateView has filled the fields, so that
			// initial filling does not run updateModelFromView.
			Submit.Click +=Submit_Click;
			ServiceReport.Click += ServiceReport_Click;
			TimesheetChildren.GroupClick += TimesheetActivity_GroupClick;
			Save.Click += TimesheetActivity_Save;
			Cancel.Click += TimesheetActivity_Cancel;
			// For spinner
			EngineSpinner.ItemSelected += Spinner_ItemSelected;
			// For GUI updates
			EngineType.AfterTextChanged += TimesheetActivity_AfterTextChanged;
			SerialNumber.AfterTextChanged += TimesheetActivity_AfterTextChanged;
			RunningHours.AfterTextChanged += TimesheetActivity_AfterTextChanged;
			Description.AfterTextChanged += TimesheetActivity_AfterTextChanged;
			Location.AfterTextChanged += TimesheetActivity_AfterTextChanged;
			SheetNumber.AfterTextChanged += TimesheetActivity_AfterTextChanged;
		}

		protected override void OnStart ()
		{
			base.OnStart ();
			active = true;
		}
		protected override void OnStop ()
		{
			base.OnStop ();
			active = false;
		}
		// Validates if there are any hours to be reported. 
		private void ServiceReport_Click (object sender, EventArgs e)
		{	// Update to database
			// Saving first means the sum below sees the current view values, and a new timesheet
			// has a local id before the report lookup.
			CreateUpdate();
			// Go to Service Report activity.
			if (Timesheet.Entries.Sum (s => s.workedTotal + (s.WaitAndTravelDuration.HasValue ? s.WaitAndTravelDuration.Value : 0))  > 0) {
				// A local id of -1, stored by CreateUpdate from the provider's Create, is treated
				// as a failed save.
				if (this.timesheetLocalId == -1) {
					Android.App.AlertDialog.Builder builder = new AlertDialog.Builder(this);
					builder.SetMessage ("Unable to save timesheet please check all values and try again.");
					builder.Create ().Show ();
				} else {
					// Check if we have a Service Report.
					ServiceReportProvider serviceProvider = new ServiceReportProvider ();
					// All reports are fetched and matched in memory.
					List<ServiceReport> serviceList = serviceProvider.Get();
					// A report belongs to this timesheet if either the server id (when it has one) or
					// the local id matches. This way a timesheet that has not been synced yet still
					// finds its report, and not that of another unsynced timesheet.
					ServiceReport serviceReport = serviceList.FirstOrDefault (m => ((this.timesheetId != 0 && m.TimesheetId == this.timesheetId) || (m.TimesheetLocalId == this.timesheetLocalId)));
					// If we don't create a dummy server report with nothing but minimal values
					if (serviceReport == null) {
						// Create a service Report
						serviceReport = new ServiceReport ();
						serviceReport.TimesheetId = this.timesheetId;
						serviceReport.TimesheetLocalId = this.timesheetLocalId;
						serviceReport.ProjectId = this.projectId;
						serviceReport.Comments = this.Timesheet.Description;
						int tmp = 0;
						// RunningHours is text and only a whole number parses. For example, "1200"
						// sets 1200, while "1200.5" or an empty field leaves the report's value
						// unchanged.
						if(int.TryParse(this.Timesheet.RunningHours, out tmp)) {
							serviceReport.RunningHours = tmp;
						}
						if (this.Engines != null) {
							// The engine is matched by serial number to copy its engine number;
							// with no match EngineData stays unset.
							Engine engine = Engines.FirstOrDefault (f => f.SerialNumber == Timesheet.SerialNumber);
							if (engine != null) {
								serviceReport.EngineData = engine.EngineNumber;
							}
						}
						serviceReport.SerialNumber = this.Timesheet.SerialNumber;
						serviceReport.Type = this.Timesheet.EngineTypes;
						int serviceReportLocalId;
						serviceProvider.Create (serviceReport, out serviceReportLocalId, LocalModelState.LocalyCreated);
						// The list is read again with the same match so that serviceReport carries
						// the stored Id and LocalId sent in the intent below.
						serviceList = serviceProvider.Get();
						serviceReport = serviceList.FirstOrDefault (m => ((this.timesheetId != 0 && m.TimesheetId == this.timesheetId) || (m.TimesheetLocalId == this.timesheetLocalId)));
						// Only the in-memory timesheet changes here; this method does not store it
						// again.
						Timesheet.Status = "ServiceReport";
					} else {
						serviceReport.Comments = this.Timesheet.Description;
						int tmp = 0;
						if (int.TryParse (this.Timesheet.RunningHours, out tmp)) {
							serviceReport.RunningHours = tmp;
						}
						if (this.Engines != null) {
							Engine engine = Engines.FirstOrDefault (f => f.SerialNumber == Timesheet.SerialNumber);
							if (engine != null) {
								serviceReport.EngineData = engine.EngineNumber;
							}
						}
						serviceReport.SerialNumber = this.Timesheet.SerialNumber;
						serviceReport.Type = this.Timesheet.EngineTypes;
						// An existing report gets the current header values and is marked as
						// locally changed.
						serviceProvider.Update (serviceReport,LocalModelState.LocalyChanged);
					}
					// Open new window with the Service Report
					if (serviceReport != null) {
						Intent intent = new Intent (this.ApplicationContext, typeof(ServicereportActivity));
						intent.PutExtra ("ServiceReportId", serviceReport.Id);
						intent.PutExtra ("ServiceReportLocalId", serviceReport.LocalId);
						intent.PutExtra ("ShipId", this.shipId);
						intent.PutExtra ("ProjectId", this.projectId);
						// OnActivityResult recognises the service report by request code 2.
						StartActivityForResult (intent, 2);
					}
				}
			} else {
				Android.App.AlertDialog.Builder builder = new AlertDialog.Builder(this);
				builder.SetMessage("Total worked hours cannot be 0.");
				builder.Create().Show();
			}
			
		}

		/// <summary>
		/// Submit uses two dialogs: a yes/no confirmation, then a choice between adding CC
		/// addresses and sending to the client only. Both final choices set Submit, set the status
		/// to "Pending Approval", store the timesheet and close with Ok. An invalid CC address
		/// shows a toast and submits nothing.
		/// </summary>
		void Submit_Click (object sender, EventArgs e)
		{ 
			// Create confirmation dialog.
			 Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);
			builder.SetMessage("Are you sure you want to send this Timesheet to the Client?");
			builder.SetPositiveButton("Yes", delegate {
				// Create Comfirmation dialog for cc.
				Android.App.AlertDialog.Builder ccbuilder = new Android.App.AlertDialog.Builder(this);
				ccbuilder.SetMessage("Send CC to:");
				// Create view for cc text.
				EditText emailForCC = new EditText(this.ApplicationContext);
				emailForCC.SetTextColor(Color.Black);
				LinearLayout.LayoutParams layoutParams = new LinearLayout.LayoutParams (
					LinearLayout.LayoutParams.FillParent, LinearLayout.LayoutParams.FillParent);
				layoutParams.SetMargins(10,10,10,10);
				emailForCC.SetPadding(11,11,11,11);
				emailForCC.LayoutParameters = layoutParams;
				ccbuilder.SetView(emailForCC);
				// Positive action include cc
				ccbuilder.SetPositiveButton("Include CC", delegate {
					// An empty result means every address passed.
					string result = TimesheetActivity.validateEmail(emailForCC.Text);
					if (!string.IsNullOrEmpty(result)) {
						Toast.MakeText (this.ApplicationContext, result, ToastLength.Long).Show ();
					} else {
					    Timesheet.CCAdress = emailForCC.Text;  
						Timesheet.Submit = true;
						Timesheet.Status = "Pending Approval";
						provider.Update (Timesheet, LocalModelState.LocalyChanged,false);
						SetResult (Result.Ok);
					    Finish ();
					}
				});
				// No include cc
				ccbuilder.SetNegativeButton("Just to the Client", delegate {
					// Clearing CCAdress drops any address stored earlier.
					Timesheet.CCAdress = "";  
					Timesheet.Submit = true;
					Timesheet.Status = "Pending Approval";
					provider.Update (Timesheet, LocalModelState.LocalyChanged,false);
					SetResult (Result.Ok);
				    Finish ();
				});
				// Show cc dialog.
				ccbuilder.Create().Show();
			});
			// Do nothing.
			builder.SetNegativeButton("No", delegate { });
			// Show confirmation dialog.
			builder.Create().Show();



		}
		// Validate for one or more emails seperated by a comma
		static public string validateEmail(string email) {
			if (!string.IsNullOrEmpty(email)) {
				// The local part is letters, digits, _, + or - in dot-separated runs. The domain
				// must contain at least one dot.
				string MatchEmailPattern =@"^[a-z0-9_+-]+([.][a-z0-9_+-]+)*@[a-z0-9-]+([.][a-z0-9-]+)+$";
				string[] split = email.Split(',');
				foreach(string s in split) {
					var match = System.Text.RegularExpressions.Regex.Match (s.Trim(  ), MatchEmailPattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
					if (!match.Success) {
						return "Invalid email address: \"" + s.Trim() + "\"";
					}
				}
				
			} 
			else {
				return "No email address was supplied";
			}
			return "";
		}
		/**
	 * Method to create or update the view of the project activity
	 */
		private void CreateUpdateView(int timesheetId, int shipId) {
			// Update UI with old or new Timesheet.
			// Get the TimeSheetProvider to get the Timesheet to show.
			
			if (timesheetId != 0 || timesheetLocalId != 0) {
				// Initialize the data
				Timesheet = provider.Get (timesheetId == 0 ? this.timesheetLocalId : this.timesheetId, timesheetId == 0);
			} else {
				// Create a new Timesheet
				Timesheet = new Timesheet ();
				// A new timesheet needs empty lists, because the adapter and the hours sum in
				// ServiceReport_Click read them.
				Timesheet.Entries = new List<TimesheetEntry> ();
				Timesheet.Pictures = new List<TimesheetPicture>();
				Timesheet.ProjectId = this.projectId;
				Timesheet.ProjectName = new ProjectProvider ().Get (this.projectId, false).Name;
				Timesheet.ExecutedByName = SettingsProvider.ApplicationUser.UserName;
				Timesheet.Status = "Open";
			}
			// Engines are loaded after the timesheet, since InitView needs both.
			Engines = new ShipProvider().GetForShip(shipId);

			// setup the UI
			InitView ();
		}
		/**
	 * Initializes the view, has to be done after the data has been initialized
	 */
		private void InitView() {
			// InitView also runs after returning from the service report, so a new adapter
			// replaces the old one each time.
			adapter = new TimesheetChildrenAdapter (this.ApplicationContext, Timesheet, this);
			TimesheetChildren.SetAdapter (adapter);
			/*
			 * Will expand timesheet header entries.
			 */
			TimesheetChildren.ExpandGroup (0);
			// The list height is recomputed after the adapter is set and group 0 is expanded.
			setListViewHeight ();
			// Items are engine types in Engines order, so a spinner position is also an index into
			// Engines.
			EngineSpinner.Adapter = new ArrayAdapter (this, Resource.Layout.spinner_item, Engines.Select(m=> m.EngineType).ToArray());
			int index = Engines.FindIndex (f => f.SerialNumber == Timesheet.SerialNumber);
			// An engine with the timesheet's serial number is selected by its index. If no engine
			// matches but a serial number is set, position 1 is selected. With an empty serial
			// number the spinner keeps its first item.
			if (index == -1) {
				if ((!string.IsNullOrEmpty(Timesheet.SerialNumber))) {
					EngineSpinner.SetSelection (1);
				}
			} else {
				EngineSpinner.SetSelection (index);
			}
			if (Timesheet != null) {
				// The approval comment shows only when both fields are set and the approver name
				// is longer than one character; otherwise both views are hidden.
				if(Timesheet.ApproveName != null  && Timesheet.ApproveComment != null &&Timesheet.ApproveName.Length>1) {
					FindViewById<TextView> (Resource.Id.TimesheetComment).Text = "Comment by " + Timesheet.ApproveName;
					FindViewById<TextView> (Resource.Id.TimesheetCommentText).Text = Timesheet.ApproveComment;
				} else {
					FindViewById<TextView> (Resource.Id.TimesheetComment).Visibility = ViewStates.Gone;
					FindViewById<TextView> (Resource.Id.TimesheetCommentText).Visibility = ViewStates.Gone;
				}
				// Ship and Executed
				FindViewById<TextView> (Resource.Id.TimesheetShip).Text = Timesheet.ProjectName;
				FindViewById<TextView> (Resource.Id.TimesheetExecutedBy).Text = Timesheet.ExecutedByName;
				// Engine
				EngineType.Text = Timesheet.EngineTypes;
				SerialNumber.Text = Timesheet.SerialNumber;
				RunningHours.Text = Timesheet.RunningHours;
				Location.Text = Timesheet.JobLocation;
				Description.Text = Timesheet.Description;
				SheetNumber.Text = Timesheet.SheetNumber;

				// Settings
				if (!Timesheet.Editable) {
					EngineType.Enabled = false;
					SerialNumber.Enabled = false;
					RunningHours.Enabled = false;
					Location.Enabled = false;
					Description.Enabled = false;
					SheetNumber.Enabled = false;
					EngineSpinner.Visibility = ViewStates.Invisible;
					FindViewById<TextView> (Resource.Id.TimesheetTextView1).Visibility = ViewStates.Invisible;
					Save.Visibility = ViewStates.Invisible;
				} else {
					EngineType.Enabled = true;
					SerialNumber.Enabled = true;
					RunningHours.Enabled = true;
					Location.Enabled = true;
					Description.Enabled = true;
					SheetNumber.Enabled = true;
					this.EngineSpinner.Visibility = ViewStates.Visible;
					FindViewById<TextView> (Resource.Id.TimesheetTextView1).Visibility = ViewStates.Visible;
					Save.Visibility = ViewStates.Visible;
				}
				// Submit visibility depends only on IsSigned, not on Editable.
				if (!Timesheet.IsSigned) {
					this.Submit.Visibility = ViewStates.Visible;
				} else
					this.Submit.Visibility = ViewStates.Invisible;
			}
		}
		private void TimesheetActivity_GroupClick(object sender, ExpandableListView.GroupClickEventArgs e) {
			// Collapses and expand groups.
			if (TimesheetChildren.IsGroupExpanded (e.GroupPosition))
				TimesheetChildren.CollapseGroup (e.GroupPosition);
			else
				TimesheetChildren.ExpandGroup (e.GroupPosition);
			// The height must be recomputed after every toggle, because the list does not size
			// itself here.
			setListViewHeight ();
		}
		/* 
		 * The number 1.1f is just a indication that we there is 10% more space between
		 * the entries for a bit more aesthetic appealing UI
		 * I did it in order to calculate the right height for the expanded ListView since we are inside another view.
		 */
		private void setListViewHeight ()
		{
			// Each group and child view is measured at exactly the list's width with an
			// unspecified height (spec 0), and the heights are summed.
			int totalHeight = 0;
			int spec = View.MeasureSpec.MakeMeasureSpec(TimesheetChildren.Width, MeasureSpecMode.Exactly);
			for (int i = 0; i < adapter.GroupCount; i++) {
				View groupItem = adapter.GetGroupView(i, false, null, TimesheetChildren);
				groupItem.Measure(spec, 0);
				totalHeight += groupItem.MeasuredHeight;

				for (int j = 0; j < adapter.GetChildrenCount(i); j++) {
					View listItem = adapter.GetChildView(i, j, false, null, TimesheetChildren);
					listItem.Measure(spec, 0);
					// Casting truncates. For example, 50 gives 55 and 45 gives 49.
					totalHeight += (int)(listItem.MeasuredHeight*1.1f);
				}
			}
			// One divider goes between each pair of groups. For example, two 40 px groups and one
			// 50 px child give 40+40+55 = 135, plus one 2 px divider = 137.
			int height = totalHeight + (TimesheetChildren.DividerHeight * (adapter.GroupCount - 1));
			if (height < 10)
			{
				// A near-zero result, such as no groups or no measured rows, falls back to a fixed
				// 150.
				height = 150;
			}
			// The existing layout params are changed in place, so RequestLayout is needed to apply
			// them.
			TimesheetChildren.LayoutParameters.Height = height;
			TimesheetChildren.RequestLayout();
		}

		// Do updates from view changes
		private void TimesheetActivity_AfterTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e) {
			// Every change in any header field copies all six fields into the model.
			this.updateModelFromView();
		}
		// Spinner for selecting engines
		private void Spinner_ItemSelected (object sender, AdapterView.ItemSelectedEventArgs e)
		{
			System.Diagnostics.Debug.Write ("Selected Id: " + e.Id, "Spinner_ItemSelected");
			// e.Id is used as an index into Engines; for an ArrayAdapter it equals the position.
			Engine engine = Engines [(int)e.Id];
			if (engine.Name == "Unkown") {
				// An engine named "Unkown" writes the timesheet's own values back instead of the
				// engine's. Setting Text fires AfterTextChanged, which updates the model as well.
				this.SerialNumber.Text = Timesheet.SerialNumber;
				this.EngineType.Text = Timesheet.EngineTypes;
			} else {
				this.SerialNumber.Text = engine.SerialNumber;
				this.EngineType.Text = engine.EngineType;
			}
		}
		public void updateModelFromView() {
			// These fields are not bound to the model in any other way, so this must run before
			// every store.
			Timesheet.EngineTypes = EngineType.Text;
			Timesheet.SerialNumber = SerialNumber.Text;
			Timesheet.RunningHours = RunningHours.Text;
			Timesheet.JobLocation = Location.Text;
			Timesheet.Description = Description.Text;
			Timesheet.SheetNumber = SheetNumber.Text;
		}

		public void UpdateTimeSheet(Timesheet model) {
			// Ids are taken from the model so that later service report matching and the reload in
			// OnActivityResult use them.
			Timesheet = model;
			timesheetLocalId = model.LocalId;
			timesheetId = model.Id;
			
		}

		void TimesheetActivity_Save (object sender, EventArgs e)
		{
			// Stores the timesheet, then closes with Ok.
			this.CreateUpdate ();
			Toast.MakeText (this.ApplicationContext, "Timesheet saved", ToastLength.Long).Show ();
			SetResult (Result.Ok);
			Finish ();
		}
		/*
		 *  Create or Update the Timesheet.
		 */
		private void CreateUpdate() {
			updateModelFromView ();
			// LocalId 0 means the timesheet has never been stored locally. Create returns the new
			// local id, which goes onto the model and into the id fields.
			if (Timesheet.LocalId == 0) {
				timesheetLocalId = new TimeSheetProvider ().Create (Timesheet, LocalModelState.LocalyChanged,true);
				Timesheet.LocalId = this.timesheetLocalId;
				UpdateTimeSheet (Timesheet);
			} else {
				List<TimesheetEntry> tmp = Timesheet.Entries;
				// Entries are left out of this update and put back afterward, so the list and the
				// hours sum still see them.
				Timesheet.Entries = null;
				new TimeSheetProvider().Update(Timesheet,LocalModelState.LocalyChanged, false);
				Timesheet.Entries = tmp;
			}
		}

		void TimesheetActivity_Cancel (object sender, EventArgs e)
		{
			// Closes without storing; edits held only in the model are lost.
			SetResult (Result.Canceled);
			Finish();
		}
		// Receives result from SerivceReport activity. 
		protected override void OnActivityResult (int requestCode, Result resultCode, Intent data)
		{
			// A result from the service report is passed on to this activity's caller, and this
			// activity finishes too.
			if (requestCode == 2) {
				// Then a Submit was done from Service Report.
				SetResult(resultCode);
				Finish ();
			}
			System.Diagnostics.Debug.Write(string.Format("{0}-{1}",requestCode, (int)resultCode), "TimesheetActivity - OnActivityResult");
			// Runs for every request code and rebuilds the view from storage using the current
			// ids.
			this.CreateUpdateView (this.timesheetId, this.shipId);
		}
	}
}
