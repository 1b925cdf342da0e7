// Stand-in for the phone: a console program that runs the app on stubs/Android. It reads one action a
// line from standard input, runs it, drains the main queue and prints what the screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

using Android.Views;
using Android.Widget;
using StandIn;

namespace Device
  {
  static class Program
    {
    static int Main (string[] args)
      {
      string storage = null, locale = "en-GB";
      bool hasStore = true;
      for (int i = 0; i < args.Length; i++)
        {
        if (args[i] == "--storage" && i + 1 < args.Length)
          storage = args[++i];
        else if (args[i] == "--locale" && i + 1 < args.Length)
          locale = args[++i];
        else if (args[i] == "--no-store")
          hasStore = false;
        }
      if (storage == null)
        storage = Path.Combine(Path.GetTempPath(), "phone-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(storage);

      Phone.Reset(Path.GetFullPath(storage), locale, hasStore);
      Phone.App = typeof(PlantRecorder.MainActivity).Assembly;
      Console.WriteLine("Phone: storage " + Phone.StorageRoot + ", locale " + locale + (hasStore ? "" : ", no store"));

      string line;
      while ((line = Console.ReadLine()) != null)
        {
        line = line.Trim();
        if (line.Length == 0 || line.StartsWith("#"))
          continue;
        Console.WriteLine();
        Console.WriteLine("> " + line);
        Phone.Toasts.Clear();
        try
          {
          string answer = Run(line);
          Phone.Drain();
          if (answer != null)
            Console.WriteLine("! " + answer);
          }
        catch (Exception e)
          {
          Console.WriteLine("! the app failed: " + e);
          }
        PrintScreen();
        }
      return 0;
      }

    // Runs one action; returns what went wrong, or null.
    static string Run (string line)
      {
      string[] words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
      string verb = words[0], rest = words.Length > 1 ? words[1].Trim() : "";
      string[] parts = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
      switch (verb)
        {
        case "start":
          Phone.Launch();
          return null;
        case "tap":
          return Phone.Tap(Phone.Find(rest)) ? null : "no view to tap: " + rest;
        case "longtap":
          return Phone.LongTap(Phone.Find(rest)) ? null : "no view to long-tap: " + rest;
        case "type":
          {
          string[] idAndText = rest.Split(' ', 2);
          string text = idAndText.Length > 1 ? idAndText[1] : "";
          return Phone.Type(Phone.Find(idAndText[0]), text) ? null : "no field: " + idAndText[0];
          }
        case "ime":
          return Phone.Ime(Phone.Find(rest)) ? null : "no field: " + rest;
        case "select":
          return Phone.Select(Phone.Find(parts[0]) as Spinner, int.Parse(parts[1])) ? null : "cannot pick " + rest;
        case "press":
          Phone.LongPress(Number(parts[0]), Number(parts[1]));
          return null;
        case "scroll":
          Phone.Scroll(Number(parts[0]), Number(parts[1]));
          return null;
        case "menu":
          return Phone.Menu(rest) ? null : "no menu item: " + rest;
        case "action":
          return Phone.ActionItem(rest) ? null : "no action item: " + rest;
        case "button":
          return Phone.Press(rest) ? null : "no dialog button: " + rest;
        case "date":
          return Phone.PickDate(DateTime.ParseExact(rest, "yyyy-MM-dd", CultureInfo.InvariantCulture)) ? null : "no date picker";
        case "pick":
          if (!Phone.FolderPickerOpen)
            return "no folder picker";
          Phone.PickFolder(rest);
          return null;
        case "cancel":
          if (!Phone.FolderPickerOpen)
            return "no folder picker";
          Phone.CancelFolderPicker();
          return null;
        case "next":
        case "done":
          if (!(Phone.Top is AppIntro.AppIntro intro))
            return "no intro";
          if (verb == "next")
            intro.Next();
          else
            intro.Done();
          return null;
        case "tab":
          {
          Google.Android.Material.Tabs.TabLayout tabs = Phone.Views().OfType<Google.Android.Material.Tabs.TabLayout>().FirstOrDefault(v => v.IsShown);
          int n = int.Parse(rest);
          if (tabs == null || n < 0 || n >= tabs.TabCount)
            return "no tab " + rest;
          tabs.GetTabAt(n).Select();
          return null;
          }
        case "back":
          Phone.Back();
          return null;
        case "up":
          return Phone.Up() ? null : "no up button";
        case "screen":
          return null;
        case "screenshot":
          {
          SkiaSharp.Views.Android.SKCanvasView canvas = Phone.Views().OfType<SkiaSharp.Views.Android.SKCanvasView>().FirstOrDefault();
          if (canvas == null || !canvas.SavePng(rest))
            return "no canvas painted";
          Console.WriteLine("saved " + Path.GetFullPath(rest));
          return null;
          }
        default:
          return "unknown action: " + verb;
        }
      }

    static float Number (string text)
      {
      return float.Parse(text, CultureInfo.InvariantCulture);
      }

    static void PrintScreen ()
      {
      Android.App.Activity top = Phone.Top;
      Console.WriteLine("Activity: " + (top == null ? "(none; the app is closed)" : top.GetType().Name
        + (Phone.ScreenWidth > Phone.ScreenHeight ? " (landscape)" : "")));
      foreach (string toast in Phone.Toasts)
        Console.WriteLine("Toast: " + toast);
      if (Phone.FolderPickerOpen)
        Console.WriteLine("Folder picker open");
      if (top is AppIntro.AppIntro intro)
        Console.WriteLine("Intro slide: " + intro.CurrentSlide?.GetType().Name);

      Android.App.Dialog dialog = Phone.TopDialog;
      if (dialog != null)
        {
        Console.WriteLine("Dialog: " + dialog.Title);
        if (!string.IsNullOrEmpty(dialog.Message))
          Console.WriteLine("  message: " + dialog.Message);
        if (dialog.ButtonLabels.Count > 0)
          Console.WriteLine("  buttons: " + string.Join(" | ", dialog.ButtonLabels));
        if (dialog.ContentView != null)
          PrintFields(dialog.ContentView, "  ");
        }
      if (top == null)
        return;

      PrintFields(top.Window.DecorView, "");
      if (top.CurrentActionMode != null)
        Console.WriteLine("Action mode: " + string.Join(" | ", top.CurrentActionMode.Menu.Items.Where(i => i.IsVisible)
          .Select(i => Phone.IdName(i.ItemId) + " \"" + i.TitleFormatted + "\"")));

      View layout = top.FindViewById(Phone.IdOf("plantContainerLayout"));
      if (layout is ViewGroup plants)
        {
        Console.WriteLine("Plants: " + plants.ChildCount);
        for (int i = 0; i < plants.ChildCount; i++)
          {
          View plant = plants.GetChildAt(i);
          (float x, float y) = Phone.ScreenPosition(plant);
          Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "  [{0}] at {1:0},{2:0} size {3}x{4} {5}",
            (plant as TextView)?.Text, x, y, plant.Width, plant.Height, plant.IsShown ? "shown" : "hidden"));
          }
        }
      }

    // The fields with an id that are shown, with their texts.
    static void PrintFields (View root, string indent)
      {
      List<View> found = new List<View>();
      Collect(root, found);
      foreach (View view in found)
        {
        string name = Phone.IdName(view.Id);
        string text = view switch
          {
            CompoundButton box => (box.Checked ? "[x] " : "[ ] ") + box.Text,
            Spinner spinner => "(" + spinner.SelectedItemPosition + ") " + ((spinner.SelectedView as TextView)?.Text ?? ""),
            TextView field => field.Text,
            ImageView image when image.Drawable != null => "image " + DrawableName(image.Drawable.ResourceId),
            _ => null
          };
        if (text != null)
          Console.WriteLine(indent + name + ": " + text);
        }
      }

    static string DrawableName (int resId)
      {
      return typeof(PlantRecorder.Resource.Drawable).GetFields().FirstOrDefault(f => f.IsLiteral && (int)f.GetRawConstantValue() == resId)?.Name
        ?? typeof(PlantRecorder.Resource.Mipmap).GetFields().FirstOrDefault(f => f.IsLiteral && (int)f.GetRawConstantValue() == resId)?.Name;
      }

    static void Collect (View view, List<View> found)
      {
      if (view.Visibility != ViewStates.Visible || Phone.IdName(view.Id) == "plantContainerLayout")
        return;
      if (view.Id != View.NoId && Phone.IdName(view.Id) != null)
        found.Add(view);
      if (view is ViewGroup group)
        for (int i = 0; i < group.ChildCount; i++)
          Collect(group.GetChildAt(i), found);
      }
    }
  }
