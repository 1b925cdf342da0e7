/*
 * Runs the first-run walkthrough on top of the AppIntro base activity. OnCreate queues five
 * IntroSlide pages, then a LicenceFragment page, and colours the bottom bar. The skip button is
 * hidden, so the user reaches MainActivity only through OnDonePressed.
 */
using Android.App;
using Android.OS;
using AndroidX.Core.Content;

namespace PlantRecorder
{
    [Activity(Label = "MyIntro", Theme = "@style/Theme.AppCompat.Light.NoActionBar")]
    public class AppIntroActivity : AppIntro.AppIntro
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);   
            // With no skip button, the only way forward is to page through to the licence page and
            // press Done.
            ShowSkipButton(false);
            AddSlide(IntroSlide.NewInstance(Resource.Layout.myintroslide, GetString(Resource.String.intro_title_0),
                Resource.Drawable.ic_plant_black, GetString(Resource.String.intro_description_0)));
            AddSlide(IntroSlide.NewInstance(Resource.Layout.myintroslide, GetString(Resource.String.intro_title_1),
                Resource.Drawable.ic_paint_brush, GetString(Resource.String.intro_description_1)));
            AddSlide(IntroSlide.NewInstance(Resource.Layout.myintroslide, GetString(Resource.String.intro_title_2),
                Resource.Drawable.ic_record_black, GetString(Resource.String.intro_description_2)));
            AddSlide(IntroSlide.NewInstance(Resource.Layout.myintroslide, GetString(Resource.String.intro_title_3),
                Resource.Drawable.ic_share_black, GetString(Resource.String.intro_description_3)));
            // The fifth page uses myintrolastslide instead of the layout shared by the first four.
            AddSlide(IntroSlide.NewInstance(Resource.Layout.myintrolastslide, GetString(Resource.String.intro_title_4),
                Resource.Drawable.ic_apple_watch, GetString(Resource.String.intro_description_4)));
            AddSlide(new LicenceFragment());
            ShowStatusBar(false);
            SetBarColor(ContextCompat.GetColor(this, Resource.Color.colorPrimary));
            SetSeparatorColor(ContextCompat.GetColor(this, Resource.Color.colorAccent));
        }

        public override void OnDonePressed()
        {
            // Finish runs after the start so that Back from MainActivity does not return to the
            // intro.
            StartActivity(new Android.Content.Intent(this, typeof(MainActivity)));
            Finish();
        }
    }
}
