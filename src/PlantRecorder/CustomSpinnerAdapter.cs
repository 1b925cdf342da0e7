/*
 * Feeds the plant action-tag spinner and decides which rows can be picked. Positions 0 to 3 are
 * enabled, and positions 4 to 6 are disabled and drawn grey in the drop-down. Any position past 6
 * is also disabled. The row order must match the list built in
 * FragmentPlantInfo.SpinnerAction_initialise.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;

namespace PlantRecorder
{
    public class CustomSpinnerAdapter : ArrayAdapter<string>
    {
        public CustomSpinnerAdapter(Context context, int textViewResourceId, List<string> objects) : base(context, textViewResourceId, objects)
        {
        }

        public override bool IsEnabled(int position)
        {
            switch (position)
            {
                case 0:
                    return true;
                case 1:// ACTION_TAG_TO_BE_MOVED:
                    return true;
                case 2:// ACTION_TAG_TO_BE_PLANTED:
                    return true;
                case 3:// ACTION_TAG_TO_BE_REMOVED:
                    return true;
                case 4:// ACTION_TAG_MOVED:
                    return false;
                case 5:// ACTION_TAG_NEW:
                    return false;
                case 6:// ACTION_TAG_REMOVED:
                    return false;
            }
            return false;
        }

        public override View GetDropDownView(int position, View convertView, ViewGroup parent)
        {
            // A recycled row may have been greyed, so enabled rows are made anew in their layout colour.
            View view = base.GetDropDownView(position, position > 3 && position < 7 ? convertView : null, parent);
            TextView textView = (TextView)view;
            // Only drop-down rows are greyed; the closed spinner keeps its layout colour. The cast
            // assumes the drop-down item layout's root is a TextView.
            if (position > 3 && position < 7) textView.SetTextColor(Color.Gray);
            return view;
        }
    }

    class CustomSpinnerAdapterViewHolder : Java.Lang.Object
    {
    }
}
