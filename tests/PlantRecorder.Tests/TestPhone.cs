// Test helper: a fresh phone (the stand-in) with its own storage folder, and a few shortcuts.
using System;
using System.IO;
using System.Linq;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PlantRecorder.Tests
  {
  static class TestPhone
    {
    // A new phone run: empty storage (or the given folder), the app installed, nothing started.
    public static string New (string storage = null, string locale = "en-GB", bool hasStore = true)
      {
      storage ??= Path.Combine(Path.GetTempPath(), "prtest-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(storage);
      Phone.Reset(storage, locale, hasStore);
      Phone.App = typeof(MainActivity).Assembly;
      return storage;
      }

    // Start, accept the licence on the intro and pick Documents/PlantRecorder: the main screen with its plan.
    public static MainActivity StartWithFolder (string folder = "Documents/PlantRecorder")
      {
      Phone.Launch();
      if (Phone.Top is AppIntro.AppIntro intro)
        {
        for (int i = 0; i < 5; i++)
          intro.Next();
        Phone.Drain();
        Phone.Tap(Phone.Find("licence_accept"));
        intro.Done();
        Phone.Drain();
        }
      if (Phone.TopDialog?.Title == "Choose Plant Recorder directory")
        {
        Phone.Press("OK");
        Phone.PickFolder(folder);
        }
      return (MainActivity)Phone.Top;
      }

    public static string Text (string idName)
      {
      return (Phone.Find(idName) as Android.Widget.TextView)?.Text;
      }
    }
  }
