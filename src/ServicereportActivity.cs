/*
 * Views and edits one service report. LoadPreferences takes the project id from shared
 * preferences, falling back to the intent, plus the report and ship ids from the intent.
 * InitializeView finds the views and gates Submit by the Manager role. GetEntity then loads or
 * creates the report, and BindEntity fills the views and the task and material list. Field and
 * checkbox events copy input back into entity once binding has finished. Save stores the report
 * through ServiceReportProvider, Submit marks it for sending with an optional CC list and saves
 * the same way, and results from child screens rebind it.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Preferences;
using ServiceTimesheet.App.Native.Providers;
using ServiceTimesheet.App.Native.Services;
using ServiceTimesheet.App.Native.Models;
using Android.Graphics;

namespace ServiceTimesheet.App.Native
{
	[Activity (Label = "Harbor Engine Care", Theme = "@style/MMS")]
	public class ServicereportActivity : Activity
	{
		/// <summary>
		/// Set in OnStart and cleared in OnStop; being static, it is one flag shared by all
		/// instances of this screen.
		/// </summary>
		public static bool active = false;

		private ISharedPreferences prefs;
		private bool changed = false;
		/// <summary>
		/// Stays false until BindEntity has finished, so change events fired while the views are
		/// being filled are not copied into entity.
		/// </summary>
		private bool validate = false;
		private int ProjectId;
		private int ServiceReportId;
		private int ServiceReportLocalId;
		private ServicereportChildrenAdapter adapter;
		private ServiceReportProvider provider;
		public ServiceReport entity;
		private Engine engine;
		private Project project;

		protected override void OnStart()
		{
			base.OnStart();
			active = true;
		}
		protected override void OnStop ()
		{
			base.OnStop ();
			active = false;
		}


	
		protected override void OnCreate (Bundle savedInstanceState)
		{
			// Keeps the on-screen keyboard hidden when the screen opens, even though several
			// fields are editable.
			this.Window.SetSoftInputMode (SoftInput.StateAlwaysHidden);
			base.OnCreate (savedInstanceState);
			LoadPreferences ();
			SetContentView (Resource.Layout.serviceReportLayout);

			InitializeView();

		}


		private void InitializeView(){
			
			Work_Description = FindViewById<EditText> (Resource.Id.serviceReportWorkDescription);
			Work_Description.AfterTextChanged += Value_AfterTextChanged;
			// Comments gets no watcher and SetEntityFromView never reads it, so it only shows the
			// stored value.
			Comments = FindViewById<EditText> (Resource.Id.serviceReportComments);
			Comments2 = FindViewById<EditText> (Resource.Id.serviceReportComments2);
			Comments2.AfterTextChanged += Value_AfterTextChanged;
			RunningHours = FindViewById<EditText> (Resource.Id.serviceReportRunningHours);
			RunningHours.AfterTextChanged += Value_AfterTextChanged;

			Vessel = FindViewById<TextView> (Resource.Id.serviceReportVessel);
			Project = FindViewById<TextView> (Resource.Id.serviceReportProject);
			Timesheet = FindViewById<TextView> (Resource.Id.serviceReportTimesheet);
			EngineName = FindViewById<TextView> (Resource.Id.serviceReportEngineName);
			EngineType = FindViewById<TextView> (Resource.Id.serviceReportEngineType);
			EngineSerialNumber = FindViewById<TextView> (Resource.Id.serviceReportEngineSerial);

			Assembly = FindViewById<CheckBox> (Resource.Id.serviceReportAssemly);
			Assembly.CheckedChange += Value_CheckedChange;
			Maintenance = FindViewById<CheckBox> (Resource.Id.serviceReportMaintenance);
			Maintenance.CheckedChange += Value_CheckedChange;
			Warrenty = FindViewById<CheckBox> (Resource.Id.serviceReportWarrenty);
			Warrenty.CheckedChange += Value_CheckedChange;
			Work_Ready = FindViewById<CheckBox> (Resource.Id.serviceReportWorkReady);
			Work_Ready.CheckedChange += Value_CheckedChange;

			ServiceReportChildren = FindViewById<ExpandableListView> (Resource.Id.serviceReportList);

			Save = FindViewById<ImageButton> (Resource.Id.btnSaveGlobal);
			Cancel = FindViewById<ImageButton> (Resource.Id.btnCancelGlobal);
			Submit = FindViewById<ImageButton> (Resource.Id.btnSubmitGlobal);

			Save.Click += Save_Click;
			Cancel.Click += Cancel_Click;

			// Only users whose roles include Manager get a working Submit button; others see none,
			// and a null role list counts as having no role.
			if (SettingsProvider.ApplicationUser.UserRoles != null && SettingsProvider.ApplicationUser.UserRoles.Contains ("Manager"))
				Submit.Click += Submit_Click;
			else {
				Submit.Enabled = false;
				Submit.Visibility = ViewStates.Invisible;
			}

			if (provider == null)
				provider = new ServiceReportProvider ();
			GetEntity ();
			// GetEntity may already have called Finish for a missing report; returning here keeps
			// the code below from using a null entity.
			if (entity == null)
				return;
			setListViewHeight (ServiceReportChildren, 0);

			// A report that is not editable becomes read-only: its inputs are disabled and Save
			// and Submit are hidden, leaving Cancel as the way out.
			if (!entity.Editable) {
				Work_Description.Enabled = false;
				Comments2.Enabled = false;
				RunningHours.Enabled = false;
				Assembly.Enabled = false;
				Maintenance.Enabled = false;
				Warrenty.Enabled = false;
				Work_Ready.Enabled = false;

				Save.Enabled = false;
				Submit.Enabled = false;
				Submit.Visibility = ViewStates.Invisible;
				Save.Visibility = ViewStates.Invisible;
			}
		}

		void Submit_Click (object sender, EventArgs e)
		{
			// The role test is repeated at click time, so a user without Manager only sees a
			// toast.
			if (SettingsProvider.ApplicationUser.UserRoles != null && SettingsProvider.ApplicationUser.UserRoles.Contains ("Manager")) {
				AlertDialog.Builder builder = new AlertDialog.Builder (this);

				builder.SetMessage ("Are you sure you want to send this servicereport to the Client?");
				builder.SetPositiveButton ("Yes", (s, r) => {
						
					// Ask for CC address
					AlertDialog.Builder ccBuilder = new AlertDialog.Builder(this);
					ccBuilder.SetMessage("Send CC to:");
					EditText input = new EditText(ApplicationContext);
					LinearLayout.LayoutParams _lparams = new LinearLayout.LayoutParams (LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent);
					_lparams.SetMargins (10, 10, 10, 10);
					input.SetPadding(11, 11, 11, 11);
					input.LayoutParameters = _lparams; 
					input.SetTextColor(Color.Black);
					ccBuilder.SetView(input); 
					// Include validates the typed list; on an error the toast is shown, the dialog
					// closes and nothing is submitted. An empty field passes validateEmail, so
					// Include with nothing typed submits with an empty CC, like Just Client.
					ccBuilder.SetPositiveButton("Include", (i, a) => {
						// Check email
						string result = validateEmail(input.Text);


						// Get value
						if (!String.IsNullOrEmpty(result)) {
							Toast.MakeText (ApplicationContext, result, ToastLength.Long).Show();
						}else{

						// The timesheet is updated before the report, which is stored with
						// Submit set as Save stores it; the screen closes only if that works.
						entity.CCAdress = input.Text;
						entity.Submit = true;
								
						new TimeSheetProvider().Update( entity.Timesheet, LocalModelState.LocalyChanged, false);
						Save_Click (this, EventArgs.Empty);
						}
					});
					// Just Client clears any CC and submits at once, without validation.
					ccBuilder.SetNegativeButton("Just Client", (i,b) => {

						entity.CCAdress = "";
						entity.Submit = true;

						new TimeSheetProvider().Update( entity.Timesheet, LocalModelState.LocalyChanged, false);
						Save_Click (this, EventArgs.Empty);
						});
					ccBuilder.Create().Show();
				});
				builder.SetNegativeButton ("No", (s, r) => {});					
				builder.Create ().Show ();
			} else {
				Toast.MakeText (ApplicationContext, "You do not have the required permissions to send service reports" , ToastLength.Long).Show ();
			}
		}

		public static string validateEmail(string email)
		{
			if (!String.IsNullOrEmpty(email)) {
				string expression = @"^[a-z0-9_+-]+([.][a-z0-9_+-]+)*@[a-z0-9-]+([.][a-z0-9-]+)+$";
				string [] mails = email.Split (new char[]{ ',' });
				foreach (string mail in mails) {
					var isValid = System.Text.RegularExpressions.Regex.Match (mail.Trim () , expression, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
					if (!isValid.Success) {
						return "Invalid email address: \"" + mail.Trim() + "\"";
					}
				}
			}
			return "";
		}

		/// <summary>
		/// The same handler is hooked to all four checkboxes; it only marks the report changed and
		/// copies the view back.
		/// </summary>
		void Value_CheckedChange (object sender, CompoundButton.CheckedChangeEventArgs e)
		{
			changed = true;
			SetEntityFromView ();
		}


		void Value_AfterTextChanged (object sender, Android.Text.AfterTextChangedEventArgs e)
		{
			changed = true;
			SetEntityFromView();
		}
		private void Cancel_Click (object sender, EventArgs e)
		{
			if (changed) {
				AlertDialog.Builder builder = new AlertDialog.Builder (this);
			
				builder.SetMessage ("Are you sure you want to discard changes?");
				builder.SetPositiveButton ("Yes", (s, r) => {
					SetResult (Android.App.Result.Canceled);
					Finish ();
				});

				builder.SetNegativeButton ("No", (s, r) => {});
				builder.Create ().Show ();
			} else {
				SetResult (Android.App.Result.Canceled);
				Finish ();
			}
		}

		private EditText Work_Description;
		private EditText Comments;
		private EditText Comments2;
		private EditText RunningHours;
		private TextView Vessel;
		private TextView Project;
		private TextView Timesheet;
		private TextView EngineName;
		private TextView EngineType;
		private TextView EngineSerialNumber;
		private CheckBox Assembly;
		private CheckBox Maintenance;
		private CheckBox Warrenty;
		private CheckBox Work_Ready;
		private ExpandableListView ServiceReportChildren;

		private ImageButton Save;
		private ImageButton Cancel;
		private ImageButton Submit;

		private void Save_Click (object sender, EventArgs e)
		{

			// Get variables from viewgroups
			SetEntityFromView ();

			// LocalId 0 means the report was never stored locally, so it is created and marked
			// LocalyCreated; otherwise it is updated as LocalyChanged. On either failure the
			// screen stays open with a toast.
			if (entity.LocalId == 0) {
				int id;
				if (provider.Create (entity, out id, LocalModelState.LocalyCreated)) {
					SetResult (Android.App.Result.Ok);  
					Finish ();
				} else
					Toast.MakeText (ApplicationContext, "Could not save ServiceReport please check the values and try again.", ToastLength.Long).Show ();
			} else {
				if (provider.Update (entity, LocalModelState.LocalyChanged)) {
					SetResult (Android.App.Result.Ok);  
					Finish ();
				} else
					Toast.MakeText (ApplicationContext, "Could not save ServiceReport please check the values and try again.", ToastLength.Long).Show ();
			}
		}



		/// <summary>
		/// When no local id is given, the report being edited is kept, or on the first call a new
		/// report for the active project is made. A report that cannot be found closes the screen.
		/// </summary>
		private void GetEntity ()
		{
			// Retrieve servicereport entity from the local database
			entity = ServiceReportLocalId == 0 ? entity : provider.Get (ServiceReportLocalId, true);
			project = new ProjectProvider ().Get (ProjectId, false);
			if (ServiceReportLocalId == 0 && entity == null) {
				entity = new ServiceReport {
					ProjectId = ProjectId
				};
			}

			if (entity == null) {
				Toast.MakeText (this, "ServiceReport could not be found. please try again.", ToastLength.Long).Show ();
				Finish ();
				return;
			}
			
			// And bind the servicereport to the layout
			BindEntity ();
		}

		public void SetEntityFromView ()
		{			
			if (!validate)
				return;
			
			entity.Comments2 = Comments2.Text;
			entity.WorkDescription = Work_Description.Text;
			entity.IndAssembly = Assembly.Checked;
			entity.IndMaintenance = Maintenance.Checked;
			entity.IndWarranty = Warrenty.Checked;
			entity.WorkReady = Work_Ready.Checked;

			int hours;
			// Running hours that do not parse as a whole number keep the previous value, so an
			// empty field does not clear it.
			if (int.TryParse (RunningHours.Text, out hours))
				entity.RunningHours = hours;
		}

		private void BindEntity ()
		{
			// Recorded before any view is assigned, since the assignments below fire change events
			// that set changed.
			bool changedBefore = changed;
			// Get the project and vessel data for this servicereport
			project = new ProjectProvider().Get(ProjectId, false);
			if (project != null){
				Project.Text = "Project: " + project.DisplayId;
				Vessel.Text = "Vessel: " + project.VesselName;
			}
		
			Comments.Text = entity.Comments;
			Comments2.Text = entity.Comments2;
			Work_Description.Text = entity.WorkDescription;

			if (entity.Project == null)
				Project.Visibility = Android.Views.ViewStates.Invisible;
			if (entity.Timesheet == null) {
				Timesheet.Visibility = Android.Views.ViewStates.Gone;
			} else {
				// The label shows the server id when there is one, else the local id prefixed with
				// L. A timesheet with Id 0 and LocalId 7 shows Timesheet: L7 followed by its
				// creation date as dd/MM/yyyy.
				string timesheetText = "Timesheet: ";
				if (entity.Timesheet.Id != 0)
					timesheetText += "#" + entity.Timesheet.Id;
				else
					timesheetText += "L" + entity.Timesheet.LocalId;
				Timesheet.Text = timesheetText + " " + entity.Timesheet.CreateDate.ToString ("dd/MM/yyyy");
			}


			Work_Description.Text = entity.WorkDescription;
			RunningHours.Text = (entity.RunningHours.HasValue) ? entity.RunningHours.Value.ToString() : "0";

			// Approval text appears only when both name and comment are set and the name has more
			// than one character; otherwise both views are removed from the layout.
			if (entity.ApproveName != null && entity.ApproveComment != null && entity.ApproveName.Length > 1) {
				FindViewById<TextView> (Resource.Id.serviceReportApproveLabel).Text = "Comment by " + entity.ApproveName;
				FindViewById<TextView> (Resource.Id.serviceReportApproveComment).Text = entity.ApproveComment;
			} else {
				FindViewById<TextView> (Resource.Id.serviceReportApproveLabel).Visibility = ViewStates.Gone;
				FindViewById<TextView> (Resource.Id.serviceReportApproveComment).Visibility = ViewStates.Gone;
			}
	
			// Toggle runs only when the stored flag is true and the box is clear, so a true flag
			// ends checked while a false flag leaves the box as it is. Toggle also fires
			// Value_CheckedChange, which is ignored on the first bind because validate is still
			// false.
			if (entity.IndAssembly && !Assembly.Checked)
				Assembly.Toggle ();
			if (entity.IndMaintenance && !Maintenance.Checked)
				Maintenance.Toggle ();
			if (entity.IndWarranty && !Warrenty.Checked)
				Warrenty.Toggle ();
			if (entity.WorkReady && !Work_Ready.Checked)
				Work_Ready.Toggle ();

			// The engine is looked up among the ship's engines by the timesheet's serial number;
			// without a match, the labels fall back to the type and serial stored on the report.
			if (entity.Timesheet != null)
				engine = new ShipProvider ().GetForShip (ShipId).FirstOrDefault (m => m.SerialNumber.Equals (entity.Timesheet.SerialNumber));

			if (engine != null) {
				EngineName.Text = "Engine: " + engine.EngineNumber;
				EngineType.Text = "Type: " + engine.EngineType;
				EngineSerialNumber.Text = "SerialNr.: " + engine.SerialNumber;
			} else {
				EngineName.Text = "Engine: " + "Unkown";
				EngineType.Text = "Type: " + entity.Type;
				EngineSerialNumber.Text = "SerialNr.: " + entity.SerialNumber;
			}

			// Bind tasks and materials to the listview        
			adapter = new ServicereportChildrenAdapter(ApplicationContext, entity, this);
			ServiceReportChildren.SetAdapter(adapter);
			// Both groups start expanded, and heights are set only now because setListViewHeight
			// reads the adapter's groups and children.
			ServiceReportChildren.ExpandGroup (0);
			ServiceReportChildren.ExpandGroup (1);
			setListViewHeight (ServiceReportChildren, 0);
			setListViewHeight (ServiceReportChildren, 1);
			// Assigning values above fires change events, so tracking is reset (kept when the
			// report is bound again after a child screen) and input is enabled only at the end.
			changed = validate && changedBefore;
			validate = true;
		}

		private int ShipId;

		private void LoadPreferences ()
		{
			prefs = PreferenceManager.GetDefaultSharedPreferences (this);
			// The active project from shared preferences takes priority, and the intent's
			// ProjectId is used only when it is 0. With ActiveProject 5 and extra 42 the project
			// is 5; with ActiveProject 0 it is 42.
			ProjectId = prefs.GetInt ("ActiveProject", 0);
			int id = Intent.GetIntExtra ("ProjectId", 0);
			if (ProjectId == 0 && id != 0)
				ProjectId = id;
			ServiceReportId = Intent.GetIntExtra ("ServiceReportId", 0);
			ShipId = Intent.GetIntExtra ("ShipId", 0);
			ServiceReportLocalId = Intent.GetIntExtra ("ServiceReportLocalId", 0);
		}

		/// <summary>
		/// Any result from a child screen reloads the report from the database (a new report is
		/// kept), whatever the result code.
		/// </summary>
		protected override void OnActivityResult (int requestCode, Android.App.Result resultCode, Android.Content.Intent data)
		{
			System.Diagnostics.Debug.Write (requestCode + "," + resultCode.ToString (), "ServicereportActivity.OnActivityResult()");
			GetEntity ();
		}

		void ServiceReportChildren_GroupClick (object sender, ExpandableListView.GroupClickEventArgs e)
		{
			// Toggles the tapped group, then resizes the list to fit its new content.
			if (ServiceReportChildren.IsGroupExpanded (e.GroupPosition))
				ServiceReportChildren.CollapseGroup (e.GroupPosition);
			else
				ServiceReportChildren.ExpandGroup (e.GroupPosition);
			setListViewHeight (ServiceReportChildren, e.GroupPosition);

		}


		/// <summary>
		/// Sizes the list to show all rows at once. Every group view and child view from the
		/// adapter is measured at the list's exact width with no height limit, whether or not its
		/// group is expanded. Children count at 110% of their height, and one divider is added
		/// between each pair of groups. For two 40px groups, three 50px children and a 2px divider:
		/// 80 + 3 × 55 + 2 = 247. Totals under 10 become 150.
		/// </summary>
		private void setListViewHeight(ExpandableListView listView, int group) {


			int totalHeight = 0;



			int spec = View.MeasureSpec.MakeMeasureSpec(listView.Width, MeasureSpecMode.Exactly);

			for (int i = 0; i < adapter.GroupCount; i++) {

				View groupItem = adapter.GetGroupView(i, false, null , listView);
				groupItem.Measure(spec, 0);

				totalHeight+=groupItem.MeasuredHeight;


				for (int j = 0; j < adapter.GetChildrenCount(i); j++) {
					View listItem = adapter.GetChildView(i,j, false  , null, listView);
					listItem.Measure(spec, 0);
					totalHeight += (int) (listItem.MeasuredHeight * 1.1f);
				}
			}


			int height = totalHeight + (listView.DividerHeight * (adapter.GroupCount - 1));


			if (height < 10) {
				height = 150;
			}

			// Writing into the existing layout parameters takes effect only after RequestLayout.
			listView.LayoutParameters.Height = height;
			listView.RequestLayout();
		}






	}
}
