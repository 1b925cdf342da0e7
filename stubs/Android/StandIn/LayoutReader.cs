// Stand-in for the Android platform used to run the app off-phone: builds views and menus from the
// app's own Resources/layout and Resources/menu XML, as the phone's inflaters do.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace StandIn
  {
  static class LayoutReader
    {
    static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
    static readonly Dictionary<string, Type> tagTypes = new Dictionary<string, Type>();

    static XElement Load (string folder, string kind, int resource)
      {
      string name = Phone.ResourceName(kind, resource);
      if (name == null)
        throw new Android.Content.Res.Resources.NotFoundException(kind + " resource ID #0x" + resource.ToString("x"));
      string file = Path.Combine(Phone.AppDirectory, "Resources", folder, name + ".xml");
      if (!File.Exists(file))
        throw new Android.Content.Res.Resources.NotFoundException("File res/" + folder + "/" + name + ".xml");
      return XDocument.Load(file).Root;
      }

    // ---- layouts ----
    public static View Inflate (Context context, int resource, ViewGroup root, bool attachToRoot)
      {
      // Root only receives the view when it is attached; Android's inflater also gives the view
      // layout params from root when it is not attached, which this stub skips.
      View view = Create(context, Load("layout", "Layout", resource));
      if (root != null && attachToRoot)
        {
        root.AddView(view);
        return root;
        }
      return view;
      }

    static View Create (Context context, XElement element)
      {
      View view = (View)Activator.CreateInstance(ViewType(element.Name.LocalName), context);
      Apply(context, view, element);
      // Every child element becomes a view here, whereas Android's inflater handles <include>,
      // <merge>, <requestFocus> and <tag> itself.
      if (view is ViewGroup group)
        foreach (XElement child in element.Elements())
          group.AddView(Create(context, child));
      return view;
      }

    // A tag names a platform view (TextView), or a class in full (androidx.appcompat.widget.Toolbar).
    static Type ViewType (string tag)
      {
      if (tagTypes.TryGetValue(tag, out Type known))
        return known;
      Type type;
      Assembly stubs = typeof(View).Assembly;
      if (tag.Contains('.'))
        {
        string wanted = tag.StartsWith("com.") ? tag.Substring(4) : tag;
        type = stubs.GetTypes().FirstOrDefault(t => typeof(View).IsAssignableFrom(t)
                                                    && string.Equals(t.FullName, wanted, StringComparison.OrdinalIgnoreCase));
        }
      else
        type = stubs.GetType("Android.Widget." + tag) ?? stubs.GetType("Android.Views." + tag);
      tagTypes[tag] = type ?? throw new InvalidOperationException("No stand-in view for <" + tag + ">");
      return type;
      }

    static void Apply (Context context, View view, XElement element)
      {
      view.LayoutParameters = new ViewGroup.LayoutParams(Dimension((string)element.Attribute(android + "layout_width")),
                                                         Dimension((string)element.Attribute(android + "layout_height")));
      // Only these six attributes take effect; the phone's inflater applies the rest too.
      foreach (XAttribute a in element.Attributes().Where(a => a.Name.Namespace == android))
        {
        string v = a.Value;
        switch (a.Name.LocalName)
          {
          case "id":
            view.Id = IdOf(v);
            break;
          case "visibility":
            view.Visibility = v == "gone" ? ViewStates.Gone : v == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            break;
          case "text":
            if (view is TextView text)
              text.Text = Text(context, v);
            break;
          case "checked":
            if (view is CompoundButton check)
              check.Checked = v == "true";
            break;
          case "focusableInTouchMode":
            view.FocusableInTouchMode = v == "true";
            break;
          case "src":
            if (view is ImageView image && (v.StartsWith("@drawable/") || v.StartsWith("@mipmap/")))
              image.SetImageResource(Phone.ResourceValue(v.StartsWith("@drawable/") ? "Drawable" : "Mipmap", RefName(v)));
            break;
          }
        }
      }

    static readonly Regex dimension = new Regex(@"^([0-9]*\.?[0-9]+)(dp|dip|sp|px)$");

    static int Dimension (string value)
      {
      if (value == "match_parent" || value == "fill_parent")
        return ViewGroup.LayoutParams.MatchParent;
      Match m = dimension.Match(value ?? "");
      if (!m.Success)
        return ViewGroup.LayoutParams.WrapContent;
      float number = float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
      string unit = m.Groups[2].Value;
      return (int)Math.Round(unit == "px" ? number : number * Phone.Density);
      }

    static string Text (Context context, string value)
      {
      if (value.StartsWith("@string/"))
        return context.Resources.StringByName(value.Substring(8)) ?? value;
      return value;
      }

    static string RefName (string reference)
      {
      int slash = reference.IndexOf('/');
      return slash < 0 ? reference : reference.Substring(slash + 1);
      }

    static int IdOf (string reference)
      {
      if (string.IsNullOrEmpty(reference))
        return View.NoId;
      int id = Phone.IdOf(RefName(reference));
      return id == 0 ? View.NoId : id;
      }

    // ---- menus ----
    public static void InflateMenu (Context context, int resource, IMenu menu)
      {
      AddItems(context, Load("menu", "Menu", resource), menu);
      }

    static void AddItems (Context context, XElement element, IMenu menu)
      {
      // Only top-level items and their id and title are read; groups, submenus and all other item
      // attributes are dropped.
      foreach (XElement item in element.Elements("item"))
        {
        string title = (string)item.Attribute(android + "title");
        ((Menu)menu).Add(new MenuItem(IdOf((string)item.Attribute(android + "id")), title == null ? null : Text(context, title)));
        }
      }
    }
  }
