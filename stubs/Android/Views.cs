// Stand-in for the Android platform used to run the app off-phone: Android.Views (views and view
// groups, focus, windows, touch events and gestures, menus, action modes, view animations).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics.Drawables;
using StandIn;

namespace Android.Views
  {
  public enum ViewStates
    {
    Visible = 0,
    Invisible = 4,
    Gone = 8
    }

  [Flags]
  public enum WindowManagerFlags
    {
    Fullscreen = 0x400
    }

  public class View : Java.Lang.Object
    {
    public const int NoId = -1;
    static int nextGeneratedId = 1;

    ViewStates visibility = ViewStates.Visible;
    ViewPropertyAnimator animator;
    bool attached;

    public View (Context context)
      {
      Context = context;
      }

    public Context Context { get; }
    public virtual int Id { get; set; } = NoId;
    public ViewGroup Parent { get; internal set; }
    public ViewGroup.LayoutParams LayoutParameters { get; set; }

    public static int GenerateViewId ()
      {
      return nextGeneratedId++;
      }

    public virtual ViewStates Visibility
      {
      get { return visibility; }
      set
        {
        visibility = value;
        if (value != ViewStates.Visible && IsFocused)
          ClearFocus();
        }
      }

    // Shown on screen: visible itself and all its parents.
    public bool IsShown
      {
      get
        {
        for (View v = this; v != null; v = v.Parent)
          if (v.visibility != ViewStates.Visible)
            return false;
        return attached;
        }
      }

    public bool IsAttachedToWindow { get { return attached; } }

    // ---- size and place: no layout pass; every view sits at its parent's top left, moved by its
    // translation, and its size comes from its layout parameters (a wrapped leaf is one 48dp row) ----
    public int Width { get { return Measure(true); } }
    public int Height { get { return Measure(false); } }

    /// <summary>
    /// Width and Height are worked out from the layout parameters on each read, whereas Android
    /// returns 0 for both until a layout pass has measured and placed the view.
    /// </summary>
    int Measure (bool width)
      {
      int given = LayoutParameters == null ? ViewGroup.LayoutParams.MatchParent : (width ? LayoutParameters.Width : LayoutParameters.Height);
      if (given >= 0)
        return given;
      int parent = Parent != null ? (width ? Parent.Width : Parent.Height) : (width ? Phone.ScreenWidth : Phone.ScreenHeight);
      if (given == ViewGroup.LayoutParams.WrapContent && !(this is ViewGroup))
        return width ? parent : Math.Min(parent, (int)(48 * Phone.Density));
      return parent;
      }

    public float TranslationX { get; set; }
    public float TranslationY { get; set; }
    public float ScaleX { get; set; } = 1;
    public float ScaleY { get; set; } = 1;
    public float PivotX { get; set; }
    public float PivotY { get; set; }
    public float Alpha { get; set; } = 1;
    public float GetX () { return TranslationX; }
    public float GetY () { return TranslationY; }
    public void SetX (float x) { TranslationX = x; }
    public void SetY (float y) { TranslationY = y; }
    /// <summary>
    /// SetZ does nothing here, whereas Android sets the view's translation Z from it.
    /// </summary>
    public void SetZ (float z) { }
    /// <summary>
    /// Padding is dropped here, whereas Android keeps it for layout and for reading back through
    /// the padding properties.
    /// </summary>
    public void SetPadding (int left, int top, int right, int bottom) { }

    /// <summary>
    /// Always false in this stub, whereas Android reports true after a layout request until the
    /// next layout pass runs.
    /// </summary>
    public bool IsLayoutRequested { get { return false; } }
    public virtual void Invalidate () { }

    // ---- state ----
    public bool Enabled { get; set; } = true;
    public bool Clickable { get; set; }
    public bool LongClickable { get; set; }
    public bool Selected { get; set; }
    public bool FocusableInTouchMode { get; set; }
    public bool IsFocused { get; private set; }
    public Android.OS.IBinder WindowToken { get { return attached ? FindRoot() as DecorView : null; } }
    /// <summary>
    /// Every view starts with a Drawable here, whereas on Android a view with no background set
    /// returns null.
    /// </summary>
    public Drawable Background { get; set; } = new Drawable();

    // ---- events ----
    EventHandler click;
    public event EventHandler Click
      {
      add { click += value; Clickable = true; }
      remove { click -= value; }
      }
    public event EventHandler<LongClickEventArgs> LongClick;
    public event EventHandler<FocusChangeEventArgs> FocusChange;

    public bool HasOnClickListeners { get { return click != null; } }

    public virtual bool PerformClick ()
      {
      if (click == null)
        return false;
      click(this, EventArgs.Empty);
      return true;
      }

    public virtual bool PerformLongClick ()
      {
      if (LongClick == null)
        return false;
      LongClickEventArgs args = new LongClickEventArgs(true);
      LongClick(this, args);
      return args.Handled;
      }

    // ---- focus: one focused view per window ----
    View FindRoot ()
      {
      View v = this;
      while (v.Parent != null)
        v = v.Parent;
      return v;
      }

    public bool RequestFocus ()
      {
      if (!FocusableInTouchMode || !Enabled || visibility != ViewStates.Visible)
        return false;
      if (IsFocused)
        return true;
      if (FindRoot() is DecorView decor)
        {
        View old = decor.Focused;
        if (old != null && old != this)
          old.LoseFocus();
        decor.Focused = this;
        }
      IsFocused = true;
      FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
      return true;
      }

    public void ClearFocus ()
      {
      if (IsFocused)
        LoseFocus();
      }

    void LoseFocus ()
      {
      if (FindRoot() is DecorView decor && decor.Focused == this)
        decor.Focused = null;
      IsFocused = false;
      FocusChange?.Invoke(this, new FocusChangeEventArgs(false));
      }

    // ---- finding views ----
    public virtual View FindViewById (int id)
      {
      if (id == NoId)
        return null;
      return Id == id ? this : null;
      }

    public T FindViewById<T> (int id) where T : View
      {
      return (T)FindViewById(id);
      }

    // ---- window attachment ----
    internal virtual void AttachTree (bool attach)
      {
      if (attached == attach)
        return;
      attached = attach;
      if (attach)
        OnAttachedToWindow();
      else
        {
        // Leaving the window drops focus without a focus change, as on the phone.
        if (IsFocused && FindRoot() is DecorView decor && decor.Focused == this)
          decor.Focused = null;
        IsFocused = false;
        }
      }

    protected internal virtual void OnAttachedToWindow () { }

    public ViewPropertyAnimator Animate ()
      {
      if (animator == null)
        animator = new ViewPropertyAnimator(this);
      return animator;
      }

    public class LongClickEventArgs : EventArgs
      {
      public LongClickEventArgs (bool handled)
        {
        Handled = handled;
        }

      public bool Handled { get; set; }
      }

    public class FocusChangeEventArgs : EventArgs
      {
      public FocusChangeEventArgs (bool hasFocus)
        {
        HasFocus = hasFocus;
        }

      public bool HasFocus { get; }
      }
    }

  public class ViewGroup : View
    {
    readonly List<View> children = new List<View>();

    public ViewGroup (Context context) : base(context)
      {
      }

    public int ChildCount { get { return children.Count; } }

    public View GetChildAt (int index)
      {
      return index >= 0 && index < children.Count ? children[index] : null;
      }

    public virtual void AddView (View child)
      {
      if (child.Parent != null)
        throw new InvalidOperationException("The specified child already has a parent. You must call RemoveView() on the child's parent first.");
      if (child.LayoutParameters == null)
        child.LayoutParameters = new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
      child.Parent = this;
      children.Add(child);
      if (IsAttachedToWindow)
        child.AttachTree(true);
      }

    public virtual void RemoveView (View child)
      {
      if (child == null || !children.Remove(child))
        return;
      child.AttachTree(false);
      child.Parent = null;
      }

    public virtual void RemoveAllViews ()
      {
      foreach (View child in children.ToArray())
        RemoveView(child);
      }

    public override View FindViewById (int id)
      {
      View found = base.FindViewById(id);
      if (found != null || id == NoId)
        return found;
      foreach (View child in children)
        {
        found = child.FindViewById(id);
        if (found != null)
          return found;
        }
      return null;
      }

    internal override void AttachTree (bool attach)
      {
      base.AttachTree(attach);
      foreach (View child in children.ToArray())
        child.AttachTree(attach);
      }

    public class LayoutParams
      {
      public const int MatchParent = -1;
      public const int WrapContent = -2;

      public LayoutParams (int width, int height)
        {
        Width = width;
        Height = height;
        }

      public int Width { get; set; }
      public int Height { get; set; }
      }
    }

  // The root of a window's views; it keeps the window's one focused view.
  class DecorView : ViewGroup, Android.OS.IBinder
    {
    public DecorView (Context context) : base(context)
      {
      }

    internal View Focused { get; set; }

    public void Attach ()
      {
      AttachTree(true);
      }

    public void Detach ()
      {
      AttachTree(false);
      }
    }

  public class Window
    {
    DecorView decor;
    readonly Context context;

    public Window (Context context)
      {
      this.context = context;
      }

    public View DecorView { get { return Decor; } }
    internal DecorView Decor { get { return decor ?? (decor = new DecorView(context)); } }

    // The stand-in has no status bar for the flags to hide.
    public void AddFlags (WindowManagerFlags flags)
      {
      }
    }

  // ---- inflating layouts ----
  public class LayoutInflater
    {
    readonly Context context;

    public LayoutInflater (Context context)
      {
      this.context = context;
      }

    public static LayoutInflater From (Context context)
      {
      return new LayoutInflater(context);
      }

    public View Inflate (int resource, ViewGroup root)
      {
      return Inflate(resource, root, root != null);
      }

    public View Inflate (int resource, ViewGroup root, bool attachToRoot)
      {
      View view = StandIn.LayoutReader.Inflate(context, resource, root, attachToRoot);
      return view;
      }
    }

  // ---- touch ----
  public enum MotionEventActions
    {
    Down = 0,
    Up = 1,
    Move = 2
    }

  public enum MetaKeyStates
    {
    None = 0
    }

  public class MotionEvent
    {
    MotionEvent (long downTime, long eventTime, MotionEventActions action, float x, float y)
      {
      DownTime = downTime;
      EventTime = eventTime;
      Action = action;
      X = x;
      Y = y;
      }

    /// <summary>
    /// The meta state is ignored here, whereas Android records it on the event.
    /// </summary>
    public static MotionEvent Obtain (long downTime, long eventTime, MotionEventActions action, float x, float y, MetaKeyStates metaState)
      {
      return new MotionEvent(downTime, eventTime, action, x, y);
      }

    public long DownTime { get; }
    public long EventTime { get; }
    public MotionEventActions Action { get; }
    public float X { get; }
    public float Y { get; }
    /// <summary>
    /// Any pointer index gives the one touch point here, whereas Android returns the coordinate of
    /// the pointer at that index and rejects an index out of range.
    /// </summary>
    public float GetX (int pointerIndex) { return X; }
    public float GetY (int pointerIndex) { return Y; }
    }

  // Turns the touch events handed to it into long presses and scrolls for its listener.
  public class GestureDetector
    {
    public const long LongPressTimeout = 500;
    const float TouchSlopDp = 8;

    readonly IOnGestureListener listener;
    MotionEvent down;
    float lastX, lastY;
    bool scrolling, longPressed;

    public GestureDetector (Context context, IOnGestureListener listener)
      {
      this.listener = listener;
      }

    public bool IsLongpressEnabled { get; set; } = true;

    public bool OnTouchEvent (MotionEvent e)
      {
      switch (e.Action)
        {
        case MotionEventActions.Down:
          down = e;
          lastX = e.X;
          lastY = e.Y;
          scrolling = false;
          longPressed = false;
          return listener.OnDown(e);

        case MotionEventActions.Move:
          if (down == null)
            return false;
          CheckLongPress(e);
          if (longPressed)
            return false;
          float dx = lastX - e.X, dy = lastY - e.Y;
          if (!scrolling)
            {
            float slop = TouchSlopDp * Phone.Density;
            if (Math.Abs(e.X - down.X) <= slop && Math.Abs(e.Y - down.Y) <= slop)
              return false;
            scrolling = true;
            }
          lastX = e.X;
          lastY = e.Y;
          return listener.OnScroll(down, e, dx, dy);

        case MotionEventActions.Up:
          if (down == null)
            return false;
          CheckLongPress(e);
          down = null;
          return false;

        default:
          down = null;
          return false;
        }
      }

    // The phone fires a long press when a touch stays put for the timeout; the stand-in sees
    // the time passed when the next event of the touch arrives.
    void CheckLongPress (MotionEvent e)
      {
      if (IsLongpressEnabled && !scrolling && !longPressed && e.EventTime - down.DownTime >= LongPressTimeout)
        {
        longPressed = true;
        listener.OnLongPress(down);
        }
      }

    /// <summary>
    /// Only three of the six methods of Android's gesture listener exist here, so show press,
    /// single tap up and fling are never reported.
    /// </summary>
    public interface IOnGestureListener
      {
      bool OnDown (MotionEvent e);
      void OnLongPress (MotionEvent e);
      bool OnScroll (MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
      }
    }

  // ---- menus ----
  public interface IMenuItem
    {
    int ItemId { get; }
    bool IsVisible { get; }
    IMenuItem SetVisible (bool visible);
    }

  public interface IMenu
    {
    IMenuItem FindItem (int id);
    }

  public class Menu : IMenu
    {
    readonly List<MenuItem> items = new List<MenuItem>();

    // Stand-in: the items in order.
    public IReadOnlyList<MenuItem> Items { get { return items; } }

    public IMenuItem FindItem (int id)
      {
      return items.Find(i => i.ItemId == id);
      }

    internal void Add (MenuItem item)
      {
      items.Add(item);
      }
    }

  public class MenuItem : IMenuItem
    {
    public MenuItem (int id, string title)
      {
      ItemId = id;
      TitleFormatted = title;
      }

    public int ItemId { get; }
    public string TitleFormatted { get; }
    public bool IsVisible { get; private set; } = true;
    public IMenuItem SetVisible (bool visible) { IsVisible = visible; return this; }
    }

  public class MenuInflater
    {
    readonly Context context;

    public MenuInflater (Context context)
      {
      this.context = context;
      }

    public void Inflate (int menuRes, IMenu menu)
      {
      StandIn.LayoutReader.InflateMenu(context, menuRes, menu);
      }
    }

  public class ActionMode
    {
    readonly Android.App.Activity activity;
    readonly ICallback callback;
    bool finished;

    internal ActionMode (Android.App.Activity activity, ICallback callback)
      {
      this.activity = activity;
      this.callback = callback;
      Menu = new Menu();
      }

    public string Title { get; set; }
    public Menu Menu { get; }
    public MenuInflater MenuInflater { get { return new MenuInflater(activity); } }

    // Stand-in: the user picks an item of the action bar of this mode.
    public bool Pick (IMenuItem item)
      {
      return callback.OnActionItemClicked(this, item);
      }

    public void Finish ()
      {
      if (finished)
        return;
      finished = true;
      if (activity.CurrentActionMode == this)
        activity.CurrentActionMode = null;
      callback.OnDestroyActionMode(this);
      }

    public interface ICallback
      {
      bool OnCreateActionMode (ActionMode mode, IMenu menu);
      bool OnPrepareActionMode (ActionMode mode, IMenu menu);
      bool OnActionItemClicked (ActionMode mode, IMenuItem item);
      void OnDestroyActionMode (ActionMode mode);
      }
    }

  // ---- animations: the values asked for one frame are set together from the main queue, between
  // the listener's start and end (the listener stays with the view's animator, as on the phone) ----
  public class ViewPropertyAnimator
    {
    readonly View view;
    readonly List<Action> changes = new List<Action>();
    Android.Animation.Animator.IAnimatorListener listener;
    bool pending;

    internal ViewPropertyAnimator (View view)
      {
      this.view = view;
      }

    ViewPropertyAnimator Change (Action change)
      {
      changes.Add(change);
      if (!pending)
        {
        pending = true;
        Phone.Post(Run);
        }
      return this;
      }

    void Run ()
      {
      pending = false;
      Action[] now = changes.ToArray();
      changes.Clear();
      Android.Animation.Animator.IAnimatorListener l = listener;
      Android.Animation.Animator animation = new Android.Animation.Animator();
      l?.OnAnimationStart(animation);
      foreach (Action change in now)
        change();
      l?.OnAnimationEnd(animation);
      }

    public ViewPropertyAnimator Alpha (float value) { return Change(() => view.Alpha = value); }
    public ViewPropertyAnimator TranslationY (float value) { return Change(() => view.TranslationY = value); }

    /// <summary>
    /// The duration is ignored and the values jump to their targets on the next posted run, whereas
    /// Android animates them over the duration.
    /// </summary>
    public ViewPropertyAnimator SetDuration (long duration)
      {
      return this;
      }

    public ViewPropertyAnimator SetListener (Android.Animation.Animator.IAnimatorListener listener)
      {
      this.listener = listener;
      return this;
      }
    }
  }

namespace Android.Animation
  {
  public class Animator
    {
    internal Animator ()
      {
      }

    public interface IAnimatorListener
      {
      void OnAnimationEnd (Animator animation);
      void OnAnimationStart (Animator animation);
      }
    }
  }

namespace Android.Views.InputMethods
  {
  public enum ImeAction
    {
    Done = 6
    }

  public class InputMethodManager
    {
    /// <summary>
    /// Any non-null token gives true here and the flags are ignored, whereas Android returns true
    /// only when a keyboard that was shown gets hidden.
    /// </summary>
    public bool HideSoftInputFromWindow (Android.OS.IBinder windowToken, int flags)
      {
      return windowToken != null;
      }
    }
  }
