using AndroidX.Fragment.App;
using AndroidX.Preference;
using AndroidX.AppCompat.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Graphics;
using AndroidX.AppCompat.Widget;
using AppIntro;


using PlantRecorder.Utils;


namespace PlantRecorder
{
    public class LicenceFragment : AndroidX.Fragment.App.Fragment, ISlidePolicy
    {

        private CheckBox LicenceCheckBox;
        private ImageView titleLogo;



        // Determines whether the user has ticked the Licence Agreement
        // A toast message is displayed if not
        // Required by AppIntro's ISLidePolicy interface
        public bool IsPolicyRespected()
        {
            if (LicenceCheckBox == null)
            {
                LogFile.WriteError("LicenceFragment: Check box unusable");
                return false;
            }

            // Note: The older getboolean methods did not work, so changed it to artificially marking as true
            if (LicenceCheckBox.Checked)
            {
                var prefs = PreferenceManager.GetDefaultSharedPreferences(Activity); ;
                ISharedPreferencesEditor editor = prefs.Edit();
                editor.PutBoolean(AppIntroStrings.EULA_ACCEPTED_KEY, true);
                editor.Apply();
            }

            return LicenceCheckBox.Checked;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        // only called once during startup
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_licence_slide, container, false);
            LicenceCheckBox = view.FindViewById<CheckBox>(Resource.Id.licence_accept);
            titleLogo = view.FindViewById<ImageView>(Resource.Id.content_logo_title);

            return view;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            if (titleLogo != null)
            {

                titleLogo.SetImageBitmap(null);
                titleLogo.Drawable.Dispose();
                titleLogo.Dispose();
                titleLogo = null;
            }

            if (LicenceCheckBox != null)
            {
                LicenceCheckBox.Dispose();
                LicenceCheckBox = null;
            }
        }

        // Notify user of the importance of ticking the Licence Agreement to acquire the app use
        public void OnUserIllegallyRequestedNextPage()
        {
            Toast.MakeText(Activity, "Please accept the Licence Agreement before proceeding", ToastLength.Short).Show();
        }
    }
}
