// Stand-in for the Android platform used to run the app off-phone: the AndroidX libraries the app
// names (AppCompat activity, alert dialog and widgets, fragments, Core helpers, preferences).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;
using StandIn;

namespace AndroidX.Fragment.App
  {
  public class FragmentActivity : Android.App.Activity
    {
    FragmentManager fragments;

    public FragmentManager SupportFragmentManager { get { return fragments ?? (fragments = new FragmentManager(this)); } }

    internal override void StateChanged ()
      {
      fragments?.MoveAll(fragments.ActivityState());
      }
    }

  public class Fragment
    {
    internal enum State { None, Created, Started }

    internal State state = State.None;
    internal ViewGroup container;

    public FragmentActivity Activity { get; internal set; }
    public Context Context { get { return Activity; } }
    public Bundle Arguments { get; set; }
    public string Tag { get; internal set; }
    public View View { get; private set; }
    public FragmentManager FragmentManager { get { return Activity?.SupportFragmentManager; } }
    public Android.Content.Res.Resources Resources
      {
      get { return Context?.Resources ?? throw new InvalidOperationException("Fragment " + GetType().Name + " not attached to a context."); }
      }

    public string GetString (int resId)
      {
      return Resources.GetString(resId);
      }

    public virtual void OnCreate (Bundle savedInstanceState) { }
    public virtual View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) { return null; }
    public virtual void OnDestroyView () { }

    internal virtual void CreateView ()
      {
      View = OnCreateView(new LayoutInflater(Activity), container, null);
      if (View != null && container != null && View.Parent == null)
        container.AddView(View);
      }

    internal virtual void Started () { }

    internal virtual void DestroyView ()
      {
      if (View != null)
        {
        OnDestroyView();
        View.Parent?.RemoveView(View);
        View = null;
        }
      }

    // Moves the fragment up or down its life cycle to the state given.
    internal void MoveTo (State target)
      {
      while (state < target)
        {
        switch (state)
          {
          case State.None:
            state = State.Created;
            // Always passes a null saved state, unlike Android, which hands a restored fragment
            // its saved bundle.
            OnCreate(null);
            CreateView();
            break;
          case State.Created:
            state = State.Started;
            Started();
            break;
          }
        }
      while (state > target)
        {
        switch (state)
          {
          case State.Started:
            state = State.Created;
            break;
          case State.Created:
            state = State.None;
            DestroyView();
            break;
          }
        }
      }
    }

  public class FragmentManager
    {
    readonly FragmentActivity activity;
    readonly List<Fragment> fragments = new List<Fragment>();

    internal FragmentManager (FragmentActivity activity)
      {
      this.activity = activity;
      }

    public Fragment FindFragmentByTag (string tag)
      {
      return fragments.Find(f => f.Tag == tag);
      }

    internal Fragment.State ActivityState ()
      {
      if (activity.IsDestroyed)
        return Fragment.State.None;
      return activity.IsStarted ? Fragment.State.Started : Fragment.State.Created;
      }

    internal void Add (Fragment fragment, ViewGroup container, string tag)
      {
      fragment.Activity = activity;
      fragment.Tag = tag;
      fragment.container = container;
      fragments.Add(fragment);
      fragment.MoveTo(ActivityState());
      }

    internal void Remove (Fragment fragment)
      {
      if (!fragments.Remove(fragment))
        return;
      fragment.MoveTo(Fragment.State.None);
      fragment.Activity = null;
      }

    internal void MoveAll (Fragment.State state)
      {
      foreach (Fragment fragment in fragments.ToArray())
        fragment.MoveTo(state);
      }
    }

  public class DialogFragment : Fragment
    {
    public Android.App.Dialog Dialog { get; private set; }

    public virtual Android.App.Dialog OnCreateDialog (Bundle savedInstanceState)
      {
      return new Android.App.Dialog(Activity);
      }

    // Added to the manager from the main queue, as a committed transaction is on the phone.
    public void Show (FragmentManager manager, string tag)
      {
      Phone.Post(() => manager.Add(this, null, tag));
      }

    internal override void CreateView ()
      {
      Dialog = OnCreateDialog(null);
      Dialog.SetCancelable(true);
      base.CreateView();
      if (View != null)
        Dialog.SetContentView(View);
      Dialog.Dismissed += () =>
        {
        if (state != State.None)
          FragmentManager?.Remove(this);
        };
      }

    internal override void Started ()
      {
      Dialog?.Show();
      }

    internal override void DestroyView ()
      {
      Android.App.Dialog dialog = Dialog;
      Dialog = null;
      dialog?.Dismiss();
      base.DestroyView();
      }
    }
  }

namespace AndroidX.AppCompat.App
  {
  public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
    ActionBar actionBar;

    public ActionBar SupportActionBar { get { return actionBar; } }

    public void SetSupportActionBar (AndroidX.AppCompat.Widget.Toolbar toolbar)
      {
      // Keeps nothing from the toolbar and makes a fresh action bar on each call, unlike
      // AppCompat, whose action bar wraps the toolbar and shows through it.
      actionBar = toolbar == null ? null : new ActionBar();
      }
    }

  public class ActionBar
    {
    public bool HomeAsUp { get; private set; }

    public void SetDisplayHomeAsUpEnabled (bool enabled) { HomeAsUp = enabled; }
    /// <summary>
    /// Empty bodies here and on the next line: these settings are dropped, unlike AppCompat's
    /// action bar, which changes what it shows.
    /// </summary>
    public void SetHomeButtonEnabled (bool enabled) { }
    public void SetDisplayShowTitleEnabled (bool enabled) { }
    }

  // A dialog with a title, message, icon, custom view and up to three buttons; pressing a
  // button calls its handler with the dialog as sender, then dismisses the dialog.
  public class AlertDialog : Android.App.Dialog
    {
    readonly List<(string Label, int Which, EventHandler<DialogClickEventArgs> Handler)> buttons =
      new List<(string, int, EventHandler<DialogClickEventArgs>)>();

    internal AlertDialog (Context context) : base(context)
      {
      }

    public int IconId { get; private set; }
    public override IReadOnlyList<string> ButtonLabels { get { return buttons.ConvertAll(b => b.Label); } }

    public override bool Press (string label)
      {
      int index = buttons.FindIndex(b => b.Label == label);
      if (index < 0 || !IsShowing)
        return false;
      var button = buttons[index];
      button.Handler?.Invoke(this, new DialogClickEventArgs());
      Dismiss();
      return true;
      }

    public class Builder
      {
      readonly AlertDialog dialog;
      bool cancelable = true;

      /// <summary>
      /// The theme resource id is ignored, unlike AndroidX, whose builder styles the dialog with
      /// that theme.
      /// </summary>
      public Builder (Context context, int themeResId)
        {
        dialog = new AlertDialog(context);
        }

      public Builder SetTitle (string title) { dialog.Title = title; return this; }
      public Builder SetMessage (string message) { dialog.Message = message; return this; }
      public Builder SetIcon (int iconId) { dialog.IconId = iconId; return this; }
      public Builder SetCancelable (bool flag) { cancelable = flag; return this; }

      public Builder SetView (View view)
        {
        dialog.SetContentView(view);
        return this;
        }

      Builder Button (string label, int which, EventHandler<DialogClickEventArgs> handler)
        {
        dialog.buttons.RemoveAll(b => b.Which == which);
        dialog.buttons.Add((label, which, handler));
        dialog.buttons.Sort((a, b) => a.Which.CompareTo(b.Which));
        return this;
        }

      public Builder SetPositiveButton (string text, EventHandler<DialogClickEventArgs> handler) { return Button(text, -1, handler); }
      public Builder SetNegativeButton (string text, EventHandler<DialogClickEventArgs> handler) { return Button(text, -2, handler); }

      public AlertDialog Create ()
        {
        dialog.SetCancelable(cancelable);
        return dialog;
        }
      }
    }
  }

namespace AndroidX.AppCompat.Widget
  {
  public class Toolbar : Android.Widget.FrameLayout
    {
    public Toolbar (Context context) : base(context) { }
    }

  public class AppCompatButton : Android.Widget.Button
    {
    public AppCompatButton (Context context) : base(context) { }
    }
  }

namespace AndroidX.Core.Content
  {
  public static class ContextCompat
    {
    public static int GetColor (Context context, int id)
      {
      return context.Resources.GetColor(id);
      }
    }
  }

namespace AndroidX.Core.Content.PM
  {
  public static class PackageInfoCompat
    {
    public static long GetLongVersionCode (Android.Content.PM.PackageInfo info)
      {
      return info.LongVersionCode;
      }
    }
  }

namespace AndroidX.Core.Graphics
  {
  public enum BlendModeCompat
    {
    SrcAtop = 10
    }

  public static class BlendModeColorFilterCompat
    {
    /// <summary>
    /// The blend mode argument is ignored and a plain colour filter is returned, unlike AndroidX,
    /// which builds a filter that blends the colour with the mode given.
    /// </summary>
    public static Android.Graphics.ColorFilter CreateBlendModeColorFilterCompat (int color, BlendModeCompat blendModeCompat)
      {
      return new Android.Graphics.ColorFilter(new Android.Graphics.Color(color));
      }
    }
  }

namespace AndroidX.Core.Widget
  {
  public static class TextViewCompat
    {
    public static void SetAutoSizeTextTypeUniformWithConfiguration (Android.Widget.TextView textView, int autoSizeMinTextSize,
                                                                    int autoSizeMaxTextSize, int autoSizeStepGranularity, int unit)
      {
      // The stand-in draws no text, so text sizes are not kept.
      }
    }
  }

namespace AndroidX.Preference
  {
  public static class PreferenceManager
    {
    public static ISharedPreferences GetDefaultSharedPreferences (Context context)
      {
      return context.GetSharedPreferences(context.PackageName + "_preferences", FileCreationMode.Private);
      }
    }
  }
