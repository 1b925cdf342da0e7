// Stand-in for the Android platform used to run the app off-phone: the host side of the phone,
// through which the device program and the tests set up, drive and read the running app.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace StandIn
  {
  public static class Phone
    {
    static readonly Queue<Action> queue = new Queue<Action>();
    static readonly List<Android.App.Activity> activities = new List<Android.App.Activity>();
    static readonly Dictionary<string, object> kept = new Dictionary<string, object>();

    // ---- set up ----
    public static void Reset (string storageRoot, string locale = "en-GB", bool hasStore = true)
      {
      StorageRoot = storageRoot;
      Locale = locale;
      // The phone's language is the culture of the app's main thread.
      System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo(locale);
      System.Globalization.CultureInfo.DefaultThreadCurrentCulture = culture;
      System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = culture;
      System.Globalization.CultureInfo.CurrentCulture = culture;
      System.Globalization.CultureInfo.CurrentUICulture = culture;
      HasStore = hasStore;
      queue.Clear();
      activities.Clear();
      kept.Clear();
      Toasts.Clear();
      Dialogs.Clear();
      BrowserUrls.Clear();
      FolderPickerOpen = false;
      picker = null;
      ScreenWidth = 1080;
      ScreenHeight = 2160;
      }

    public static string StorageRoot { get; private set; }
    public static string Locale { get; private set; } = "en-GB";
    public static bool HasStore { get; private set; } = true;
    public static Assembly App { get; set; }
    public static string AppDirectory { get { return AppContext.BaseDirectory; } }
    public static int ScreenWidth { get; set; } = 1080;
    public static int ScreenHeight { get; set; } = 2160;
    public const float Density = 2.625f;

    // An object kept for the run (cleared by Reset), e.g. shared preferences, clipboard, granted permissions.
    internal static T Keep<T> (string key) where T : new()
      {
      if (!kept.TryGetValue(key, out object value))
        {
        value = new T();
        kept[key] = value;
        }
      return (T)value;
      }

    // ---- main thread queue ----
    public static void Post (Action action)
      {
      queue.Enqueue(action);
      }

    public static void Drain ()
      {
      while (queue.Count > 0)
        queue.Dequeue()();
      }

    // ---- activities ----
    public static Android.App.Activity Launch ()
      {
      if (activities.Count > 0)
        return Top;
      Type launcher = App.GetTypes().FirstOrDefault(t =>
        t.GetCustomAttribute<Android.App.ActivityAttribute>() is Android.App.ActivityAttribute a && a.MainLauncher);
      if (launcher == null)
        throw new InvalidOperationException("The app has no [Activity(MainLauncher = true)] class.");
      Android.App.Activity.StartFrom(null, new Android.Content.Intent(Android.App.Application.Context, launcher), -1);
      Drain();
      return Top;
      }

    public static IReadOnlyList<Android.App.Activity> Activities { get { return activities; } }
    internal static List<Android.App.Activity> Stack { get { return activities; } }
    public static Android.App.Activity Top { get { return activities.Count > 0 ? activities[activities.Count - 1] : null; } }

    // Back: closes the folder picker, else cancels the top dialog (if cancelable), else ends the
    // action mode, else the top activity's OnBackPressed.
    public static void Back ()
      {
      Android.App.Dialog top = TopDialog;
      if (FolderPickerOpen)
        {
        CancelFolderPicker();
        return;
        }
      if (top != null)
        {
        if (top.Cancelable)
          top.Dismiss();
        }
      else if (Top?.CurrentActionMode != null)
        Top.CurrentActionMode.Finish();
      else if (Top != null)
        Top.OnBackPressed();
      Drain();
      }

    // ---- what the screen shows ----
    public static List<string> Toasts { get; } = new List<string>();
    public static List<Android.App.Dialog> Dialogs { get; } = new List<Android.App.Dialog>();
    // The last shown dialog of the top activity (dialogs of activities underneath are hidden by it).
    public static Android.App.Dialog TopDialog
      {
      get
        {
        for (int i = Dialogs.Count - 1; i >= 0; i--)
          if (Dialogs[i].Context == Top || !(Dialogs[i].Context is Android.App.Activity))
            return Dialogs[i];
        return null;
        }
      }
    public static List<string> BrowserUrls { get; } = new List<string>();

    static Dictionary<int, string> ResourceNames (string kind)
      {
      Dictionary<int, string> names = new Dictionary<int, string>();
      Type resource = App?.GetTypes().FirstOrDefault(t => t.Name == "Resource" && !t.IsNested);
      Type nested = resource?.GetNestedType(kind);
      if (nested != null)
        foreach (FieldInfo f in nested.GetFields(BindingFlags.Public | BindingFlags.Static))
          if (f.FieldType == typeof(int))
            names.TryAdd((int)f.GetValue(null), f.Name);
      return names;
      }

    static readonly Dictionary<string, Dictionary<int, string>> resourceNames = new Dictionary<string, Dictionary<int, string>>();
    static Assembly resourceNamesOf;

    // Name of a resource int of the app's Resource class (kind "Id", "Layout", "String", ...); null if none.
    internal static string ResourceName (string kind, int value)
      {
      if (resourceNamesOf != App)
        {
        resourceNames.Clear();
        resourceNamesOf = App;
        }
      if (!resourceNames.TryGetValue(kind, out Dictionary<int, string> names))
        {
        names = ResourceNames(kind);
        resourceNames[kind] = names;
        }
      return names.TryGetValue(value, out string name) ? name : null;
      }

    internal static int ResourceValue (string kind, string name)
      {
      ResourceName(kind, 0);
      foreach (KeyValuePair<int, string> pair in resourceNames[kind])
        if (pair.Value == name)
          return pair.Key;
      return 0;
      }

    public static string IdName (int id)
      {
      return ResourceName("Id", id);
      }

    public static int IdOf (string name)
      {
      return ResourceValue("Id", name);
      }

    // ---- folder picker ----
    static Android.App.Activity picker;
    static int pickerRequest;

    public static bool FolderPickerOpen { get; private set; }

    internal static void OpenFolderPicker (Android.App.Activity requester, int requestCode)
      {
      picker = requester;
      pickerRequest = requestCode;
      FolderPickerOpen = true;
      requester.PerformPause();
      requester.PerformStop();
      Print("[folder picker] open");
      }

    public static void PickFolder (string relativePath)
      {
      string rel = relativePath.Replace('\\', '/').Trim('/');
      System.IO.Directory.CreateDirectory(System.IO.Path.Combine(StorageRoot, rel));
      Android.Content.Intent data = new Android.Content.Intent();
      data.Data = Android.Net.Uri.Parse("content://com.android.externalstorage.documents/tree/primary%3A" + Uri.EscapeDataString(rel));
      data.AddFlags(Android.Content.ActivityFlags.GrantReadUriPermission | Android.Content.ActivityFlags.GrantWriteUriPermission
                    | Android.Content.ActivityFlags.GrantPersistableUriPermission);
      AnswerPicker(Android.App.Result.Ok, data);
      }

    public static void CancelFolderPicker ()
      {
      AnswerPicker(Android.App.Result.Canceled, null);
      }

    static void AnswerPicker (Android.App.Result result, Android.Content.Intent data)
      {
      if (!FolderPickerOpen)
        throw new InvalidOperationException("The folder picker is not open.");
      FolderPickerOpen = false;
      Android.App.Activity requester = picker;
      picker = null;
      int code = pickerRequest;
      Post(() => requester.DeliverResult(code, result, data));
      Drain();
      }

    // ---- device helpers ----
    public static void Rotate (bool landscape)
      {
      int small = Math.Min(ScreenWidth, ScreenHeight), large = Math.Max(ScreenWidth, ScreenHeight);
      ScreenWidth = landscape ? large : small;
      ScreenHeight = landscape ? small : large;
      }

    // ---- driving the screen (each drains the main queue afterwards) ----
    static long uptime = 1000;

    static void Touch (Android.Views.MotionEventActions action, long downTime, long eventTime, float x, float y)
      {
      Top?.OnTouchEvent(Android.Views.MotionEvent.Obtain(downTime, eventTime, action, x, y, Android.Views.MetaKeyStates.None));
      }

    // A finger held still on the screen at (x, y) past the long-press time, then lifted.
    public static void LongPress (float x, float y)
      {
      long down = uptime;
      uptime += Android.Views.GestureDetector.LongPressTimeout + 100;
      Touch(Android.Views.MotionEventActions.Down, down, down, x, y);
      Touch(Android.Views.MotionEventActions.Up, down, uptime, x, y);
      uptime += 100;
      Drain();
      }

    // A finger drawn across the screen by (dx, dy) from its middle.
    public static void Scroll (float dx, float dy)
      {
      float x = ScreenWidth / 2f, y = ScreenHeight / 2f;
      long down = uptime;
      Touch(Android.Views.MotionEventActions.Down, down, down, x, y);
      Touch(Android.Views.MotionEventActions.Move, down, down + 50, x + dx, y + dy);
      Touch(Android.Views.MotionEventActions.Up, down, down + 100, x + dx, y + dy);
      uptime += 200;
      Drain();
      }

    // A tap: focuses a view that takes focus on touch, then clicks it (a check box toggles).
    // False when the view is not on the screen or not enabled.
    public static bool Tap (Android.Views.View view)
      {
      if (view == null || !view.IsShown || !view.Enabled)
        return false;
      if (view.FocusableInTouchMode)
        view.RequestFocus();
      if (view.Clickable || view.HasOnClickListeners)
        view.PerformClick();
      Drain();
      return true;
      }

    public static bool LongTap (Android.Views.View view)
      {
      if (view == null || !view.IsShown || !view.Enabled || !view.LongClickable)
        return false;
      view.PerformLongClick();
      Drain();
      return true;
      }

    // Focuses the field and replaces its text by what is typed (keys its key listener refuses are lost).
    public static bool Type (Android.Views.View view, string text)
      {
      if (!(view is Android.Widget.TextView field) || !field.IsShown || !field.Enabled)
        return false;
      field.RequestFocus();
      Drain();
      if (field.KeyListener is Android.Text.Method.DigitsKeyListener digits)
        text = new string(text.Where(digits.Accepts).ToArray());
      field.Text = text;
      Drain();
      return true;
      }

    // The keyboard's Done key on the field.
    public static bool Ime (Android.Views.View view)
      {
      if (!(view is Android.Widget.TextView field) || !field.IsShown)
        return false;
      field.OnEditorAction(Android.Views.InputMethods.ImeAction.Done);
      Drain();
      return true;
      }

    // Opens the spinner's list and picks row n; false if that row cannot be picked.
    public static bool Select (Android.Widget.Spinner spinner, int n)
      {
      if (spinner == null || !spinner.IsShown || !spinner.Enabled)
        return false;
      bool picked = spinner.Pick(n);
      Drain();
      return picked;
      }

    // Picks an item (by its id name) of the top activity's options menu.
    public static bool Menu (string idName)
      {
      Android.App.Activity top = Top;
      Android.Views.IMenuItem item = top?.OptionsMenu?.FindItem(IdOf(idName));
      if (item == null || !item.IsVisible)
        return false;
      top.OnMenuItemSelected(item);
      Drain();
      return true;
      }

    // Picks an item (by its id name) of the action mode's bar.
    public static bool ActionItem (string idName)
      {
      Android.Views.ActionMode mode = Top?.CurrentActionMode;
      Android.Views.IMenuItem item = mode?.Menu.FindItem(IdOf(idName));
      if (item == null || !item.IsVisible)
        return false;
      mode.Pick(item);
      Drain();
      return true;
      }

    // The toolbar's up (home) button, when the top activity shows one.
    public static bool Up ()
      {
      if (!(Top is AndroidX.AppCompat.App.AppCompatActivity top) || top.SupportActionBar == null || !top.SupportActionBar.HomeAsUp)
        return false;
      top.OnMenuItemSelected(new Android.Views.MenuItem(Android.Resource.Id.Home, null));
      Drain();
      return true;
      }

    // Presses a button (by label) of the top dialog.
    public static bool Press (string label)
      {
      Android.App.Dialog dialog = TopDialog;
      if (dialog == null || !dialog.Press(label))
        return false;
      Drain();
      return true;
      }

    // Picks a date in the top dialog when it is a date picker, and presses OK.
    public static bool PickDate (DateTime date)
      {
      if (!(TopDialog is Android.App.DatePickerDialog picker))
        return false;
      picker.Pick(date);
      Drain();
      return true;
      }

    // The views on the screen: the top dialog's first, then the top activity's.
    public static IEnumerable<Android.Views.View> Views ()
      {
      List<Android.Views.View> found = new List<Android.Views.View>();
      if (TopDialog != null)
        Walk(TopDialog.Window.DecorView, found);
      if (Top != null)
        Walk(Top.Window.DecorView, found);
      return found;
      }

    static void Walk (Android.Views.View view, List<Android.Views.View> found)
      {
      found.Add(view);
      if (view is Android.Views.ViewGroup group)
        for (int i = 0; i < group.ChildCount; i++)
          Walk(group.GetChildAt(i), found);
      }

    // A view on the screen by id name or text; one that is shown comes before one that is not.
    public static Android.Views.View Find (string idNameOrText)
      {
      List<Android.Views.View> matches = Views().Where(v =>
        (v.Id != Android.Views.View.NoId && IdName(v.Id) == idNameOrText)
        || (v is Android.Widget.TextView t && t.Text == idNameOrText)).ToList();
      return matches.FirstOrDefault(v => v.IsShown) ?? matches.FirstOrDefault();
      }

    // Where a view's top-left corner is on the screen, through its parents' places and scales.
    public static (float X, float Y) ScreenPosition (Android.Views.View view)
      {
      float x = view.GetX(), y = view.GetY();
      for (Android.Views.View parent = view.Parent; parent != null; parent = parent.Parent)
        {
        x = parent.GetX() + parent.PivotX + (x - parent.PivotX) * parent.ScaleX;
        y = parent.GetY() + parent.PivotY + (y - parent.PivotY) * parent.ScaleY;
        }
      return (x, y);
      }

    internal static void Print (string text)
      {
      Console.WriteLine(text);
      }
    }
  }
