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
        }


        public override Android.App.Dialog OnCreateDialog(Bundle savedState)
        {
            // DateTime months run 1 to 12 while Android's picker uses 0 to 11, so March (3) is
            // passed as 2.
            var dialog = new DatePickerDialog(this.context, this.listener, this.date.Year, this.date.Month - 1, this.date.Day);
            // Hides the calendar view so only the spinner-style picker is shown.
            dialog.DatePicker.CalendarViewShown = false;
            return dialog;
        }
    }
}
