// Stand-in for the Android platform used to run the app off-phone: Android.OS (bundles, the
// build version: Android 11, the external storage state and volumes, binder tokens).
using System.Collections.Generic;
using StandIn;

namespace Android.OS
  {
  public interface IBinder
    {
    }

  public class Bundle
    {
    readonly Dictionary<string, object> values = new Dictionary<string, object>();

    public bool ContainsKey (string key) { return values.ContainsKey(key); }
    public void PutInt (string key, int value) { values[key] = value; }
    public void PutString (string key, string value) { values[key] = value; }
    public int GetInt (string key) { return values.TryGetValue(key, out object v) && v is int i ? i : 0; }
    public string GetString (string key) { return values.TryGetValue(key, out object v) ? v as string : null; }
    }

  public enum BuildVersionCodes
    {
    Kitkat = 19,
    O = 26,
    Q = 29,
    R = 30
    }

  public static class Build
    {
    public static class VERSION
      {
      /// <summary>
      /// Fixed at R (30) in this stub, where Android reports the API level of the device it runs
      /// on.
      /// </summary>
      public static BuildVersionCodes SdkInt { get { return BuildVersionCodes.R; } }
      }
    }

  public static class Environment
    {
    public const string MediaMounted = "mounted";
    public const string MediaMountedReadOnly = "mounted_ro";
    public const string MediaUnmounted = "unmounted";
    public const string MediaEjecting = "ejecting";
    public const string MediaChecking = "checking";
    public const string MediaNofs = "nofs";
    public const string MediaRemoved = "removed";
    public const string MediaBadRemoval = "bad_removal";
    public const string MediaUnknown = "unknown";
    public const string MediaUnmountable = "unmountable";
    public const string MediaShared = "shared";
    public static readonly string DirectoryDocuments = "Documents";
    public static readonly string DirectoryDownloads = "Download";

    public static string ExternalStorageState
      {
      get { return System.IO.Directory.Exists(Phone.StorageRoot) ? MediaMounted : MediaRemoved; }
      }

    public static Java.IO.File GetExternalStoragePublicDirectory (string type)
      {
      return new Java.IO.File(System.IO.Path.Combine(Phone.StorageRoot, type));
      }
    }
  }

namespace Android.OS.Storage
  {
  public class StorageManager
    {
    public StorageVolume PrimaryStorageVolume { get; } = new StorageVolume();
    }

  public class StorageVolume
    {
    // The folder picker's intent, starting at the root of the primary volume.
    public Android.Content.Intent CreateOpenDocumentTreeIntent ()
      {
      Android.Content.Intent intent = new Android.Content.Intent(Android.Content.Intent.ActionOpenDocumentTree);
      intent.PutExtra("android.provider.extra.INITIAL_URI",
        Android.Net.Uri.Parse("content://com.android.externalstorage.documents/root/primary"));
      return intent;
      }
    }
  }
