// Stand-in for the Android platform used to run the app off-phone: the AppIntro library (an intro
// activity showing one slide fragment at a time, with Next and Done in a bottom bar). Moving on from
// a slide that is an ISlidePolicy first asks it IsPolicyRespected.
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;

namespace AppIntro
  {
  public interface ISlidePolicy
    {
    bool IsPolicyRespected ();
    void OnUserIllegallyRequestedNextPage ();
    }

  public abstract class AppIntro : AndroidX.AppCompat.App.AppCompatActivity
    {
    readonly List<Fragment> slides = new List<Fragment>();
    ViewPager pager;
    Button next;
    Button done;

    protected override void OnCreate (Bundle savedInstanceState)
      {
      base.OnCreate(savedInstanceState);
      LinearLayout root = new LinearLayout(this);
      root.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
      pager = new ViewPager(this);
      pager.Id = View.GenerateViewId();
      pager.PageSelected += position => UpdateButtons();
      LinearLayout bar = new LinearLayout(this);
      next = new Button(this) { Text = "NEXT" };
      next.Click += (sender, e) => Next();
      done = new Button(this) { Text = "DONE" };
      done.Click += (sender, e) => Done();
      bar.AddView(next);
      bar.AddView(done);
      root.AddView(pager);
      root.AddView(bar);
      SetContentView(root);
      pager.Adapter = new SlideAdapter(this);
      }

    public void AddSlide (Fragment fragment)
      {
      slides.Add(fragment);
      pager.Adapter.NotifyDataSetChanged();
      UpdateButtons();
      }

    // Next shows on every slide but the last, Done on the last.
    void UpdateButtons ()
      {
      bool last = pager.CurrentItem >= slides.Count - 1;
      next.Visibility = last ? ViewStates.Gone : ViewStates.Visible;
      done.Visibility = last ? ViewStates.Visible : ViewStates.Gone;
      }

    // The stand-in's intro has no skip button, status bar or colours to set.
    public void ShowSkipButton (bool showButton)
      {
      }

    public void ShowStatusBar (bool show)
      {
      }

    public void SetBarColor (int color)
      {
      }

    public void SetSeparatorColor (int color)
      {
      }

    public virtual void OnDonePressed ()
      {
      }

    // Stand-in: the slide on the screen.
    public Fragment CurrentSlide { get { return slides.Count > 0 ? slides[pager.CurrentItem] : null; } }

    // A slide with a policy it does not respect keeps the user on it.
    bool MayLeaveSlide ()
      {
      if (CurrentSlide is ISlidePolicy policy && !policy.IsPolicyRespected())
        {
        policy.OnUserIllegallyRequestedNextPage();
        return false;
        }
      return true;
      }

    // Stand-in: the Next button (on any slide but the last).
    public void Next ()
      {
      if (pager.CurrentItem >= slides.Count - 1 || !MayLeaveSlide())
        return;
      pager.CurrentItem = pager.CurrentItem + 1;
      }

    // Stand-in: the Done button (on the last slide).
    public void Done ()
      {
      if (slides.Count == 0 || pager.CurrentItem != slides.Count - 1 || !MayLeaveSlide())
        return;
      OnDonePressed();
      }

    // The slides as pages; each is a fragment of this activity.
    class SlideAdapter : FragmentPagerAdapter
      {
      readonly AppIntro intro;

      internal SlideAdapter (AppIntro intro) : base(intro.SupportFragmentManager, BEHAVIOR_RESUME_ONLY_CURRENT_FRAGMENT)
        {
        this.intro = intro;
        }

      public override int Count { get { return intro.slides.Count; } }

      public override Fragment GetItem (int position)
        {
        return intro.slides[position];
        }
      }
    }
  }
