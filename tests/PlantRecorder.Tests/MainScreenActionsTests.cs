// The main screen's actions: new plant, plant actions, save, log, help and support.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Views;
using Android.Widget;
using StandIn;
using Xunit;

namespace PlantRecorder.Tests
  {
  public class MainScreenActionsTests
    {
    /// <summary>
    /// Set by Open to the new phone's app folder; Saved reads the plant files from it, so each test
    /// calls Open first.
    /// </summary>
    static string folder;

    // The sample plan (800x1200, drawn at 1.35 from y 270 on the 1080x2160 screen), or my own plants P01..Pnn
    // (P01 has no type, then T S P G F B in turn) on my own plan (600x900 at 1.8 from y 270) or on the sample plan.
    static void Open (int ownPlants = 0, string date = "2023-Jan-15", string extra = "", bool ownPlan = true)
      {
      string storage = TestPhone.New();
      folder = Path.Combine(storage, "Documents", "PlantRecorder");
      Directory.CreateDirectory(folder);
      // With no own plants the folder is left empty, so the start installs the sample plan and
      // list, as the tests on the sample expect.
      if (ownPlants > 0)
        {
        if (ownPlan)
          File.WriteAllText(Path.Combine(folder, "PR_plan.svg"), "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"600\" height=\"900\">"
            + "<rect width=\"600\" height=\"900\" fill=\"#C8E6C9\"/></svg>");
        // Six plants to a row, 90 plan points apart, with rows 150 apart. For example, i 7 gives
        // P08 at 150,210 with "TSPGFB"[1], which is S, and i 6 gives P07 at 60,210 with T.
        string plants = string.Concat(Enumerable.Range(0, ownPlants).Select(i => string.Format(
          "<Plant><Name>P{0:00}</Name>{1}<Spread>1.0</Spread><LocX>{2}</LocX><LocY>{3}</LocY></Plant>",
          i + 1, i == 0 ? "" : "<Type>" + "TSPGFB"[i % 6] + "</Type>", 60 + i % 6 * 90, 60 + i / 6 * 150)));
        File.WriteAllText(Path.Combine(folder, "PR_plants.xml"), "<Root><Date>" + date + "</Date>" + extra + plants + "</Root>");
        }
      TestPhone.StartWithFolder();
      Dismiss();
      }

    // OK on each dialog on top (the trial, the sample's installation).
    static void Dismiss ()
      {
      // Ends when no dialog is on top, or when the top one has no OK button that Press can find.
      while (Phone.TopDialog != null && Phone.Press("OK"))
        {
        }
      }

    /// <summary>
    /// Returns the n-th button whose text is name, counted from zero in child order, or null when
    /// there are fewer; every child is cast to TextView.
    /// </summary>
    static View Plant (string name, int n = 0)
      {
      ViewGroup layout = (ViewGroup)Phone.Top.FindViewById(Phone.IdOf("plantContainerLayout"));
      return Enumerable.Range(0, layout.ChildCount).Select(layout.GetChildAt).Where(v => ((TextView)v).Text == name).ElementAtOrDefault(n);
      }

    // The plant button's centre is on the screen at (x, y).
    static void At (View plant, float x, float y)
      {
      (float left, float top) = Phone.ScreenPosition(plant);
      // ScreenPosition gives the top-left corner, so half the size is added to reach the centre;
      // the one-point slack allows for whole-number sizes such as Rose's 81.
      Assert.InRange(left + plant.Width / 2f - x, -1, 1);
      Assert.InRange(top + plant.Height / 2f - y, -1, 1);
      }

    static void Act (string plant, string item)
      {
      Assert.True(Phone.LongTap(Plant(plant)));
      Assert.True(Phone.ActionItem(item));
      }

    static void NewPlant (float x, float y, string name, int type, string spread)
      {
      // The type is a spinner position, not a type letter: position 8 is saved as S, and 0 gives
      // no type. The spread is typed as text, so the app's own check meets bad values.
      Phone.LongPress(x, y);
      Assert.True(Phone.ActionItem("actionModePlantNew"));
      Assert.True(Phone.Type(Phone.Find("quickEntry_Name"), name));
      Assert.True(Phone.Select((Spinner)Phone.Find("plantTypeMenu"), type));
      Assert.True(Phone.Type(Phone.Find("quickEntry_Spread"), spread));
      Assert.True(Phone.Press("OK"));
      }

    static XElement Saved (string name, string file = "PR_plants.xml", int n = 0)
      {
      // Reads the file from disk on each call, so it sees only what the app has saved; a missing
      // plant makes ElementAt throw.
      return XElement.Load(Path.Combine(folder, file)).Elements("Plant").Where(p => (string)p.Element("Name") == name).ElementAt(n);
      }

    [Fact]
    public void PressOnPlanThenNewPlacesPlantWithNameTypeAndSpread ()
      {
      Open();
      // Screen y 1000 is plan y (1000 − 270) / 1.35, about 541, which lies inside the sample
      // plan's height of 1200.
      NewPlant(540, 1000, "Rose", 8, "1.5");
      View rose = Plant("Rose");
      Assert.Equal(81, rose.Width);                      // 1.5 m x 40 points a metre x 1.35
      At(rose, 540, 1000);

      // A 20 m spread is refused in favour of the 0.6 m default, and 0.6 × 40 × 1.35 = 32.4, so
      // the button is 32 wide.
      NewPlant(540, 1200, "Bad", 1, "20");
      Assert.Contains("Invalid spread (20m) entered. Using default (0.6m)", Phone.Toasts);
      Assert.Equal(32, Plant("Bad").Width);

      Phone.LongPress(540, 100);
      Assert.Contains("Cannot create plant outside area of plan", Phone.Toasts);
      Assert.Null(Phone.Top.CurrentActionMode);
      // Back then ends the main screen, and the checks below find both new plants in the sample
      // list file, where a new plant carries Tag N.
      Phone.Back();
      Assert.Equal("S", (string)Saved("Rose", "PR_sampleplants.xml").Element("Type"));
      Assert.Equal("N", (string)Saved("Bad", "PR_sampleplants.xml").Element("Tag"));
      }

    [Fact]
    public void OnTrialA31stPlantOpensTheTrialDialogUntilOneIsDeleted ()
      {
      // Sets the app's private static showAllPlants to false through reflection so the 30-plant
      // trial limit applies; nothing here sets it back.
      typeof(MainActivity).Assembly.GetType("PlantRecorder.PlantList")
        .GetField("showAllPlants", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
      // Thirty own plants reach the limit, so New opens the trial dialog in place of the quick
      // entry.
      Open(30);
      Phone.LongPress(540, 1000);
      Assert.True(Phone.ActionItem("actionModePlantNew"));
      Assert.Equal("Plant Recorder trial version", Phone.TopDialog.Title);
      Assert.Null(Phone.Find("quickEntry_Name"));
      Phone.Back();

      Act("P02", "pAction_delete");
      Assert.True(Phone.Press("Delete"));
      NewPlant(540, 1000, "Newbie", 1, "");
      Assert.NotNull(Plant("Newbie"));
      }

    [Fact]
    public void PlantActionsMoveCopyPasteHideAndDelete ()
      {
      Open();
      Act("Buddleja davidii", "pAction_move");
      Phone.LongPress(540, 800);
      At(Plant("Buddleja davidii"), 540, 800);

      Act("Foxglove", "pAction_copy");
      Phone.LongPress(300, 1500);
      Assert.True(Phone.ActionItem("actionModePaste"));
      At(Plant("Foxglove", 1), 300, 1500);

      // Hide hides the whole herbaceous layer (annual, biennial, perennial), not only the plant.
      Act("Geranium 'Rozanne'", "pAction_hide");
      Assert.All(new[] { "Geranium 'Rozanne'", "Sweet pea", "Foxglove", "Echinacea purpurea" }, p => Assert.False(Plant(p).IsShown));
      Assert.False(Plant("Foxglove", 1).IsShown);
      Assert.True(Plant("Male fern").IsShown);

      // Type position 0 makes a plant with no type, which Hide refuses with a dialog.
      NewPlant(540, 1200, "Mystery", 0, "1");
      Act("Mystery", "pAction_hide");
      Assert.Equal("Cannot hide plant of undefined type", Phone.TopDialog.Title);
      Phone.Press("OK");
      Assert.True(Plant("Mystery").IsShown);
      Phone.Back();

      Act("Malus domestica", "pAction_delete");
      Assert.Equal("Delete Malus domestica?", Phone.TopDialog.Title);
      Assert.True(Phone.Press("Delete"));
      Assert.Null(Plant("Malus domestica"));

      Assert.True(Phone.Menu("action_Save"));
      // Tags in the saved list are M for a moved plant, N for a new one such as the pasted copy,
      // and X for a deleted plant, which stays in the file.
      Assert.Equal("M", (string)Saved("Buddleja davidii", "PR_sampleplants.xml").Element("Tag"));
      Assert.Equal("N", (string)Saved("Foxglove", "PR_sampleplants.xml", 1).Element("Tag"));
      // The copy was pasted at screen x 300 on the sample plan, which is drawn from x 0 at 1.35,
      // so plan x is 300 / 1.35 = 222.222…, written as float text.
      Assert.Equal("222.22221", (string)Saved("Foxglove", "PR_sampleplants.xml", 1).Element("LocX"));
      Assert.Equal("X", (string)Saved("Malus domestica", "PR_sampleplants.xml").Element("Tag"));
      }

    [Fact]
    public void SaveBacksUpAnOlderListOnceWritesPlantCoordinatesAndLeavingSaves ()
      {
      Open(6, ownPlan: false);  // my own list on the sample plan: Save writes my list, not the sample's
      string old = File.ReadAllText(Path.Combine(folder, "PR_plants.xml"));
      Act("P03", "pAction_move");
      Phone.LongPress(540, 1000);
      Assert.True(Phone.Menu("action_Save"));
      Assert.Contains("Plant data saved", Phone.Toasts);
      // The list as it was before saving is kept as a backup named after the Date element it was
      // loaded with.
      Assert.Equal(old, File.ReadAllText(Path.Combine(folder, "PR_plants-2023-Jan-15.xml")));
      XElement p03 = Saved("P03");
      // P03 went to screen 540,1000, so plan x is 540 / 1.35 = 400 and plan y is (1000 − 270) /
      // 1.35 = 540.7407.
      Assert.Equal(("400", "540.7407", "M"), ((string)p03.Element("LocX"), (string)p03.Element("LocY"), (string)p03.Element("Tag")));
      Assert.Equal(DateTime.Now.ToString("yyyy-MMM-dd", new System.Globalization.CultureInfo("en-GB")),
        (string)XElement.Load(Path.Combine(folder, "PR_plants.xml")).Element("Date"));
      Assert.Equal(6, XElement.Load(Path.Combine(folder, "PR_plants.xml")).Elements("Plant").Count());

      // A second save on the same day keeps the one backup of the older list.
      Act("P04", "pAction_move");
      Phone.LongPress(540, 1800);
      // Back leaves the app, and Top is then null; the list is saved on the way out, as P04's Tag
      // M shows below.
      Phone.Back();
      Assert.Null(Phone.Top);
      Assert.Single(Directory.GetFiles(folder, "PR_plants-*"));
      Assert.Empty(Directory.GetFiles(folder, "PR_sampleplants*"));
      Assert.Equal("M", (string)Saved("P04").Element("Tag"));

      Phone.Launch();
      Dismiss();
      At(Plant("P04"), 540, 1800);

      // With the folder gone, Save and a pause (the details screen) fail and say so; the move stays for leaving.
      Act("P05", "pAction_move");
      Phone.LongPress(540, 1400);
      // The folder is away only for Save and for the pause when the tap on P05 opens the details
      // screen; it is back before leaving.
      Directory.Move(folder, folder + "-gone");
      Phone.Toasts.Clear();
      Assert.True(Phone.Menu("action_Save"));
      Assert.True(Phone.Tap(Plant("P05")));
      Directory.Move(folder + "-gone", folder);
      // There is one failure toast each, from Save and from the pause.
      Assert.Equal(Enumerable.Repeat("Unable to open plant list file PR_plants.xml.  The folder cannot be written.", 2), Phone.Toasts);
      Phone.Back();
      Phone.Back();
      Assert.Equal("M", (string)Saved("P05").Element("Tag"));
      }

    [Fact]
    public void EachStartWritesALogWithTheRunsErrors ()
      {
      // The Garden element is neither a Plant nor a Date, so the load writes an error to the log.
      Open(2, extra: "<Garden>mine</Garden>");
      string log = File.ReadAllText(Path.Combine(folder, "PlantRecorderLog.txt"));
      Assert.StartsWith("STARTING ON: ", log);
      Assert.Contains("ERROR: XML entry is neither plant nor date\r\n", log);

      Phone.Back();
      // LocX 6O has a letter O, so it cannot be read as a number.
      File.WriteAllText(Path.Combine(folder, "PR_plants.xml"), "<Root><Plant><Name>Odd</Name><LocX>6O</LocX><LocY>9</LocY></Plant></Root>");
      Phone.Launch();
      log = File.ReadAllText(Path.Combine(folder, "PlantRecorderLog.txt"));
      Assert.StartsWith("STARTING ON: ", log);
      Assert.Contains("ERROR: Unable to convert XML location 6O to screen location.\r\n", log);
      // The log is written afresh on each start, so the first run's error is gone.
      Assert.DoesNotContain("neither plant nor date", log);
      }

    [Fact]
    public void EachHelpItemShowsItsOwnTextAndSupportOpensTheBrowser ()
      {
      Open();
      (string item, string image, string words)[] help =
        {
        ("help_action_scale", "help_scale", "distance between them in metres"),
        ("help_action_zooming", "help_zooming", "zoom in"),
        ("help_action_scrolling", "help_scrolling", "move the plan"),
        ("help_action_visibility", "help_visibility", "hide or show all plants of that type"),
        ("help_action_plant_info", "help_viewing_plant_info", "Tap a plant"),
        ("help_action_plan_long_hold", "help_plan_long_hold", "Touch and hold a point on the plan"),
        ("help_action_plan_plant_new", "help_plant_long_hold", "choose New"),
        ("help_action_plan_plant_paste", "help_plant_long_hold", "choose Paste"),
        ("help_action_plant_hide", "help_plant_long_hold", "choose Hide"),
        };
      // Each help item's dialog must hold its words and show the drawable named in the table,
      // compared by resource id through reflection.
      foreach ((string item, string image, string words) in help)
        {
        Assert.True(Phone.Menu(item));
        Assert.Contains(words, TestPhone.Text("help_textview"));
        Assert.Equal((int)typeof(Resource.Drawable).GetField(image).GetValue(null), ((ImageView)Phone.Find("help_imageview")).Drawable.ResourceId);
        Phone.Back();
        Assert.Null(Phone.TopDialog);
        }

      Assert.True(Phone.Menu("action_Support"));
      Assert.Equal("https://support.example/plant-recorder/support/", Assert.Single(Phone.BrowserUrls));
      }
    }
  }
