/*
 * Edits one material line of a service report. LoadPreferences reads the material and report ids
 * from the intent. InitializeView wires the buttons and calls GetEntity, which either starts a new
 * material tied to the report or loads it from ServiceReportProvider, then binds its fields. Text
 * edits copy back into the entity through SetEntityFromView. Save creates or updates the material
 * through the provider before closing with Ok, and Cancel asks first when anything changed.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using ServiceTimesheet.App.Native.Providers;
using ServiceTimesheet.App.Native.Services;
using ServiceTimesheet.App.Native.Models;
using Android.Preferences;

namespace ServiceTimesheet.App.Native
{
	[Activity (Label = "Harbor Engine Care", Theme = "@style/MMS")]			
	public class MaterialActivity : Activity
	{
		/// <summary>
		/// Set in OnStart and cleared in OnStop; being static, it is one flag shared by all
		/// instances of this screen.
		/// </summary>
		public static bool active = false;
		private Materials material;
		private ISharedPreferences prefs;
		/// <summary>
		/// Marks unsaved edits: it is set by every text change and reset at the end of BindToModel,
		/// and Cancel checks it before closing.
		/// </summary>
		private bool changed = false;
		/// <summary>
		/// Stays false until BindToModel has filled the fields, so the change events fired while
		/// filling them do not copy half-bound text into the entity.
		/// </summary>
		private bool validate = false;
		private int MaterialsId;
		private int MaterialsLocalId;
		private int ServiceReportId;
		private int ServiceReportLocalId;
		private ServiceReportProvider provider;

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
			base.OnCreate (savedInstanceState);
			LoadPreferences ();
			SetContentView (Resource.Layout.materialLayout);

			InitializeView ();
		}

		private void InitializeView(){
			Save = FindViewById<ImageButton> (Resource.Id.btnSaveGlobal);
			Cancel = FindViewById<ImageButton> (Resource.Id.btnCancelGlobal);

			Save.Click += Save_Click;
			Cancel.Click += Cancel_Click;

			if (provider == null)
				provider = new ServiceReportProvider ();
			GetEntity ();
		}

		private void Cancel_Click (object sender, EventArgs e)
		{
			// Without edits the screen closes at once with Canceled; with edits it closes only on
			// Yes, and No leaves it open.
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

		private void Save_Click (object sender, EventArgs e)
		{
			// Get Entity from viewgroups
			SetEntityFromView ();


			bool success = true;
			// An empty description blocks saving before the provider is called; LocalId then
			// decides between updating a stored material and creating a new one.
			if (String.IsNullOrEmpty(material.Description)) {
				Toast.MakeText (ApplicationContext, "Could not save material please review all input values and try again.", ToastLength.Long).Show ();
				success = false;
			}else if (material.LocalId != 0) {
				if (!provider.Update (material, LocalModelState.LocalyChanged)) {
					Toast.MakeText (ApplicationContext, "Could not save material please review all input values and try again.", ToastLength.Long).Show ();
					success = false;
				}
			} else {
				if (!provider.Create (material, LocalModelState.LocalyChanged)) {
					Toast.MakeText (ApplicationContext, "Could not save material please review all input values and try again.", ToastLength.Long).Show ();
					success = false;
				}
			}
			if (success) {
				SetResult (Android.App.Result.Ok);  
				Finish ();
			}
		}

		private void SetEntityFromView ()
		{
			if (!validate)
				return;
			
			material.Description = Description.Text;
			material.Number = PartNumber.Text;
			int qnty;
			// A quantity that does not parse as a whole number, such as "2.5" or an empty field,
			// leaves the previous Quantity in place.
			if (int.TryParse (Quantity.Text, out qnty))
				material.Quantity = qnty;
		}

		private void GetEntity ()
		{

			// Local id 0 means a new material that takes the report ids from the intent, so the
			// provider is only asked when a local id was given.
			if (MaterialsLocalId == 0)
				material = new Materials {
					ServiceReportId = ServiceReportId,
					ServiceReportLocalId = ServiceReportLocalId
				};
			// Get the material from the provider with the id contained in the intent
			if (material == null)
				material = provider.GetMaterials (MaterialsLocalId, true);
			// If no material is found, show error message and close the screen
			if (material == null) {
				Toast.MakeText (ApplicationContext, "Unable to find Material, make sure the ", ToastLength.Long).Show ();
				Finish ();
				return;
			}
			// And bind the materials to the layout
			System.Diagnostics.Debug.Write (material.Id + "," + material.LocalId, "GetEntity");
			// BindLayout must run first, because BindToModel writes into the views that BindLayout
			// finds and hooks.
			BindLayout ();
			BindToModel ();
		}

		private EditText Description;
		private EditText PartNumber;
		private EditText Quantity;
		private ImageButton Save;
		private ImageButton Cancel;

		private void BindLayout() {
			// Find views
			Description = FindViewById<EditText> (Resource.Id.materialDescription);
			Description.AfterTextChanged += Value_AfterTextChanged;

			PartNumber = FindViewById<EditText> (Resource.Id.materialNumber);
			PartNumber.AfterTextChanged += Value_AfterTextChanged;

			Quantity = FindViewById<EditText> (Resource.Id.materialQuantity);
			Quantity.AfterTextChanged += Value_AfterTextChanged;
		}

		void Value_AfterTextChanged (object sender, Android.Text.AfterTextChangedEventArgs e)
		{
			changed = true;
			SetEntityFromView();
		}

		private void BindToModel(){
			// Bind the description of the material to the edittext
			Description.Text = material.Description;
			// Bind the item number of the material to the edittext
			PartNumber.Text = material.Number;
			Quantity.Text = material.Quantity.ToString();
			// Assigning Text above raises AfterTextChanged, which sets changed, so it is reset
			// here to make a freshly opened screen count as unedited.
			changed = false;
			validate = true;
		}

		private void LoadPreferences ()
		{
			if (prefs == null)
				prefs = PreferenceManager.GetDefaultSharedPreferences (this);
			MaterialsId = Intent.GetIntExtra ("MaterialsId", 0);
			MaterialsLocalId = Intent.GetIntExtra ("MaterialsLocalId", 0);
			ServiceReportId = Intent.GetIntExtra ("ServiceReportId", 0);
			ServiceReportLocalId = Intent.GetIntExtra ("ServiceReportLocalId", 0);
		}
	}
}
