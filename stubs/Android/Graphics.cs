// Stand-in for the Android platform used to run the app off-phone: Android.Graphics (colours,
// bitmaps, drawables and colour filters).
using System;
using System.Globalization;

namespace Android.Graphics
  {
  public struct Color
    {
    readonly int argb;

    public Color (int argb)
      {
      this.argb = argb;
      }

    public Color (int r, int g, int b) : this(r, g, b, 255)
      {
      }

    public Color (int r, int g, int b, int a)
      {
      argb = (a & 0xff) << 24 | (r & 0xff) << 16 | (g & 0xff) << 8 | (b & 0xff);
      }

    public int ToArgb ()
      {
      return argb;
      }

    public static implicit operator int (Color color)
      {
      return color.argb;
      }

    public static Color Rgb (int red, int green, int blue)
      {
      return new Color(red, green, blue);
      }

    public static int GetRedComponent (int color) { return (color >> 16) & 0xff; }
    public static int GetGreenComponent (int color) { return (color >> 8) & 0xff; }
    public static int GetBlueComponent (int color) { return color & 0xff; }

    // "#RRGGBB" or "#AARRGGBB"
    public static Color ParseColor (string colorString)
      {
      // Only the hex forms are read here; a colour name that Android also accepts, such as "red"
      // or "gray", throws ArgumentException in this stub.
      if (colorString != null && colorString.StartsWith("#")
          && (colorString.Length == 7 || colorString.Length == 9)
          && uint.TryParse(colorString.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint value))
        {
        if (colorString.Length == 7)
          value |= 0xff000000;
        return new Color(unchecked((int)value));
        }
      throw new ArgumentException("Unknown color: " + colorString);
      }

    public override string ToString ()
      {
      return "#" + argb.ToString("X8");
      }

    public static Color Black { get { return new Color(unchecked((int)0xff000000)); } }
    public static Color Gray { get { return new Color(unchecked((int)0xff888888)); } }
    }

  public class Bitmap
    {
    }

  public class ColorFilter
    {
    internal ColorFilter (Color color)
      {
      Color = color;
      }

    public Color Color { get; }
    }
  }

namespace Android.Graphics.Drawables
  {
  public class Drawable : Java.Lang.Object
    {
    public int ResourceId { get; set; }
    public Android.Graphics.ColorFilter ColorFilter { get; private set; }

    public void SetColorFilter (Android.Graphics.ColorFilter filter)
      {
      ColorFilter = filter;
      }
    }
  }
