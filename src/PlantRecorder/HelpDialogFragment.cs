/*
 * Shows a help popup whose title, message and drawable name are kept in the fragment's Arguments
 * bundle, so they survive the system re-creating the fragment through the empty constructor.
 * OnCreateDialog reads them back, inflates the popup layout into an AlertDialog, and finds the
 * image by its name at run time.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using Color = Android.Graphics.Color;

using PlantRecorder.Utils;


namespace PlantRecorder
{
    public class HelpDialogFragment : AndroidX.Fragment.App.DialogFragment // helpDialog
    {
        private string title;
        private string text;
        private string imageName;

        // The system re-creates a shown fragment through this constructor and hands back its Arguments
        public HelpDialogFragment()
        {
        }

        public HelpDialogFragment(String dialogTitle, String dialogText, String imageName)
        {
            Arguments = new Bundle();
            // Keys come from nameof on the fields, so they stay equal to the nameof reads in
            // OnCreateDialog even if a field is renamed.
            Arguments.PutString(nameof(title), dialogTitle);
            Arguments.PutString(nameof(text), dialogText);
            Arguments.PutString(nameof(imageName), imageName);
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {            
            this.title = Arguments.GetString(nameof(title));
            this.text = Arguments.GetString(nameof(text));
            this.imageName = Arguments.GetString(nameof(imageName));
            AndroidX.AppCompat.App.AlertDialog.Builder builder = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity, Resource.Style.CancelButtonColour);
            builder.SetTitle(title);
            LayoutInflater inflater = (LayoutInflater)Activity.GetSystemService(Android.Content.Context.LayoutInflaterService);

            View view = inflater.Inflate(Resource.Layout.popup_dialog, null);
            
            builder.SetView(view);

            ImageView image = view.FindViewById<ImageView>(Resource.Id.popup_image);
            // GetIdentifier returns 0 when no drawable has this name, for example a misspelt name.
            // The image view then keeps its layout default and an error is logged instead of
            // throwing.
            int resID = Resources.GetIdentifier(imageName, "drawable", Activity.PackageName);

            if (resID != 0)
            {
                image.SetImageResource(resID);
            }
            else
                LogFile.WriteError("Error: image " + imageName + " not found");
            
            TextView messageTextview = view.FindViewById<TextView>(Resource.Id.message_for_popup);
            messageTextview.Text = text;

            return builder.Create();
        }
    }
}
