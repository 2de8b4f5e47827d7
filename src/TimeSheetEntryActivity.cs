/*
 * Creates or edits a single timesheet entry. OnCreate loads Entry from the Intent extras, wires
 * the buttons, and then BindModelToView fills the fields and makes each time field open a picker
 * instead of the keyboard. Picker callbacks write straight into Entry and refresh the Worked and
 * Overtime labels from its computed strings. Save checks for a non-zero total and for duplicates
 * through TimeSheetProvider, creates or updates the entry depending on LocalId, and closes with
 * Result.Ok. Cancel closes with Result.Canceled and stores nothing.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using ServiceTimesheet.App.Native.Models;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Preferences;
using ServiceTimesheet.App.Native.Providers;

namespace ServiceTimesheet.App.Native
{
    [Activity(Label = "Marine Maintenance Service", MainLauncher = false, Icon = "@drawable/ic_launcher", Theme = "@style/MMS")]			
    public class TimeSheetEntryActivity : Activity, DatePickerDialog.IOnDateSetListener
    {
        EditText datePickerText;
        TimesheetEntry Entry;
        TimeSheetProvider provider;

	    /// <summary>
	    /// Static, so it is shared by all instances and readable from other classes. It is true
	    /// only between OnStart and OnStop.
	    /// </summary>
	    public static bool active = false;

	    protected override void OnStart() 
	    {
		    base.OnStart();
		    active = true;
	    }

	    protected override void OnStop() 
	    {
		    base.OnStop();
		    active = false;
	    }
        
        ImageButton clearStart;
        ImageButton clearStop;
        ImageButton clearBreak;
        ImageButton clearTravelTime;

        EditText start;
        EditText stop;
        EditText breakTime;
        
        private string[] rates = new string[] { "Overtime", "Saturday", "Sunday" };
        
        EditText travelTime;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            provider = new TimeSheetProvider();

            SetContentView(Resource.Layout.TimesheetEntry);
            // Must run before BindModelToView and before any handler fires, because they all read
            // Entry.
            GetTimeSheetEntry();
            FindViewById<ImageButton>(Resource.Id.buttonCancel).Click += buttonCancel_Click;
            FindViewById<ImageButton>(Resource.Id.buttonSave).Click += buttonSave_Click;
            

            // Each change to the break field's text refreshes the worked and overtime labels.
            FindViewById<TextView>(Resource.Id.breakTime).AfterTextChanged += BreakTime_AfterTextChanged;

            start = FindViewById<EditText>(Resource.Id.start);
            clearStart = FindViewById<ImageButton>(Resource.Id.clearStart);
            clearStart.Click += ClearStart_Click;

            stop = FindViewById<EditText>(Resource.Id.stop);
            clearStop = FindViewById<ImageButton>(Resource.Id.clearStop);
            clearStop.Click += ClearStop_Click;

            breakTime = FindViewById<EditText>(Resource.Id.breakTime);
            clearBreak = FindViewById<ImageButton>(Resource.Id.clearBreak);
            clearBreak.Click += ClearBreak_Click;

            travelTime = FindViewById<EditText>(Resource.Id.WaitAndTravelTime);
            clearTravelTime = FindViewById<ImageButton>(Resource.Id.clearWaitAndTravelTime);
            clearTravelTime.Click += ClearTravelTime_Click;

            BindModelToView();
        }

        /// <summary>
        /// Clears both the field and the model, so the totals are recomputed without a stop time.
        /// </summary>
        private void ClearStop_Click(object sender, EventArgs e)
        {
            stop.Text = "";
            Entry.Stop = null;

            FindViewById<TextView>(Resource.Id.textViewTotalWorked).Text = "Worked: " + Entry.WorkedDurationString;
            FindViewById<TextView>(Resource.Id.overtime).Text = "Overtime: " + Entry.OvertimeDurationString;
        }

        private void ClearStart_Click(object sender, EventArgs e)
        {
            start.Text = "";
            Entry.Start = null;

            FindViewById<TextView>(Resource.Id.textViewTotalWorked).Text = "Worked: " + Entry.WorkedDurationString;
            FindViewById<TextView>(Resource.Id.overtime).Text = "Overtime: " + Entry.OvertimeDurationString;
        }

        /// <summary>
        /// Setting breakTime.Text also fires BreakTime_AfterTextChanged, which refreshes the
        /// totals.
        /// </summary>
        private void ClearBreak_Click(object sender, EventArgs e)
        {
            Entry.BreakDurationString = "00:00";
            breakTime.Text = "00:00";
        }

        /// <summary>
        /// Unlike the break field, this field has no text-changed handler, so the Worked and
        /// Overtime labels are not refreshed here.
        /// </summary>
        private void ClearTravelTime_Click(object sender, EventArgs e)
        {
            travelTime.Text = "00:00";
            Entry.WaitAndTravelDurationString = "00:00";
        }

        /// <summary>
        /// Copies the kilometre field into Entry when it parses as an integer; empty or non-numeric
        /// text leaves the previous value.
        /// </summary>
        void TimeSheetEntryActivity_AfterTextChanged(object sender, AfterTextChangedEventArgs e)
        {
            int enteredValue;
            if (int.TryParse(FindViewById<TextView>(Resource.Id.TraveledKm).Text, out enteredValue))
                Entry.TraveledKilometers = enteredValue;
        }

        /// <summary>
        /// The zero-total check runs on the model first. The text fields are then parsed into
        /// Entry, duplicates are checked against that updated entry, and only then is it stored.
        /// </summary>
        private void buttonSave_Click(object sender, EventArgs e)
        {
            // Worked hours of 0 not allowed and validation on duplications.
            if ((Entry.workedTotal + (Entry.WaitAndTravelDuration.HasValue ? Entry.WaitAndTravelDuration.Value : 0)) <= 0)
            {
                Toast.MakeText(this.ApplicationContext, "Total worked hours cannot be 0", ToastLength.Long).Show();
                return;
            }

            int travelTimeValue;
            // The field holds the picker's hh:mm text, which int.TryParse rejects. In that case
            // Entry keeps the minutes already set by the picker.
            if (int.TryParse(FindViewById<TextView>(Resource.Id.WaitAndTravelTime).Text, out travelTimeValue))
                Entry.WaitAndTravelDuration = travelTimeValue;

            int traveledKmValue;
            if (int.TryParse(FindViewById<TextView>(Resource.Id.TraveledKm).Text, out traveledKmValue))
                Entry.TraveledKilometers = traveledKmValue;

	        // A non-empty message blocks the save and keeps the screen open.
	        string validationMsg = provider.CheckforDuplicates(Entry);
	        if (!string.IsNullOrEmpty(validationMsg))
	        {
		        Toast.MakeText(this.ApplicationContext, validationMsg, ToastLength.Long).Show();
		        return;
	        }


	        // LocalId 0 means the entry has never been stored on the device, so it is created;
	        // otherwise the stored entry is updated and flagged as locally changed.
	        if (Entry.LocalId == 0)
	        {
		        provider.Create(Entry, LocalModelState.LocalyCreated);
	        }
	        else
	        {
		        provider.Update(Entry, LocalModelState.LocalyChanged);
	        }
	        SetResult(Result.Ok);
	        Finish();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
	        SetResult(Result.Canceled);
            Finish();
        }

        private void GetTimeSheetEntry()
        {
            // Extras missing from the Intent read as 0.
            int timesheetEntryId = Intent.GetIntExtra("TimesheetEntryId", 0);
            int timesheetEntryLocalId = Intent.GetIntExtra("TimesheetEntryLocalId", 0);
            int timesheetId = Intent.GetIntExtra("TimesheetId", 0);
	        int timesheetLocalId = Intent.GetIntExtra("TimesheetLocalId", 0);

            // With neither entry id, a new entry is started for the timesheet ids passed in.
            if (timesheetEntryId == 0 && timesheetEntryLocalId == 0)
            {
		        Entry = new TimesheetEntry();
		        Entry.TimesheetId = timesheetId;
		        Entry.LocalTimesheetId = timesheetLocalId;
		        // Now keeps the local time of day here. Picking a date later replaces it with a
		        // midnight value.
		        Entry.Date = DateTime.Now;
            }
            else
            {
		        // The server id is used unless it is 0; the boolean tells the provider which kind
		        // of id it got. Example: TimesheetEntryId 0 and TimesheetEntryLocalId 5 call
		        // GetEntry(5, true), while TimesheetEntryId 8 calls GetEntry(8, false).
		        Entry = provider.GetEntry(timesheetEntryId == 0 ? timesheetEntryLocalId : timesheetEntryId, timesheetEntryId == 0);
            }
        }

        private void BindModelToView()
        {
            FindViewById<TextView>(Resource.Id.start).Text = Entry.StartString;
            FindViewById<TextView>(Resource.Id.stop).Text = Entry.StopString;
            FindViewById<TextView>(Resource.Id.WaitAndTravelTime).Text = Entry.WaitAndTravelDurationString;
            FindViewById<TextView>(Resource.Id.TraveledKm).Text = Entry.TraveledKilometers.HasValue ? Entry.TraveledKilometers.Value.ToString() : "";
            FindViewById<TextView>(Resource.Id.breakTime).Text = Entry.BreakDurationString;
            FindViewById<TextView>(Resource.Id.textViewTotalWorked).Text = "Worked: " + Entry.WorkedDurationString;
            FindViewById<TextView>(Resource.Id.overtime).Text = "Overtime: " + Entry.OvertimeDurationString;

            datePickerText = FindViewById<EditText>(Resource.Id.start_Date);
            datePickerText.Text = Entry.Date.ToString("dd/MM/yyyy");                    
            // Not focusable, so a tap opens the date picker instead of the keyboard.
            datePickerText.Focusable = false;            
            datePickerText.Click += (object a, EventArgs b) =>
            {
                // The text was set just above, so the picker normally opens on Entry.Date with its
                // time of day removed.
                DateTime selectedDate = Entry.Date;
                if (!String.IsNullOrEmpty(datePickerText.Text))
                {
                    selectedDate = new DateTime(Entry.Date.Year, Entry.Date.Month, Entry.Date.Day);
                }

                // This activity is passed as the listener, so the picked date arrives in
                // OnDateSet.
                DatePickerFragment frag = new DatePickerFragment(this, selectedDate, this);
                frag.Show(FragmentManager, "date");
            };

            FindViewById<TextView>(Resource.Id.start).Focusable = false;
            // Activity.ShowDialog calls OnCreateDialog only the first time an id is shown and
            // reuses that dialog afterwards. The picker's starting value therefore comes from
            // Entry as it was on the first tap.
            FindViewById<TextView>(Resource.Id.start).Click += (o, e) => ShowDialog(0);
            FindViewById<TextView>(Resource.Id.stop).Focusable = false;
            FindViewById<TextView>(Resource.Id.stop).Click += (o, e) => ShowDialog(1);
            FindViewById<TextView>(Resource.Id.breakTime).Focusable = false;
            FindViewById<TextView>(Resource.Id.breakTime).Click += (o, e) => ShowDialog(2);
            FindViewById<TextView>(Resource.Id.WaitAndTravelTime).Focusable = false;
            FindViewById<TextView>(Resource.Id.WaitAndTravelTime).Click += (o, e) => ShowDialog(3);
        }

        /// <summary>
        /// Also runs when code sets the text, such as from the break picker or the clear button.
        /// </summary>
        void BreakTime_AfterTextChanged(object sender, AfterTextChangedEventArgs e)
        {
            FindViewById<TextView>(Resource.Id.textViewTotalWorked).Text = "Worked: " + Entry.WorkedDurationString;
            FindViewById<TextView>(Resource.Id.overtime).Text = "Overtime: " + Entry.OvertimeDurationString;
        }

        /// <summary>
        /// Rounds up to the next multiple of d in ticks, leaving a value already on a multiple
        /// unchanged. Example: with 30 minutes, 09:10 gives 09:30, 09:30 stays 09:30, and one tick
        /// past 09:30 gives 10:00.
        /// </summary>
        DateTime RoundUp(DateTime dt, TimeSpan d)
        {
            return new DateTime((dt.Ticks + d.Ticks - 1) / d.Ticks * d.Ticks);
        }

        //Create popup dialog and return value when click done.
        protected override Dialog OnCreateDialog(int id)
        {
            // Ids match the ShowDialog calls in BindModelToView: 0 start, 1 stop, 2 break, 3 wait
            // and travel. Any other id yields no dialog.
            if (id == 0)
            {
                // Without a start the picker shows the local time rounded up; Entry.Start is only
                // set when a time is picked.
                DateTime time = Entry.Start ?? RoundUp(DateTime.Now, TimeSpan.FromMinutes(30));
                return new TimePickerDialog(this, StartTimePickerCallback, time.Hour, time.Minute, true);
            }
            else if (id == 1)
            {
                DateTime time = Entry.Stop ?? RoundUp(DateTime.Now, TimeSpan.FromMinutes(30));
                return new TimePickerDialog(this, StopTimePickerCallback, time.Hour, time.Minute, true);
            }
            else if (id == 2)
            {
                // Opening the picker sets a missing break to 0 in the model so that
                // BreakDurationString can be split. Example: "01:15" opens the picker at hour 1,
                // minute 15.
                if (!Entry.BreakDuration.HasValue)
                {
                    Entry.BreakDuration = 0;
                }
                int hour = Int32.Parse(Entry.BreakDurationString.Split(':')[0]);
                int minute = Int32.Parse(Entry.BreakDurationString.Split(':')[1]);
                return new TimePickerDialog(this, BreakDurationPickerCallback, hour, minute, true);
            }
            else if (id == 3)
            {
                // Same as the break: a missing value becomes 0 so the hh:mm string can be split.
                if (!Entry.WaitAndTravelDuration.HasValue)
                {
                    Entry.WaitAndTravelDuration = 0;
                }
                int hour = Int32.Parse(Entry.WaitAndTravelDurationString.Split(':')[0]);
                int minute = Int32.Parse(Entry.WaitAndTravelDurationString.Split(':')[1]);
                return new TimePickerDialog(this, TravelTimePickerCallback, hour, minute, true);
            }

            return null;
        }

        /// <summary>
        /// Android's month is zero-based, so March arrives as 2 and becomes 3. The new Date has no
        /// time of day, and Start and Stop keep the day they were built with until picked again.
        /// </summary>
        public void OnDateSet(Android.Widget.DatePicker view, int year, int month, int dayOfMonth)
        {
            datePickerText = FindViewById<EditText>(Resource.Id.start_Date);
            Entry.Date = new DateTime(year, month + 1, dayOfMonth);
            datePickerText.Text = Entry.Date.ToString("dd/MM/yyyy");
            FindViewById<TextView>(Resource.Id.textViewTotalWorked).Text = "Worked: " + Entry.WorkedDurationString;
            FindViewById<TextView>(Resource.Id.overtime).Text = "Overtime: " + Entry.OvertimeDurationString;
        }

        // Set the time on the timeView when user has picked a new value
        private void StartTimePickerCallback(object sender, TimePickerDialog.TimeSetEventArgs e)
        {
            // Start takes the day of Entry.Date at the moment of picking, with seconds set to 0.
            Entry.Start = new DateTime(Entry.Date.Year, Entry.Date.Month, Entry.Date.Day, e.HourOfDay, e.Minute, 0);
            FindViewById<TextView>(Resource.Id.start).Text = Entry.StartString;
            FindViewById<TextView>(Resource.Id.textViewTotalWorked).Text = "Worked: " + Entry.WorkedDurationString;
            FindViewById<TextView>(Resource.Id.overtime).Text = "Overtime: " + Entry.OvertimeDurationString;
        }

        // Set the time on the timeView when user has picked a new value
        private void StopTimePickerCallback(object sender, TimePickerDialog.TimeSetEventArgs e)
        {
            // Stop is built on the same day as Entry.Date; a stop earlier than the start is stored
            // as given.
            Entry.Stop = new DateTime(Entry.Date.Year, Entry.Date.Month, Entry.Date.Day, e.HourOfDay, e.Minute, 0);
            FindViewById<TextView>(Resource.Id.stop).Text = Entry.StopString;
            FindViewById<TextView>(Resource.Id.textViewTotalWorked).Text = "Worked: " + Entry.WorkedDurationString;
            FindViewById<TextView>(Resource.Id.overtime).Text = "Overtime: " + Entry.OvertimeDurationString;
        }

        // Set the time on the timeView when user has picked a new value
        private void BreakDurationPickerCallback(object sender, TimePickerDialog.TimeSetEventArgs e)
        {
            // Stored as minutes, so picking 1:15 gives 75.
            Entry.BreakDuration = e.HourOfDay * 60 + e.Minute;
            FindViewById<TextView>(Resource.Id.breakTime).Text = Entry.BreakDurationString;
            FindViewById<TextView>(Resource.Id.textViewTotalWorked).Text = "Worked: " + Entry.WorkedDurationString;
            FindViewById<TextView>(Resource.Id.overtime).Text = "Overtime: " + Entry.OvertimeDurationString;
        }

        // Set the time on the timeView when user has picked a new value
        private void TravelTimePickerCallback(object sender, TimePickerDialog.TimeSetEventArgs e)
        {
            // Uses the same minutes encoding as the break; this callback does not refresh the
            // totals.
            Entry.WaitAndTravelDuration = e.HourOfDay * 60 + e.Minute;
            FindViewById<TextView>(Resource.Id.WaitAndTravelTime).Text = Entry.WaitAndTravelDurationString;
        }
    }
}
