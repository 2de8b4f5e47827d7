/*
 * Edits one picture attached to a timesheet or service report. OnCreate reads the owner and
 * picture ids from the intent, loads the owners and any existing picture through the providers,
 * and fills the form. Choosing a photo goes out to a chooser; OnActivityResult scales and writes
 * the image and thumbnail to private storage and stores their paths on the model. Save and Delete
 * only then write the model back with a local state and finish with a result.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using ServiceTimesheet.App.Native.Providers;
using ServiceTimesheet.App.Native.Models;


namespace ServiceTimesheet.App.Native.Activities
{
	/// <summary>
	/// Because orientation and screen-size changes are declared here, rotation does not recreate
	/// the activity, so fields such as model survive and OnConfigurationChanged runs instead.
	/// </summary>
	[Activity(Label = "Marine Maintenance Service",
		ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize
		, Theme = "@style/MMS")]
	public class TimeSheetPictureActivity : Activity
	{
		private int timesheetPictureId, timesheetPictureLocalId;
		private int? timesheetId, timesheetLocalId, serviceReportId, serviceReportLocalId;
		private TimesheetPicture model;
		private TimeSheetProvider provider;
		private ServiceReportProvider reportProvider;

		/// <summary>
		/// Static, so other code can see whether this screen is on view: it is true between OnStart
		/// and OnStop.
		/// </summary>
		public static bool active = false;
		ImageButton Save, Cancel, Delete;
		Button TakePicture;
		ImageView Image;
		TextView Description;

		Bitmap thumbnail;

		private const int REQUEST_TAKE_PHOTO = 1;

		private Timesheet timesheet;
		private ServiceReport report;

		protected override void OnStart()
		{
			base.OnStart();
			TimeSheetPictureActivity.active = true;
		}

		protected override void OnStop()
		{
			base.OnStop();
			TimeSheetPictureActivity.active = false;
		}
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			this.timesheetPictureId = Intent.GetIntExtra("TimesheetPictureId", 0);
			this.timesheetPictureLocalId = Intent.GetIntExtra("TimesheetPictureLocalId", 0);
			this.timesheetId = Intent.GetIntExtra("TimesheetId", 0);
			this.timesheetLocalId = Intent.GetIntExtra("TimesheetLocalId", 0);
			this.serviceReportId = Intent.GetIntExtra("ServiceReportId", 0);
			this.serviceReportLocalId = Intent.GetIntExtra("ServiceReportLocalId", 0);

			// An id of 0 means the extra was absent, so it becomes null and the HasValue and null
			// checks below can tell absent ids from given ones.
			this.timesheetId = this.timesheetId == 0 ? null : (int?)this.timesheetId;
			this.timesheetLocalId = this.timesheetLocalId == 0 ? null : (int?)this.timesheetLocalId;
			this.serviceReportId = this.serviceReportId == 0 ? null : (int?)this.serviceReportId;
			this.serviceReportLocalId = this.serviceReportLocalId == 0 ? null : (int?)this.serviceReportLocalId;

			SetContentView(Resource.Layout.TimeSheetPicture);
			this.Save = FindViewById<ImageButton>(Resource.Id.Save);
			this.Cancel = FindViewById<ImageButton>(Resource.Id.btnCancel);
			this.Delete = FindViewById<ImageButton>(Resource.Id.btnDelete);
			this.TakePicture = FindViewById<Button>(Resource.Id.TakePicture);
			this.Description = FindViewById<TextView>(Resource.Id.Description);
			this.Image = FindViewById<ImageView>(Resource.Id.Image);

			this.provider = new TimeSheetProvider();

			if (this.timesheetId.HasValue || this.timesheetLocalId.HasValue)
			{
				// The server id is preferred; the second argument is true only when just the local
				// id is known.
				this.timesheet = this.provider.Get(this.timesheetId ?? this.timesheetLocalId.Value, !this.timesheetId.HasValue);
			}
			this.reportProvider = new ServiceReportProvider();
			if (this.serviceReportId != null || this.serviceReportLocalId != null)
			{
				this.report = this.reportProvider.Get(this.serviceReportId ?? this.serviceReportLocalId.Value, !this.serviceReportId.HasValue);
			}

			if (timesheetPictureId != 0 || timesheetPictureLocalId != 0)
			{


				// The same rule as for the owners: the server id if nonzero, otherwise the local
				// id, with true flagging the local one.
				model = this.provider.GetPicture(timesheetPictureId == 0 ? timesheetPictureLocalId : timesheetPictureId, timesheetPictureId == 0);

				try
				{
					thumbnail = BitmapFactory.DecodeFile(this.model.FileLocalThumbnailPath);
					// A thumbnail that cannot be loaded is only logged, so the description below
					// is still filled.
					this.Image.SetImageBitmap(this.GetImage(Android.Net.Uri.Parse(this.model.FileLocalThumbnailPath)));
				}
				catch (Exception ex)
				{
					Debug.Write(ex.Message, "TimeSheetPictureActivity.OnCreate()");
				}
				// A stored description of the text "NULL" is shown as an empty box.
				this.Description.Text = this.model.Description.Equals("NULL") ? "" : this.model.Description;
			}
			else
			{
				// A new picture is tied to whichever owner ids were passed; absent ones stay null.
				this.model = new TimesheetPicture();
				this.model.TimesheetId = this.timesheetId;
				this.model.LocalTimesheetId = this.timesheetLocalId;
				this.model.ServiceReportId = this.serviceReportId;
				this.model.LocalServiceReportId = this.serviceReportLocalId;
			}
			this.Save.Click += Save_Click;
			this.Cancel.Click += Cancel_Click;
			this.Delete.Click += Delete_Click;
			this.TakePicture.Click += TakePicture_Click;

			// If either owner is not editable, the form becomes read-only: editing controls are
			// disabled and hidden, and only Cancel stays usable.
			if ((this.timesheet != null && !this.timesheet.Editable) || (this.report != null && !this.report.Editable))
			{
				this.Description.Enabled = this.Save.Enabled = this.Delete.Enabled = this.TakePicture.Enabled = false;
				this.Save.Visibility = this.Delete.Visibility = this.TakePicture.Visibility = Android.Views.ViewStates.Invisible;
			}
		}

		void Delete_Click(object sender, EventArgs e)
		{
			AlertDialog.Builder alert = new AlertDialog.Builder(this);
			alert.SetMessage("Are you sure you want to delete the picture?");
			alert.SetPositiveButton("Yes", (s, r) =>
			{
				// Deletion is recorded as a local state through Update rather than by removing the
				// record, and Ok tells the caller to refresh.
				this.provider.Update(model, LocalModelState.LocalyDeleted);
				this.SetResult(Result.Ok);
				this.Finish();
			});
			alert.SetNegativeButton("No", (s, r) => { });

			Dialog dialog = alert.Create();
			dialog.Show();
		}

		void Cancel_Click(object sender, EventArgs e)
		{

			this.SetResult(Result.Canceled);
			this.Finish();
		}

		void Save_Click(object sender, EventArgs e)
		{
			this.model.Description = this.Description.Text;
			// A LocalId of 0 means the picture was never stored locally, so it is created;
			// otherwise it is updated as changed.
			if (this.model.LocalId == 0)
			{
				this.provider.Create(model, LocalModelState.LocalyCreated);
			}
			else
			{
				this.provider.Update(model, LocalModelState.LocalyChanged);
			}
			this.SetResult(Result.Ok);
			this.Finish();
		}

		void TakePicture_Click(object sender, EventArgs e)
		{
			Intent intent = new Intent();
			intent.SetType("image/*");
			// Opens a chooser for existing image content; the request code ties the answer to
			// OnActivityResult.
			intent.SetAction(Intent.ActionGetContent);
			StartActivityForResult(Intent.CreateChooser(intent, "Select photo"), REQUEST_TAKE_PHOTO);

		}

		protected override void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			if (requestCode == REQUEST_TAKE_PHOTO && resultCode == Result.Ok)
			{
				this.Image = this.FindViewById<ImageView>(Resource.Id.Image);

				// A null Key means the files could not be written, so the model keeps its old
				// paths.
				KeyValuePair<string, string> pictures = SavePictureToDisk(data.Data.ToString());
				if (pictures.Key == null)
					return;
				// The new paths live only on the model until Save writes it.
				this.model.FileLocalPath = pictures.Key;
				this.model.FileLocalThumbnailPath = pictures.Value;
				this.Image.SetImageBitmap(this.GetImage(Android.Net.Uri.Parse(this.model.FileLocalPath)));
			}
		}

		public Bitmap GetImage(Android.Net.Uri path)
		{
			if (string.IsNullOrEmpty(path.Scheme))
			{
				path = Android.Net.Uri.Parse("file://" + path.ToString());
			}
			ContextWrapper cw = new ContextWrapper(this.ApplicationContext);

			Bitmap imageBitmap = MediaStore.Images.Media.GetBitmap(cw.ContentResolver, path);
			return imageBitmap;
		}

		/// <summary>
		/// Scales the picked image to fit 640x640, makes a 150x150 thumbnail, writes both as PNG
		/// into the app-private "imgDir" and returns (image path, thumbnail path), or (null, null)
		/// when they cannot be written.
		/// </summary>
		public KeyValuePair<string, string> SavePictureToDisk(string filename)
		{
			Bitmap image = GetImage(Android.Net.Uri.Parse(filename));
			image = ResizeImage(image, 640, 640);
			// The thumbnail is forced to 150x150 whatever the shape of the scaled image.
			Bitmap thumbnailImage = Bitmap.CreateScaledBitmap(image, 150, 150, false);

			ContextWrapper cw = new ContextWrapper(this.ApplicationContext);
			Java.IO.File directory = cw.GetDir("imgDir", FileCreationMode.Private);

			// Names are the current file time, a dash and the local timesheet id; a null id adds
			// nothing, giving a name like "<time>-.png".
			Java.IO.File path = new Java.IO.File(directory, DateTime.UtcNow.ToFileTime().ToString() + "-" + this.timesheetLocalId + ".png");
			Java.IO.File thumbnailPath = new Java.IO.File(directory, DateTime.UtcNow.ToFileTime().ToString() + "-" + this.timesheetLocalId + "_thumbnail.png");

			Debug.WriteLine(path);
			try
			{
				using (var fileStream = new FileStream(path.AbsolutePath, FileMode.Create))
				{
					image.Compress(Bitmap.CompressFormat.Png, 100, fileStream);
				}
				using (var fileStream = new FileStream(thumbnailPath.AbsolutePath, FileMode.Create))
				{
					thumbnailImage.Compress(Bitmap.CompressFormat.Png, 100, fileStream);
				}
			}
			catch (Exception ex)
			{
				// A write failure is logged and told, and no paths are returned.
				Debug.WriteLine(ex);
				Toast.MakeText(this.ApplicationContext, "Could not save the picture.", ToastLength.Long).Show();
				return new KeyValuePair<string, string>();
			}

			return new KeyValuePair<string, string>(path.AbsolutePath, thumbnailPath.AbsolutePath);
		}

		public override void OnConfigurationChanged(Android.Content.Res.Configuration config)
		{
			base.OnConfigurationChanged(config);
			// The view is fetched again after the change before the thumbnail is reloaded.
			this.Image = this.FindViewById<ImageView>(Resource.Id.Image);
			// A new picture has no thumbnail until a photo is chosen.
			if (this.model.FileLocalThumbnailPath != null)
				this.Image.SetImageURI(Android.Net.Uri.Parse(this.model.FileLocalThumbnailPath));
		}

		public static Bitmap ResizeImage(Bitmap image, int maxWidth, int maxHeight)
		{
			// A zero or negative bound leaves the bitmap as it is.
			if (maxHeight > 0 && maxWidth > 0)
			{
				int width = image.Width;
				int height = image.Height;
				// Width over height: 1280x960 gives about 1.33, against 1.0 for a 640x640 bound.
				float ratioBitmap = (float)width / height;
				float ratioMax = (float)maxWidth / maxHeight;

				int finalWidth = maxWidth;
				int finalHeight = maxHeight;
				// A picture taller than the bound's shape fits by its height, a wider one by its
				// width: in 640x640 a 1280x960 photo gives 640x480 and a 960x1280 one 480x640.
				if (ratioMax > ratioBitmap)
				{
					// Smaller pictures are scaled up as well: 320x240 in 640x640 gives 640x480.
					finalWidth = (int)(maxHeight * ratioBitmap);
				}
				else
				{
					finalHeight = (int)(maxWidth / ratioBitmap);
				}
				// Filtering is on here for a smoother resize, unlike the thumbnail scaling.
				image = Bitmap.CreateScaledBitmap(image, finalWidth, finalHeight, true);
				return image;
			}
			else
			{
				return image;
			}
		}
	}
}
