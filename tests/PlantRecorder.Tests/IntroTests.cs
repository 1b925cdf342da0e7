/*
 * Runs the first start through the intro and the licence. Five Next calls reach the licence slide,
 * and Done is refused with a toast until licence_accept is tapped. The next Done replaces the
 * intro with MainActivity alone, opens the folder dialog and stores licenceAccepted as true. After
 * the app is finished, a new launch opens MainActivity at once, so the stored acceptance skips the
 * intro.
 */
using System.Linq;
using Android.Widget;
using StandIn;
using Xunit;

namespace PlantRecorder.Tests
  {
  public class IntroTests
    {
    [Fact]
    public void FirstStartShowsIntroAndLicenceMustBeAcceptedBeforeFolderDialog ()
      {
      TestPhone.New();
      Phone.Launch();
      AppIntroActivity intro = Assert.IsType<AppIntroActivity>(Phone.Top);
      Assert.Equal("Welcome to the Plant Recorder", TestPhone.Text("view_slidetitle"));
      for (int i = 0; i < 5; i++)
        intro.Next();
      Phone.Drain();
      Assert.IsType<LicenceFragment>(intro.CurrentSlide);

      intro.Done();
      Phone.Drain();
      Assert.Same(intro, Phone.Top);
      Assert.Contains("Please accept the Licence Agreement before proceeding", Phone.Toasts);

      Assert.True(Phone.Tap(Phone.Find("licence_accept")));
      intro.Done();
      Phone.Drain();
      Assert.IsType<MainActivity>(Phone.Top);
      Assert.Single(Phone.Activities);
      Assert.Equal("Choose Plant Recorder directory", Phone.TopDialog.Title);
      Assert.True(AndroidX.Preference.PreferenceManager.GetDefaultSharedPreferences(Phone.Top).GetBoolean("licenceAccepted", false));

      Phone.Top.Finish();
      Phone.Drain();
      Assert.Null(Phone.Top);
      Phone.Launch();
      Assert.IsType<MainActivity>(Phone.Top);
      }
    }
  }
