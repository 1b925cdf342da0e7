// Stand-in for the Android platform used to run the app off-phone: Android.Content.Res and
// Android.Content.PM (the app's resources read from its Resources/values XML, assets, display
// metrics and configuration of the stand-in screen, the package manager reading the manifest).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using StandIn;

namespace Android.Content.Res
  {
  public enum Orientation
    {
    Portrait = 1,
    Landscape = 2
    }

  public class Configuration
    {
    public Orientation Orientation { get; internal set; }
    }

  public class Resources
    {
    internal static Resources System { get { return Phone.Keep<Resources>("Resources"); } }

    Values values;

    Values V { get { return values ?? (values = new Values()); } }

    public Android.Util.DisplayMetrics DisplayMetrics { get { return new Android.Util.DisplayMetrics(); } }

    public Configuration Configuration
      {
      get
        {
        return new Configuration
          {
          Orientation = Phone.ScreenWidth > Phone.ScreenHeight ? Orientation.Landscape : Orientation.Portrait
          };
        }
      }

    public string GetString (int id)
      {
      string name = Phone.ResourceName("String", id);
      if (name != null && V.Strings.TryGetValue(name, out string text))
        return text;
      name = Phone.ResourceName("Color", id);
      if (name != null && V.Colors.TryGetValue(name, out string colour))
        return colour;
      throw new NotFoundException("String resource ID #0x" + id.ToString("x"));
      }

    public string[] GetStringArray (int id)
      {
      string name = Phone.ResourceName("Array", id);
      if (name != null && V.Arrays.TryGetValue(name, out string[] items))
        return items;
      throw new NotFoundException("String array resource ID #0x" + id.ToString("x"));
      }

    internal int GetColor (int id)
      {
      string name = Phone.ResourceName("Color", id);
      if (name != null && V.Colors.TryGetValue(name, out string colour))
        return Android.Graphics.Color.ParseColor(colour).ToArgb();
      throw new NotFoundException("Color resource ID #0x" + id.ToString("x"));
      }

    // The int of a resource of the app by name and type ("drawable", "string", ...); 0 if none.
    public int GetIdentifier (string name, string defType, string defPackage)
      {
      if (string.IsNullOrEmpty(defType))
        return 0;
      // defPackage is ignored in this stub, and a qualified name such as "package:type/entry",
      // which Android resolves even without defType, is not split; an empty defType gives 0 here
      // instead. The type is capitalised for the lookup, so "drawable" becomes "Drawable".
      return Phone.ResourceValue(char.ToUpperInvariant(defType[0]) + defType.Substring(1), name);
      }

    internal string StringByName (string name)
      {
      return V.Strings.TryGetValue(name, out string text) ? text : null;
      }

    public class NotFoundException : Exception
      {
      public NotFoundException (string message) : base(message)
        {
        }
      }

    // Strings, colours and string arrays of Resources/values*/ for the phone's language.
    class Values
      {
      public readonly Dictionary<string, string> Strings = new Dictionary<string, string>();
      public readonly Dictionary<string, string> Colors = new Dictionary<string, string>();
      public readonly Dictionary<string, string[]> Arrays = new Dictionary<string, string[]>();

      public Values ()
        {
        string[] parts = (Phone.Locale ?? "").Split('-');
        List<string> folders = new List<string> { "values", "values-" + parts[0] };
        if (parts.Length > 1)
          folders.Add("values-" + parts[0] + "-r" + parts[1]);
        foreach (string folder in folders)
          {
          string dir = Path.Combine(Phone.AppDirectory, "Resources", folder);
          if (!Directory.Exists(dir))
            continue;
          foreach (string file in Directory.GetFiles(dir, "*.xml"))
            foreach (XElement e in XDocument.Load(file).Root.Elements())
              {
              string name = (string)e.Attribute("name");
              if (e.Name == "string")
                Strings[name] = Unescape(e.Value);
              else if (e.Name == "color")
                Colors[name] = e.Value.Trim();
              else if (e.Name == "string-array")
                Arrays[name] = e.Elements("item").Select(i => Unescape(i.Value)).ToArray();
              }
          }
        }

      // As aapt reads a string: quotes keep their spaces, whitespace runs collapse, \ escapes.
      static string Unescape (string raw)
        {
        StringBuilder sb = new StringBuilder();
        bool quoted = false, space = false;
        for (int i = 0; i < raw.Length; i++)
          {
          char c = raw[i];
          if (c == '\\' && i + 1 < raw.Length)
            {
            char n = raw[++i];
            sb.Append(n == 'n' ? '\n' : n == 't' ? '\t' : n);
            space = false;
            }
          else if (c == '"')
            quoted = !quoted;
          else if (!quoted && char.IsWhiteSpace(c))
            {
            if (!space)
              sb.Append(' ');
            space = true;
            }
          else
            {
            sb.Append(c);
            space = false;
            }
          }
        // Leading and trailing spaces are trimmed here even when they were quoted, so the raw text
        // " a " in quotes gives "a", where aapt keeps " a ".
        return sb.ToString().Trim(' ');
        }
      }
    }

  public class AssetManager
    {
    internal static AssetManager Instance { get { return Phone.Keep<AssetManager>("AssetManager"); } }

    public Stream Open (string fileName)
      {
      return File.OpenRead(Path.Combine(Phone.AppDirectory, "Assets", fileName));
      }
    }
  }

namespace Android.Content.PM
  {
  public enum ScreenOrientation
    {
    Unspecified = -1,
    Landscape = 0,
    Portrait = 1
    }

  public enum PackageInfoFlags
    {
    }

  public class PackageInfo
    {
    public long LongVersionCode { get; internal set; }
    }

  public class PackageManager
    {
    static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

    static XElement Manifest ()
      {
      return XDocument.Load(Path.Combine(Phone.AppDirectory, "Properties", "AndroidManifest.xml")).Root;
      }

    internal static string ManifestPackage ()
      {
      return (string)Manifest().Attribute("package");
      }

    public PackageInfo GetPackageInfo (string packageName, PackageInfoFlags flags)
      {
      XElement manifest = Manifest();
      if ((string)manifest.Attribute("package") != packageName)
        throw new NameNotFoundException(packageName);
      return new PackageInfo { LongVersionCode = long.Parse((string)manifest.Attribute(android + "versionCode") ?? "0") };
      }

    public class NameNotFoundException : Exception
      {
      public NameNotFoundException (string name) : base(name)
        {
        }
      }
    }
  }
