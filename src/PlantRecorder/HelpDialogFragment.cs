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

        public HelpDialogFragment(String dialogTitle, String dialogText, String imageName)
        {
            this.title = dialogTitle;
            this.text = dialogText;
            this.imageName = imageName;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {            
            AndroidX.AppCompat.App.AlertDialog.Builder builder = new AndroidX.AppCompat.App.AlertDialog.Builder(Activity, Resource.Style.CancelButtonColour);
            LayoutInflater inflater = (LayoutInflater)Activity.GetSystemService(Android.Content.Context.LayoutInflaterService);

            View view = inflater.Inflate(Resource.Layout.popup_dialog, null);
            
            builder.SetView(view);

            ImageView image = view.FindViewById<ImageView>(Resource.Id.popup_image);
            int resID = Resources.GetIdentifier(imageName, "drawable", Activity.PackageName);

            if (resID != 0)
            {
                image.SetImageResource(resID);
            }
            else
                LogFile.WriteError("Error: image " + imageName + " not found");
            
            TextView messageTextview = view.FindViewById<TextView>(Resource.Id.message_for_popup);
            messageTextview.Text = text;

            

            Dialog myAlert = builder.Create();



            return myAlert;

        }
    }
}
