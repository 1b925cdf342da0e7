// Stand-in for the Android platform used to run the app off-phone: Android.Util (log, display
// metrics), Android.Text (text change events, digit key listeners), Android.Runtime,
// Android.Manifest and Android.Resource.
using System;
using StandIn;

namespace Android.Util
  {
  public static class Log
    {
    static int Write (string level, string tag, string msg)
      {
      string line = level + "/" + tag + ": " + msg;
      Phone.Print(line);
      return line.Length;
      }

    public static int Error (string tag, string msg) { return Write("E", tag, msg); }
    public static int Warn (string tag, string msg) { return Write("W", tag, msg); }
    public static int Info (string tag, string msg) { return Write("I", tag, msg); }
    }

  // The stand-in screen: Phone.ScreenWidth x Phone.ScreenHeight pixels at 420 dpi.
  public class DisplayMetrics
    {
    public int WidthPixels { get; } = Phone.ScreenWidth;
    public int HeightPixels { get; } = Phone.ScreenHeight;
    }

  public enum ComplexUnitType
    {
    Sp = 2
    }
  }

namespace Android.Text
  {
  public class TextChangedEventArgs : EventArgs
    {
    }

  public class AfterTextChangedEventArgs : EventArgs
    {
    }
  }

namespace Android.Text.Method
  {
  public interface IKeyListener
    {
    }

  // Keys a field accepts: digits, and as asked a sign and the locale's decimal mark.
  public class DigitsKeyListener : IKeyListener
    {
    readonly string accepted;

    DigitsKeyListener (string accepted)
      {
      this.accepted = accepted;
      }

    public static DigitsKeyListener GetInstance (string accepted)
      {
      return new DigitsKeyListener(accepted);
      }

    public static DigitsKeyListener GetInstance (Java.Util.Locale locale, bool sign, bool @decimal)
      {
      string chars = "0123456789";
      if (sign)
        chars += "-+";
      if (@decimal)
        chars += new System.Globalization.CultureInfo(locale.ToLanguageTag()).NumberFormat.NumberDecimalSeparator;
      return new DigitsKeyListener(chars);
      }

    // Stand-in: whether typing this character is let through.
    public bool Accepts (char c)
      {
      return accepted.IndexOf(c) >= 0;
      }
    }
  }

namespace Android.Runtime
  {
  public enum JniHandleOwnership
    {
    }

  [AttributeUsage(AttributeTargets.All)]
  public sealed class PreserveAttribute : Attribute
    {
    public bool AllMembers { get; set; }
    }
  }

namespace Android
  {
  public static class Manifest
    {
    public static class Permission
      {
      public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
      public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
      }
    }

  // The platform's own resources the app names.
  public static class Resource
    {
    public static class Id
      {
      public const int Home = 16908332;
      }
    }
  }
