// The main screen: the folder, the plan, the plants on it, showing and hiding types.
using System;
using System.IO;
using System.Linq;
using Android.Views;
using Android.Widget;
using SkiaSharp;
using StandIn;
using Xunit;

namespace PlantRecorder.Tests
  {
  public class MainScreenTests
    {
    // A wide plan (1200x500: landscape, drawn at 1.8 from y 90 on 2160x1080) with a red circle at 900,250.
    const string WideSvg = "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"1200\" height=\"500\">"
      + "<rect width=\"1200\" height=\"500\" fill=\"#FFF59D\"/><circle cx=\"900\" cy=\"250\" r=\"150\" fill=\"#E53935\"/></svg>";

    /// <summary>
    /// Of the eleven entries, nine get a button: Old rose has Tag X and the last entry has no Name.
    /// Poppy has no Spread and Mystery has no Type, which tests the defaults.
    /// </summary>
    const string Plants = "<Root><Date>2024-Jan-10</Date>"
      + "<Plant><Name>Oak</Name><Type>T</Type><Spread>5</Spread><LocX>300</LocX><LocY>250</LocY></Plant>"
      + "<Plant><Name>Box</Name><Type>S</Type><Spread>1</Spread><LocX>600</LocX><LocY>100</LocY><Tag>AM</Tag></Plant>"
      + "<Plant><Name>Ivy</Name><Type>C</Type><Spread>2</Spread><LocX>700</LocX><LocY>400</LocY><Tag>AX</Tag></Plant>"
      + "<Plant><Name>Aster</Name><Type>P</Type><Spread>0.5</Spread><LocX>900</LocX><LocY>250</LocY><Tag>AN</Tag></Plant>"
      + "<Plant><Name>Poppy</Name><Type>A1</Type><LocX>1000</LocX><LocY>100</LocY></Plant>"
      + "<Plant><Name>Fescue</Name><Type>G</Type><Spread>0.5</Spread><LocX>50</LocX><LocY>50</LocY><Tag>M</Tag></Plant>"
      + "<Plant><Name>Hart's tongue</Name><Type>F</Type><Spread>0.5</Spread><LocX>150</LocX><LocY>450</LocY><Tag>N</Tag></Plant>"
      + "<Plant><Name>Crocus</Name><Type>B</Type><Spread>0.5</Spread><LocX>1150</LocX><LocY>450</LocY></Plant>"
      + "<Plant><Name>Mystery</Name><Spread>1</Spread><LocX>600</LocX><LocY>300</LocY></Plant>"
      + "<Plant><Name>Old rose</Name><Type>S</Type><LocX>500</LocX><LocY>300</LocY><Tag>X</Tag></Plant>"
      + "<Plant><Type>T</Type><Spread>3</Spread><LocX>800</LocX><LocY>300</LocY></Plant></Root>";

    static string folder;
    /// <summary>
    /// Titles of the dialogs that Start pressed OK on, in order; Start clears it first.
    /// </summary>
    static readonly System.Collections.Generic.List<string> titles = new System.Collections.Generic.List<string>();

    // A new phone whose Documents/PlantRecorder holds the given files (name, text or bytes).
    static void NewPhone (params (string name, object content)[] files)
      {
      folder = Path.Combine(TestPhone.New(), "Documents", "PlantRecorder");
      Directory.CreateDirectory(folder);
      foreach ((string name, object content) in files)
        {
        if (content is byte[] bytes)
          File.WriteAllBytes(Path.Combine(folder, name), bytes);
        else
          File.WriteAllText(Path.Combine(folder, name), (string)content);
        }
      }

    static MainActivity Start ()
      {
      titles.Clear();
      TestPhone.StartWithFolder();
      // Records each dialog's title before pressing OK on it, until no dialog is on top.
      while (Phone.TopDialog != null)
        {
        titles.Add(Phone.TopDialog.Title);
        Phone.Press("OK");
        }
      // When the app has closed, Top is null and so is the result, which the unreadable-JPEG case
      // checks.
      return (MainActivity)Phone.Top;
      }

    static MainActivity Restart ()
      {
      Phone.Top.Finish();
      // Drain runs the queued finish, so the old activity is gone before the launch.
      Phone.Drain();
      Phone.Launch();
      return Start();
      }

    static View[] Buttons ()
      {
      ViewGroup layout = (ViewGroup)Phone.Top.FindViewById(Phone.IdOf("plantContainerLayout"));
      return Enumerable.Range(0, layout.ChildCount).Select(layout.GetChildAt).ToArray();
      }

    static View Plant (string name)
      {
      return Buttons().Single(b => ((TextView)b).Text == name);
      }

    static SKColor Pixel (float x, float y)
      {
      SkiaSharp.Views.Android.SKCanvasView canvas = (SkiaSharp.Views.Android.SKCanvasView)Phone.Top.FindViewById(Phone.IdOf("skCanvasView"));
      // Reads the colour at whole-number coordinates from the surface the canvas last painted.
      return canvas.PaintedSurface.PeekPixels().GetPixelColor((int)x, (int)y);
      }

    // The plant's button centre is where its plan point (px, py) is drawn on the screen now.
    static void OnPlan (MainActivity main, string name, float px, float py)
      {
      View plant = Plant(name);
      // Buttons grow with the plan by the ratio of the current scale to the default, so at 1.5
      // times the default, half the width counts 1.5 times.
      float s = main.plan.getCurrentScaleFactor(), grow = s / PlantMapping.getPlanDefaultScale();
      (float left, float top) = Phone.ScreenPosition(plant);
      // A plan point's screen place is the translation plus the point times the scale; at 1.8 with
      // translation 0,90, Oak's 450,225 lands at 810,495.
      Assert.InRange(left + plant.Width * grow / 2 - (main.plan.getTranslationX() + px * s), -2, 2);
      Assert.InRange(top + plant.Height * grow / 2 - (main.plan.getTranslationY() + py * s), -2, 2);
      }

    [Fact]
    public void FolderPickedIsStoredForTheNextStartAndCancelEndsTheApp ()
      {
      NewPhone();
      MainActivity main = TestPhone.StartWithFolder();
      Assert.True(main.readWriteEnabled);
      Assert.Equal("content://com.android.externalstorage.documents/tree/primary%3ADocuments%2FPlantRecorder",
        AndroidX.Preference.PreferenceManager.GetDefaultSharedPreferences(main).GetString("appURIKey", null));
      Assert.Contains(main.ContentResolver.PersistedUriPermissions, p => p.IsReadPermission && p.IsWritePermission);
      // Choosing the empty folder installs the sample plan into it.
      Assert.True(File.Exists(Path.Combine(folder, "PR_sampleplan.svg")));

      Restart();
      // On a restart the sample is already there, so only the trial dialog appears, and the sample
      // list gives ten buttons.
      Assert.Equal(new[] { "Plant Recorder trial version" }, titles);
      Assert.Equal(10, Buttons().Length);

      NewPhone();
      AppIntro.AppIntro intro = (AppIntro.AppIntro)Phone.Launch();
      for (int i = 0; i < 5; i++)
        intro.Next();
      Phone.Tap(Phone.Find("licence_accept"));
      intro.Done();
      Phone.Drain();
      Phone.Press("OK");
      Phone.CancelFolderPicker();
      Assert.Equal("Please select a valid directory", Phone.TopDialog.Title);
      Phone.Press("OK");
      Assert.Null(Phone.Top);
      // The cancelled start writes nothing into the folder that NewPhone made.
      Assert.Empty(Directory.GetFileSystemEntries(folder));
      }

    [Fact]
    public void EmptyFolderGetsTheSamplePlanDrawnOnTheCanvas ()
      {
      NewPhone();
      MainActivity main = Start();
      Assert.Equal(new[] { "Plant Recorder trial version", "Installing sample plan" }, titles);
      Assert.True(new[] { "PR_sampleplan.svg", "PR_sampleplants.xml", "PR_samplemapping.xml" }.All(f => File.Exists(Path.Combine(folder, f))));
      Assert.IsType<SVGPlan>(main.plan);
      // The left bed (#8D6E63 at 30..230, 230..990) at 1.35 from y 270; nothing above the plan.
      Assert.Equal(new SKColor(0x8D, 0x6E, 0x63), Pixel(130 * 1.35f, 270 + 600 * 1.35f));
      // Nothing is painted above the plan, so the pixel there is fully transparent.
      Assert.Equal(0, Pixel(540, 100).Alpha);
      }

    [Fact]
    public void OwnSvgPlanComesBeforeTheJpegAndTheScreenTurnsToThePlan ()
      {
      SKBitmap tall = new SKBitmap(300, 600);
      tall.Erase(new SKColor(0x20, 0x40, 0xC0));
      // Both plan files are present; the SVG wins, and its wide 1200x500 shape turns the screen to
      // landscape.
      NewPhone(("PR_plan.svg", WideSvg), ("PR_plan.jpg", tall.Encode(SKEncodedImageFormat.Jpeg, 95).ToArray()));
      MainActivity main = Start();
      Assert.IsType<SVGPlan>(main.plan);
      Assert.True(Phone.ScreenWidth > Phone.ScreenHeight);
      Assert.Single(Phone.Activities);
      Assert.Equal(Android.Content.Res.Orientation.Landscape, main.Resources.Configuration.Orientation);
      // The circle's centre at 900,250, drawn at 1.8 from y 90, is screen 1620,540.
      Assert.Equal(new SKColor(0xE5, 0x39, 0x35), Pixel(900 * 1.8f, 90 + 250 * 1.8f));

      File.Delete(Path.Combine(folder, "PR_plan.svg"));
      main = Restart();
      // Without the SVG, the tall JPEG is used and the screen goes back to portrait.
      Assert.IsType<JPEGPlan>(main.plan);
      Assert.True(Phone.ScreenWidth < Phone.ScreenHeight);
      float scale = main.plan.getCurrentScaleFactor();
      SKColor blue = Pixel(main.plan.getTranslationX() + 150 * scale, main.plan.getTranslationY() + 300 * scale);
      // JPEG compression shifts colours a little, so each channel may be up to 7 off.
      Assert.True(Math.Abs(blue.Blue - 0xC0) < 8 && Math.Abs(blue.Red - 0x20) < 8, blue.ToString());

      // A JPEG that is no image: its error, and the app closes.
      File.WriteAllText(Path.Combine(folder, "PR_plan.jpg"), "not a picture");
      // An unreadable JPEG closes the app, so Restart gives null.
      Assert.Null(Restart());
      Assert.Contains("Error opening JPEG file. PR_plan.jpg is not an image that can be read.", Phone.Toasts);
      }

    [Fact]
    public void ZoomAndScrollMoveThePlanAndThePlantsStayOnIt ()
      {
      // The mapping puts a plant at LocX x 0.5 + 300, LocY x 0.5 + 100 on the plan.
      NewPhone(("PR_plan.svg", WideSvg), ("PR_plants.xml", Plants),
        ("PR_mapping.xml", "<Root><Scale>0.5</Scale><ShiftX>300</ShiftX><ShiftY>100</ShiftY><Flipped>no</Flipped></Root>"));
      MainActivity main = Start();
      float fitted = main.plan.getCurrentScaleFactor();
      // 1.8 is the screen width of 2160 over the plan width of 1200.
      Assert.Equal(1.8f, fitted, 3);
      // Oak at LocX 300, LocY 250 maps to 300 × 0.5 + 300 = 450 and 250 × 0.5 + 100 = 225.
      OnPlan(main, "Oak", 450, 225);

      Phone.Tap(Phone.Find("buttonIdZoomIn"));
      // One zoom in multiplies the scale by 1.5, from 1.8 to 2.7, and the plants and the circle
      // keep their plan points.
      Assert.Equal(2.7f, main.plan.getCurrentScaleFactor(), 3);
      OnPlan(main, "Oak", 450, 225);
      OnPlan(main, "Aster", 750, 225);
      Assert.Equal(new SKColor(0xE5, 0x39, 0x35), Pixel(main.plan.getTranslationX() + 900 * 2.7f, main.plan.getTranslationY() + 250 * 2.7f));

      Phone.Scroll(-300, 100);
      // After the zoom, translation x is −540, and the scroll of −300 moves it on to −840.
      Assert.Equal(-540 - 300, main.plan.getTranslationX(), 1);
      // Box maps to 600 × 0.5 + 300 = 600 and 100 × 0.5 + 100 = 150.
      OnPlan(main, "Box", 600, 150);

      Phone.Tap(Phone.Find("buttonIdZoomOut"));
      Phone.Tap(Phone.Find("buttonIdZoomOut"));
      // Two zoom-outs from 2.7 end at the fitted scale, so zooming out does not go below it.
      Assert.Equal(fitted, main.plan.getCurrentScaleFactor(), 3);
      OnPlan(main, "Box", 600, 150);

      Phone.Tap(Phone.Find("buttonIdDisplayReset"));
      Assert.Equal((0f, 90f), (main.plan.getTranslationX(), main.plan.getTranslationY()));
      Phone.Scroll(1, 1);
      // After the reset, a scroll that would move the plan right leaves x at 0.
      Assert.Equal(0f, main.plan.getTranslationX());
      // Crocus maps to 1150 × 0.5 + 300 = 875 and 450 × 0.5 + 100 = 325.
      OnPlan(main, "Crocus", 875, 325);
      }

    [Fact]
    public void PlantListPlacesAButtonPerValidPlantSizedByItsSpreadAndColouredByTypeAndTag ()
      {
      NewPhone();
      Start();  // the sample's mapping (40 points to 1 m) must not carry over to a folder without a mapping
      NewPhone(("PR_plan.svg", WideSvg), ("PR_plants.xml", Plants));
      Start();
      string mapping = File.ReadAllText(Path.Combine(folder, "PR_mapping.xml"));
      // With no mapping file, the app writes one with scale 1, no shift, not flipped, and 20
      // points to 1 m.
      Assert.Contains("<Scale>1.000000</Scale>", mapping);
      Assert.Contains("<ShiftX>0.00</ShiftX>", mapping);
      Assert.Contains("<Flipped>no</Flipped>", mapping);
      Assert.Contains("<PointsTo1m>20.0000</PointsTo1m>", mapping);

      // There are nine buttons in list order; their widths come, for example, from Oak's 5 × 20 ×
      // 1.8 = 180 and Poppy's 0.3 × 20 × 1.8 = 10.8, cut to 10.
      Assert.Equal(new[] { "Oak", "Box", "Ivy", "Aster", "Poppy", "Fescue", "Hart's tongue", "Crocus", "Mystery" },
        Buttons().Select(b => ((TextView)b).Text));
      // spread x 20 points to 1 m x 1.8; Poppy has no spread: an annual's 0.3 m
      Assert.Equal(new[] { 180, 36, 72, 18, 10, 18, 18, 18, 36 }, Buttons().Select(b => b.Width));
      Assert.Equal(new[] { "#FF1B5E20", "#FFFFEB3B", "#FFF44336", "#FF4CAF50", "#FFE91E63", "#FFCDDC39", "#FF009688", "#FF9C27B0", "#FF9E9E9E" },
        Buttons().Select(b => b.Background.ColorFilter.Color.ToString()));
      Assert.Equal("#FFFFFFFF", ((TextView)Plant("Oak")).CurrentTextColor.ToString());
      Assert.Equal("#FF000000", ((TextView)Plant("Box")).CurrentTextColor.ToString());
      Assert.All(Buttons(), b => Assert.True(b.IsShown));
      }

    [Fact]
    public void OwnPlanWithoutAListStartsANewOneAndTheTrialShowsTheFirst30ValidPlants ()
      {
      NewPhone(("PR_plan.svg", WideSvg));
      Start();
      // A plan without a list gives an empty new list, so there are no buttons.
      Assert.Equal(new[] { "Plant Recorder trial version", "Starting new plant list" }, titles);
      Assert.Empty(Buttons());

      // There are thirty-five entries: the third is deleted with Tag X and the fifth has no name,
      // so neither counts.
      string plants = string.Concat(Enumerable.Range(1, 35).Select(i => i == 3 ? "<Plant><Name>Gone</Name><Tag>X</Tag></Plant>"
        : i == 5 ? "<Plant><Type>S</Type></Plant>" : "<Plant><Name>P" + i + "</Name><Type>T</Type></Plant>"));
      NewPhone(("PR_plan.svg", WideSvg), ("PR_plants.xml", "<Root>" + plants + "</Root>"));
      Start();
      // The trial shows the first 30 valid plants, P1 to P32 without P3 and P5.
      Assert.Equal(Enumerable.Range(1, 32).Where(i => i != 3 && i != 5).Select(i => "P" + i), Buttons().Select(b => ((TextView)b).Text));
      }

    [Fact]
    public void TypeMenuHidesAndShowsEachTypeKeepsItAcrossAStartAndTheBackdropClosesIt ()
      {
      string[] fabs = { "fab_item_trees", "fab_item_shrubs_climbers", "fab_item_herbaceous", "fab_item_grasses", "fab_item_ferns", "fab_item_bulbs" };
      NewPhone();
      Start();
      // The type buttons stay hidden until fab_main is tapped.
      Assert.All(fabs, f => Assert.False(Phone.Find(f).IsShown));
      Phone.Tap(Phone.Find("fab_main"));
      Assert.All(fabs, f => Assert.True(Phone.Find(f).IsShown));

      Phone.Toasts.Clear();
      foreach (string fab in fabs)
        Phone.Tap(Phone.Find(fab));
      Assert.Equal(new[] { "Trees hidden", "Shrubs and climbers hidden", "Herbaceous hidden", "Grasses hidden", "Ferns hidden", "Bulbs hidden" }, Phone.Toasts);
      Assert.All(Buttons(), b => Assert.False(b.IsShown));
      Phone.Tap(Phone.Find("fab_item_trees"));
      Assert.Equal("Trees shown", Phone.Toasts.Last());
      // With all types hidden, showing trees again shows only the sample's one tree.
      Assert.Equal(new[] { "Malus domestica" }, Buttons().Where(b => b.IsShown).Select(b => ((TextView)b).Text));

      // a new start with the menu left open: the types stay as they were, and one tap opens the menu
      Restart();
      Assert.Equal(new[] { "Malus domestica" }, Buttons().Where(b => b.IsShown).Select(b => ((TextView)b).Text));
      // Across the restart, hidden types stay hidden and their buttons are faded to alpha 0.3,
      // while the shown trees' button stays at 1.
      Assert.Equal(new[] { 1f, 0.3f, 0.3f, 0.3f, 0.3f, 0.3f }, fabs.Select(f => Phone.Find(f).Alpha));
      Phone.Tap(Phone.Find("fab_main"));
      Assert.All(fabs, f => Assert.True(Phone.Find(f).IsShown));
      Phone.Tap(Phone.Find("fab_item_bulbs"));
      Assert.Equal("Bulbs shown", Phone.Toasts.Last());
      Assert.True(Plant("Tulipa 'Ballerina'").IsShown);

      // Tapping the backdrop closes the type menu and hides the backdrop itself.
      Phone.Tap(Phone.Find("BackdropView"));
      Assert.All(fabs, f => Assert.False(Phone.Find(f).IsShown));
      Assert.False(Phone.Find("BackdropView").IsShown);
      }
    }
  }
