using System;
using Android.App;
using Android.OS;
using Android.Widget;
using AndroidX.Fragment.App;


namespace PlantRecorder
{
    // A dialog fragment showing a date picker, opened at today's date;
    // the date picked is handed to the action given to NewInstance
    public class DatePickerFragment : AndroidX.Fragment.App.DialogFragment, DatePickerDialog.IOnDateSetListener
    {
        public const string TAG = "DatePickerFragment";

        private Action<DateTime> dateSelectedHandler = delegate { };

        public static DatePickerFragment NewInstance(Action<DateTime> onDateSelected)
        {
            DatePickerFragment frag = new DatePickerFragment();
            frag.dateSelectedHandler = onDateSelected;
            return frag;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // The picker counts months from 0
            DateTime today = DateTime.Now;
            DatePickerDialog dialog = new DatePickerDialog(Activity, this, today.Year, today.Month - 1, today.Day);
            return dialog;
        }

        public void OnDateSet(DatePicker view, int year, int month, int dayOfMonth)
        {
            DateTime selectedDate = new DateTime(year, month + 1, dayOfMonth);
            dateSelectedHandler(selectedDate);
        }
    }
}
