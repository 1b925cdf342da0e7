// Stand-in for the Android platform used to run the app off-phone: Android.App (activities and
// their life cycle on the main queue, the application context, dialogs, date picker, toasts' owner).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using StandIn;

namespace Android.App
  {
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class ActivityAttribute : Attribute
    {
    public string Label { get; set; }
    public string Icon { get; set; }
    public string Theme { get; set; }
    public bool MainLauncher { get; set; }
    }

  public enum Result
    {
    Canceled = 0,
    Ok = -1
    }

  public class Application : Context
    {
    static readonly Application context = new Application();

    public static Context Context { get { return context; } }
    }

  public class Activity : Context
    {
    enum State { New, Created, Started, Resumed, Paused, Stopped, Destroyed }

    State state = State.New;
    bool menuCreated;
    ScreenOrientation requestedOrientation = ScreenOrientation.Unspecified;

    public Activity ()
      {
      Window = new Window(this);
      }

    public Intent Intent { get; set; }
    public Window Window { get; }
    public bool IsFinishing { get; private set; }
    public bool IsDestroyed { get { return state == State.Destroyed; } }
    public virtual MenuInflater MenuInflater { get { return new MenuInflater(this); } }
    /// <summary>
    /// Gives the application context, unlike Android, where an activity's base context is its own
    /// context object rather than the Application.
    /// </summary>
    public override Context BaseContext { get { return Application.Context; } }

    // Stand-in: what the device reads and drives.
    public Menu OptionsMenu { get; private set; }
    public ActionMode CurrentActionMode { get; internal set; }
    internal bool IsStarted { get { return state == State.Started || state == State.Resumed || state == State.Paused; } }

    // ---- life cycle ----
    protected virtual void OnCreate (Bundle savedInstanceState) { }
    protected virtual void OnStart () { }
    protected virtual void OnResume () { }
    protected virtual void OnPause () { }
    protected virtual void OnStop () { }
    protected virtual void OnDestroy () { }
    protected virtual void OnActivityResult (int requestCode, Result resultCode, Intent data) { }

    public virtual void OnBackPressed ()
      {
      Finish();
      }

    public virtual bool OnCreateOptionsMenu (IMenu menu)
      {
      return true;
      }

    public virtual bool OnOptionsItemSelected (IMenuItem item)
      {
      return false;
      }

    public virtual bool OnTouchEvent (MotionEvent e)
      {
      return false;
      }

    // After each step of the life cycle (fragments follow the activity).
    internal virtual void StateChanged () { }

    // Starts what an intent names: an activity of the app, the folder picker, or the browser.
    internal static void StartFrom (Activity from, Intent intent, int requestCode)
      {
      if (intent.Action == Intent.ActionView && intent.Data != null)
        {
        Phone.BrowserUrls.Add(intent.Data.ToString());
        Phone.Print("[browser] " + intent.Data.ToString());
        return;
        }
      if (intent.Action == Intent.ActionOpenDocumentTree && from != null)
        {
        Phone.Post(() => Phone.OpenFolderPicker(from, requestCode));
        return;
        }
      if (intent.TargetType == null || !typeof(Activity).IsAssignableFrom(intent.TargetType))
        throw new ActivityNotFoundException("No activity found to handle " + intent.Action);
      Phone.Post(() => Start(intent.TargetType, intent));
      }

    static void Start (Type type, Intent intent)
      {
      Activity below = Phone.Top;
      if (below != null && below.state == State.Resumed)
        below.PerformPause();

      Activity activity = (Activity)Activator.CreateInstance(type);
      activity.Intent = intent;
      Phone.Stack.Add(activity);
      activity.Create(null);

      if (below != null && below.state == State.Paused && !below.IsFinishing)
        below.PerformStop();
      }

    void Create (Bundle savedInstanceState)
      {
      state = State.Created;
      OnCreate(savedInstanceState);
      StateChanged();
      if (IsFinishing)
        return;
      PerformStart();
      PerformResume();
      }

    void PerformStart ()
      {
      state = State.Started;
      OnStart();
      StateChanged();
      }

    internal void PerformResume ()
      {
      if (state == State.Stopped)
        PerformStart();
      state = State.Resumed;
      OnResume();
      StateChanged();
      Window.Decor.Attach();
      if (!menuCreated)
        {
        menuCreated = true;
        Phone.Post(() =>
          {
          if (state == State.Destroyed)
            return;
          Menu menu = new Menu();
          OptionsMenu = menu;
          OnCreateOptionsMenu(menu);
          });
        }
      }

    internal void PerformPause ()
      {
      if (state != State.Resumed)
        return;
      state = State.Paused;
      OnPause();
      StateChanged();
      }

    internal void PerformStop ()
      {
      if (state != State.Paused && state != State.Started)
        return;
      state = State.Stopped;
      OnStop();
      StateChanged();
      }

    void PerformDestroy ()
      {
      PerformPause();
      PerformStop();
      state = State.Destroyed;
      StateChanged();
      OnDestroy();
      foreach (Dialog dialog in Phone.Dialogs.ToArray())
        if (dialog.Context == this)
          dialog.Dismiss();
      CurrentActionMode?.Finish();
      Window.Decor.Detach();
      }

    // Ends this activity (queued) and resumes the one underneath.
    void Close ()
      {
      if (state == State.Destroyed || !Phone.Stack.Contains(this))
        return;
      bool wasTop = Phone.Top == this;
      PerformPause();
      Phone.Stack.Remove(this);
      if (wasTop && Phone.Top != null && !Phone.Top.IsFinishing && Phone.Top.state != State.Resumed)
        Phone.Top.PerformResume();
      PerformDestroy();
      }

    internal void DeliverResult (int code, Result result, Intent data)
      {
      if (state == State.Destroyed)
        return;
      if (state == State.Stopped)
        PerformStart();
      OnActivityResult(code, result, data);
      if (Phone.Top == this && state != State.Resumed && !IsFinishing)
        PerformResume();
      }

    public void Finish ()
      {
      if (IsFinishing)
        return;
      IsFinishing = true;
      Phone.Post(Close);
      }

    public void FinishAndRemoveTask ()
      {
      foreach (Activity activity in new List<Activity>(Phone.Stack))
        if (activity != this)
          activity.Finish();
      Finish();
      }

    void Recreate ()
      {
      Phone.Post(() =>
        {
        int index = Phone.Stack.IndexOf(this);
        if (index < 0 || state == State.Destroyed)
          return;
        PerformDestroy();
        Activity fresh = (Activity)Activator.CreateInstance(GetType());
        fresh.Intent = Intent;
        fresh.requestedOrientation = requestedOrientation;
        Phone.Stack[index] = fresh;
        // The new instance gets an empty bundle, unlike Android, which passes it the state that
        // the old instance saved before it was destroyed.
        fresh.Create(new Bundle());
        if (Phone.Top != fresh)
          {
          fresh.PerformPause();
          fresh.PerformStop();
          }
        });
      }

    public ScreenOrientation RequestedOrientation
      {
      get { return requestedOrientation; }
      set
        {
        requestedOrientation = value;
        bool landscape = Phone.ScreenWidth > Phone.ScreenHeight;
        bool wantLandscape = value == ScreenOrientation.Landscape;
        bool wantPortrait = value == ScreenOrientation.Portrait;
        if ((wantLandscape && !landscape) || (wantPortrait && landscape))
          {
          Phone.Rotate(wantLandscape);
          Recreate();
          }
        }
      }

    // ---- content ----
    public virtual void SetContentView (int layoutResId)
      {
      Window.Decor.RemoveAllViews();
      new LayoutInflater(this).Inflate(layoutResId, Window.Decor, true);
      }

    public virtual void SetContentView (View view)
      {
      Window.Decor.RemoveAllViews();
      Window.Decor.AddView(view);
      }

    public View FindViewById (int id)
      {
      return Window.Decor.FindViewById(id);
      }

    public T FindViewById<T> (int id) where T : View
      {
      return (T)FindViewById(id);
      }

    public void RunOnUiThread (Action action)
      {
      // Runs the action at once on the calling thread, unlike Android, which queues it for the UI
      // thread when called from another thread.
      action();
      }

    public void StartActivity (Intent intent)
      {
      StartFrom(this, intent, -1);
      }

    public void StartActivityForResult (Intent intent, int requestCode)
      {
      StartFrom(this, intent, requestCode);
      }

    public ISharedPreferences GetPreferences (FileCreationMode mode)
      {
      return GetSharedPreferences(GetType().FullName, mode);
      }

    public virtual ActionMode StartActionMode (ActionMode.ICallback callback)
      {
      CurrentActionMode?.Finish();
      ActionMode mode = new ActionMode(this, callback);
      if (!callback.OnCreateActionMode(mode, mode.Menu))
        return null;
      callback.OnPrepareActionMode(mode, mode.Menu);
      CurrentActionMode = mode;
      return mode;
      }

    // Stand-in: a menu item picked in the options menu (as the toolbar does it).
    public virtual bool OnMenuItemSelected (IMenuItem item)
      {
      return OnOptionsItemSelected(item);
      }
    }

  // ---- dialogs ----
  public class Dialog
    {
    readonly Context context;

    public Dialog (Context context)
      {
      this.context = context;
      Window = new Window(context);
      }

    public Context Context { get { return context; } }
    public bool IsShowing { get; private set; }
    public bool Cancelable { get; private set; } = true;
    public Window Window { get; }

    internal event Action Dismissed;

    // Stand-in: what the device reads.
    public virtual string Title { get; set; }
    public virtual string Message { get; set; }
    public virtual IReadOnlyList<string> ButtonLabels { get { return new string[0]; } }
    public View ContentView { get { return Window.Decor.ChildCount > 0 ? Window.Decor.GetChildAt(0) : null; } }

    // Stand-in: presses the button of that label; false when the dialog has none.
    public virtual bool Press (string label)
      {
      return false;
      }

    public void SetCancelable (bool flag)
      {
      Cancelable = flag;
      }

    public virtual void SetContentView (View view)
      {
      Window.Decor.RemoveAllViews();
      if (view != null)
        Window.Decor.AddView(view);
      }

    public View FindViewById (int id)
      {
      return Window.Decor.FindViewById(id);
      }

    public T FindViewById<T> (int id) where T : View
      {
      return (T)FindViewById(id);
      }

    public void Show ()
      {
      if (IsShowing)
        return;
      IsShowing = true;
      Phone.Dialogs.Add(this);
      Window.Decor.Attach();
      }

    public void Dismiss ()
      {
      if (!IsShowing)
        return;
      IsShowing = false;
      Phone.Dialogs.Remove(this);
      Window.Decor.Detach();
      Dismissed?.Invoke();
      }
    }

  // A date picker in a dialog; OK hands the picked date to the listener.
  public class DatePickerDialog : Dialog
    {
    readonly IOnDateSetListener listener;

    public DatePickerDialog (Context context, IOnDateSetListener listener, int year, int monthOfYear, int dayOfMonth) : base(context)
      {
      this.listener = listener;
      DatePicker = new Android.Widget.DatePicker(context);
      DatePicker.UpdateDate(year, monthOfYear, dayOfMonth);
      SetContentView(DatePicker);
      }

    public Android.Widget.DatePicker DatePicker { get; }
    public override IReadOnlyList<string> ButtonLabels { get { return new[] { "Cancel", "OK" }; } }

    // Stand-in: the user picks a date and presses OK.
    public void Pick (DateTime date)
      {
      DatePicker.UpdateDate(date.Year, date.Month - 1, date.Day);
      Press("OK");
      }

    public override bool Press (string label)
      {
      if (!IsShowing)
        return false;
      if (label == "OK")
        {
        Android.Widget.DatePicker p = DatePicker;
        listener.OnDateSet(p, p.Year, p.Month, p.DayOfMonth);
        Dismiss();
        return true;
        }
      if (label == "Cancel")
        {
        Dismiss();
        return true;
        }
      return false;
      }

    public interface IOnDateSetListener
      {
      void OnDateSet (Android.Widget.DatePicker view, int year, int month, int dayOfMonth);
      }
    }
  }
