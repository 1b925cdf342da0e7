// Stand-in for the Android platform used to run the app off-phone: Android.Content (Context,
// Intent, shared preferences, clipboard, broadcast receivers, dialog button events).
using System;
using System.Collections.Generic;
using StandIn;

namespace Android.Content
  {
  public enum FileCreationMode
    {
    Private = 0
    }

  [Flags]
  public enum ActivityFlags
    {
    None = 0,
    GrantReadUriPermission = 1,
    GrantWriteUriPermission = 2,
    GrantPersistableUriPermission = 64
    }

  public abstract class Context : Java.Lang.Object
    {
    public const string LayoutInflaterService = "layout_inflater";
    public const string ClipboardService = "clipboard";
    public const string StorageService = "storage";
    public const string InputMethodService = "input_method";

    public virtual Context ApplicationContext { get { return Android.App.Application.Context; } }
    public virtual Context BaseContext { get { return this; } }
    public virtual string PackageName { get { return PM.PackageManager.ManifestPackage(); } }
    public virtual Android.Content.Res.Resources Resources { get { return Android.Content.Res.Resources.System; } }
    public virtual Android.Content.Res.AssetManager Assets { get { return Android.Content.Res.AssetManager.Instance; } }
    public virtual PM.PackageManager PackageManager { get { return Phone.Keep<PM.PackageManager>("PackageManager"); } }
    public virtual ContentResolver ContentResolver { get { return Phone.Keep<ContentResolver>("ContentResolver"); } }

    public virtual object GetSystemService (string name)
      {
      switch (name)
        {
        case LayoutInflaterService:
          return new Android.Views.LayoutInflater(this);
        case ClipboardService:
          return Phone.Keep<ClipboardManager>("ClipboardManager");
        case StorageService:
          return Phone.Keep<Android.OS.Storage.StorageManager>("StorageManager");
        case InputMethodService:
          return Phone.Keep<Android.Views.InputMethods.InputMethodManager>("InputMethodManager");
        default:
          return null;
        }
      }

    public string GetString (int resId)
      {
      return Resources.GetString(resId);
      }

    public virtual ISharedPreferences GetSharedPreferences (string name, FileCreationMode mode)
      {
      Dictionary<string, SharedPreferences> all = Phone.Keep<Dictionary<string, SharedPreferences>>("SharedPreferences");
      if (!all.TryGetValue(name, out SharedPreferences prefs))
        {
        prefs = new SharedPreferences();
        all[name] = prefs;
        }
      return prefs;
      }
    }

  public class ActivityNotFoundException : Exception
    {
    public ActivityNotFoundException (string message) : base(message)
      {
      }
    }

  public class Intent
    {
    public const string ActionView = "android.intent.action.VIEW";
    public const string ActionOpenDocumentTree = "android.intent.action.OPEN_DOCUMENT_TREE";

    readonly Dictionary<string, object> extras = new Dictionary<string, object>();

    public Intent ()
      {
      }

    public Intent (string action)
      {
      Action = action;
      }

    public Intent (string action, Android.Net.Uri uri)
      {
      Action = action;
      Data = uri;
      }

    /// <summary>
    /// The packageContext argument is ignored and only the target type is kept. Android's Intent
    /// uses the context's package together with the class to set an explicit component on the
    /// intent.
    /// </summary>
    public Intent (Context packageContext, Type type)
      {
      TargetType = type;
      }

    public string Action { get; set; }
    public Android.Net.Uri Data { get; set; }
    public ActivityFlags Flags { get; set; }
    internal Type TargetType { get; }

    public Intent AddFlags (ActivityFlags flags)
      {
      Flags |= flags;
      return this;
      }

    public Intent PutExtra (string name, string value) { extras[name] = value; return this; }
    public Intent PutExtra (string name, int value) { extras[name] = value; return this; }
    public Intent PutExtra (string name, float value) { extras[name] = value; return this; }
    public Intent PutExtra (string name, bool value) { extras[name] = value; return this; }
    public Intent PutExtra (string name, Android.Net.Uri value) { extras[name] = value; return this; }

    public bool HasExtra (string name)
      {
      return extras.ContainsKey(name);
      }

    public string GetStringExtra (string name)
      {
      return extras.TryGetValue(name, out object v) ? v as string : null;
      }

    public int GetIntExtra (string name, int defaultValue)
      {
      return extras.TryGetValue(name, out object v) && v is int i ? i : defaultValue;
      }

    public float GetFloatExtra (string name, float defaultValue)
      {
      return extras.TryGetValue(name, out object v) && v is float f ? f : defaultValue;
      }

    public bool GetBooleanExtra (string name, bool defaultValue)
      {
      return extras.TryGetValue(name, out object v) && v is bool b ? b : defaultValue;
      }

    public object GetParcelableExtra (string name)
      {
      return extras.TryGetValue(name, out object v) ? v : null;
      }
    }

  public class IntentFilter
    {
    readonly string action;

    public IntentFilter (string action)
      {
      this.action = action;
      }

    public bool HasAction (string action)
      {
      return this.action == action;
      }
    }

  public abstract class BroadcastReceiver
    {
    public abstract void OnReceive (Context context, Intent intent);
    }

  // ---- shared preferences ----
  public interface ISharedPreferences
    {
    bool GetBoolean (string key, bool defValue);
    int GetInt (string key, int defValue);
    float GetFloat (string key, float defValue);
    string GetString (string key, string defValue);
    ISharedPreferencesEditor Edit ();
    }

  public interface ISharedPreferencesEditor
    {
    ISharedPreferencesEditor PutBoolean (string key, bool value);
    ISharedPreferencesEditor PutInt (string key, int value);
    ISharedPreferencesEditor PutFloat (string key, float value);
    ISharedPreferencesEditor PutString (string key, string value);
    void Apply ();
    }

  // Values kept in memory for the device's run (Phone.Reset forgets them).
  class SharedPreferences : ISharedPreferences
    {
    internal readonly Dictionary<string, object> values = new Dictionary<string, object>();

    T Get<T> (string key, T defValue)
      {
      if (!values.TryGetValue(key, out object v))
        return defValue;
      if (v is T t)
        return t;
      throw new InvalidCastException("Preference " + key + " is a " + v.GetType().Name + ", not a " + typeof(T).Name);
      }

    public bool GetBoolean (string key, bool defValue) { return Get(key, defValue); }
    public int GetInt (string key, int defValue) { return Get(key, defValue); }
    public float GetFloat (string key, float defValue) { return Get(key, defValue); }
    public string GetString (string key, string defValue) { return Get(key, defValue); }

    public ISharedPreferencesEditor Edit ()
      {
      return new Editor(this);
      }

    class Editor : ISharedPreferencesEditor
      {
      readonly SharedPreferences prefs;
      readonly Dictionary<string, object> changes = new Dictionary<string, object>();

      public Editor (SharedPreferences prefs)
        {
        this.prefs = prefs;
        }

      ISharedPreferencesEditor Put (string key, object value)
        {
        changes[key] = value;
        return this;
        }

      public ISharedPreferencesEditor PutBoolean (string key, bool value) { return Put(key, value); }
      public ISharedPreferencesEditor PutInt (string key, int value) { return Put(key, value); }
      public ISharedPreferencesEditor PutFloat (string key, float value) { return Put(key, value); }
      public ISharedPreferencesEditor PutString (string key, string value) { return Put(key, value); }
      public void Apply ()
        {
        foreach (KeyValuePair<string, object> pair in changes)
          {
          if (pair.Value == null)
            prefs.values.Remove(pair.Key);
          else
            prefs.values[pair.Key] = pair.Value;
          }
        changes.Clear();
        }
      }
    }

  // ---- clipboard ----
  public class ClipDescription
    {
    internal ClipDescription (string label)
      {
      Label = label;
      }

    public string Label { get; }
    }

  public class ClipData
    {
    readonly List<Item> items = new List<Item>();

    ClipData (string label, Item item)
      {
      Description = new ClipDescription(label);
      items.Add(item);
      }

    public ClipDescription Description { get; }

    public static ClipData NewPlainText (string label, string text)
      {
      return new ClipData(label, new Item(text, null));
      }

    public static ClipData NewIntent (string label, Intent intent)
      {
      return new ClipData(label, new Item(null, intent));
      }

    public Item GetItemAt (int index)
      {
      return items[index];
      }

    public class Item
      {
      internal Item (string text, Intent intent)
        {
        Text = text;
        Intent = intent;
        }

      public string Text { get; }
      public Intent Intent { get; }
      }
    }

  public class ClipboardManager
    {
    public ClipData PrimaryClip { get; set; }
    public bool HasPrimaryClip { get { return PrimaryClip != null; } }
    public ClipDescription PrimaryClipDescription { get { return PrimaryClip?.Description; } }
    }

  // ---- dialogs ----
  public class DialogClickEventArgs : EventArgs
    {
    }
  }
