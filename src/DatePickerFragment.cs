using System;
using Android.App;
using Android.Content;
using Android.OS;

namespace ServiceTimesheet.App.Native
{
    public class DatePickerFragment : DialogFragment
    {
        private readonly Context context;
        private DateTime date;
        private readonly DatePickerDialog.IOnDateSetListener listener;

        public DatePickerFragment(Context context, DateTime date, DatePickerDialog.IOnDateSetListener listener)
        {
            this.context = context;
            this.date = date;
            this.listener = listener;
            // Kept in the arguments, which the framework hands back when it recreates the fragment.
            this.Arguments = new Bundle();
            this.Arguments.PutLong("date", date.Ticks);
        }

        // The framework recreates the fragment with this constructor after a rotation or a
        // restore; the dialog then takes its date from the arguments, its context and listener
        // from the activity.
        public DatePickerFragment()
        {
        }


        public override Android.App.Dialog OnCreateDialog(Bundle savedState)
        {
            // DateTime months run 1 to 12 while Android's picker uses 0 to 11, so March (3) is
            // passed as 2.
            if (this.context == null)
                this.date = new DateTime(this.Arguments.GetLong("date"));
            var dialog = new DatePickerDialog(this.context ?? this.Activity, this.listener ?? this.Activity as DatePickerDialog.IOnDateSetListener, this.date.Year, this.date.Month - 1, this.date.Day);
            // Hides the calendar view so only the spinner-style picker is shown.
            dialog.DatePicker.CalendarViewShown = false;
            return dialog;
        }
    }
}
