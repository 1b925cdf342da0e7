// Plant scaling: menu Ruler on the main screen, PlantScaleActivity and the mapping file it writes.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Views;
using SkiaSharp;
using SkiaSharp.Views.Android;
using StandIn;
using Xunit;

namespace PlantRecorder.Tests
  {
  /// <summary>
  /// Each test begins with TestPhone.New and the main screen, then works through the ruler menu,
  /// the scaling screen's dialogs and two long presses on the plan.
  /// </summary>
  public class PlantScaleTests
    {
    // The sample plan is 800 x 1200 points; the scale screen shows it at its default scale.
    static float PlanScale { get { return Math.Min(Phone.ScreenWidth / 800f, Phone.ScreenHeight / 1200f); } }

    // Two points 864 screen pixels apart, on the plan's beds.
    const float X1 = 108, X2 = 972, Y = 600;

    /// <summary>
    /// Reads the mapping under the given storage. The value is parsed with the invariant culture,
    /// so it is read with a decimal point even when the phone runs under de-DE.
    /// </summary>
    static float PointsTo1m (string storage)
      {
      XElement mapping = XElement.Load(Path.Combine(storage, "Documents/PlantRecorder/PR_samplemapping.xml"));
      return float.Parse(mapping.Element("PointsTo1m").Value, System.Globalization.CultureInfo.InvariantCulture);
      }

    static string[] Plants ()
      {
      ViewGroup layout = (ViewGroup)Phone.Find("plantContainerLayout");
      // Makes one string per plant button, giving its size and screen position, so a whole layout
      // can be compared before and after.
      return Enumerable.Range(0, layout.ChildCount).Select(i => layout.GetChildAt(i))
        .Select(v => v.Width + "x" + v.Height + " at " + Phone.ScreenPosition(v)).ToArray();
      }

    static int[] PlantSizes ()
      {
      ViewGroup layout = (ViewGroup)Phone.Find("plantContainerLayout");
      return Enumerable.Range(0, layout.ChildCount).Select(i => layout.GetChildAt(i).Width).ToArray();
      }

    static bool IsRed (float x, float y)
      {
      // The canvas's painted surface is copied into a bitmap, and the using declarations dispose
      // of both when the method returns.
      SKCanvasView canvas = (SKCanvasView)Phone.Find("PlantScaleActivityCanvasView");
      using SKImage image = canvas.PaintedSurface.Snapshot();
      using SKBitmap bitmap = SKBitmap.FromImage(image);
      SKColor c = bitmap.GetPixel((int)x, (int)y);
      // A pixel counts as red when red is above 100 and green and blue are each below 40.
      return c.Red > 100 && c.Green < 40 && c.Blue < 40;
      }


    // From the main screen: menu Ruler, Continue, Next, and the two points pressed.
    static void MarkPoints ()
      {
      Assert.True(Phone.Menu("action_Ruler"));
      Phone.Press("Continue");
      Phone.Press("Next");
      Phone.LongPress(X1, Y);
      Phone.LongPress(X2, Y);
      }

    static void EnterDistance (string metres)
      {
      Assert.True(Phone.Type(Phone.Find("Distance"), metres));
      // The keyboard's action submits the typed distance to the scaling screen.
      Assert.True(Phone.Ime(Phone.Find("Distance")));
      }

    [Fact]
    public void RulerContinueShowsPlanAndTwoLongPressesMarkRedPointsThenDistanceGivesScale ()
      {
      TestPhone.New();
      TestPhone.StartWithFolder();
      Assert.True(Phone.Menu("action_Ruler"));
      Assert.Equal("Changing plant scale", Phone.TopDialog.Title);
      Phone.Press("Continue");
      Assert.IsType<PlantScaleActivity>(Assert.Single(Phone.Activities));
      Assert.Equal("Scaling plants to plan", Phone.TopDialog.Title);
      Phone.Press("Next");
      Assert.Null(Phone.TopDialog);
      Assert.Equal("Please touch and hold the first point on your plan", TestPhone.Text("ScalingInstructions"));
      // The distance field stays hidden until both points are marked.
      Assert.False(Phone.Find("Distance").IsShown);

      Phone.LongPress(X1, Y);
      Assert.Equal("Please touch and hold the second point on your plan", TestPhone.Text("ScalingInstructions"));
      Assert.True(IsRed(X1, Y));
      // Only the point already pressed is marked.
      Assert.False(IsRed(X2, Y));
      Assert.False(Phone.Find("Distance").IsShown);

      Phone.LongPress(X2, Y);
      Assert.True(IsRed(X1, Y) && IsRed(X2, Y));
      // The midpoint, at 540 px, stays unmarked: the two points are drawn, with no line between
      // them.
      Assert.False(IsRed((X1 + X2) / 2, Y));
      Assert.False(Phone.Find("ScalingInstructions").IsShown);
      Assert.True(Phone.Find("Distance").IsShown);

      // The distance is echoed with one decimal, so 8 shows as 8.0m.
      EnterDistance("8");
      Assert.Contains("Distance between points: 8.0m", Phone.Toasts);
      Assert.Equal("Plant scale has been calculated", Phone.TopDialog.Title);
      }

    [Fact]
    public void NoLeavesDistanceFieldAndYesSavesPointsTo1mThenPlantsAreSizedByIt ()
      {
      string storage = TestPhone.New();
      TestPhone.StartWithFolder();
      int[] before = PlantSizes();
      // Read before scaling, so the plant sizes can be checked against it afterwards.
      float oldPointsTo1m = PointsTo1m(storage);
      MarkPoints();

      EnterDistance("16");
      Phone.Press("No");
      Assert.IsType<PlantScaleActivity>(Phone.Top);
      Assert.True(Phone.Find("Distance").IsShown);
      // No discards the entry and writes nothing to the mapping.
      Assert.Equal(oldPointsTo1m, PointsTo1m(storage));

      EnterDistance("8");
      Phone.Press("Yes");
      // Yes closes the scaling screen and leaves no activity on top, which is why Launch is needed
      // below.
      Assert.Null(Phone.Top);
      // Dividing the 864 pixels between the points by PlanScale turns them back into plan points,
      // and dividing again by the metres gives points per metre. If PlanScale were 1.35, 864 px
      // would be 640 points, and 8 m would give 80 points per metre.
      float expected = (X2 - X1) / PlanScale / 8;
      Assert.Equal(expected, PointsTo1m(storage), 3);

      Phone.Launch();
      int[] after = PlantSizes();
      Assert.Equal(before.Length, after.Length);
      for (int i = 0; i < before.Length; i++)
        Assert.InRange(after[i], before[i] * expected / oldPointsTo1m - 1, before[i] * expected / oldPointsTo1m + 1);
      }

    [Fact]
    public void CancelKeepsMainScreenZeroIsRefusedAndDecimalCommaIsRead ()
      {
      string storage = TestPhone.New();
      MainActivity main = TestPhone.StartWithFolder();
      string[] plants = Plants();
      Assert.True(Phone.Menu("action_Ruler"));
      Phone.Press("Cancel");
      // Cancel leaves the main screen as the only activity, with the same plant layout.
      Assert.Same(main, Assert.Single(Phone.Activities));
      Assert.NotEqual("Changing plant scale", Phone.TopDialog?.Title);
      Assert.Equal(plants, Plants());

      MarkPoints();
      EnterDistance("0");
      // Zero is refused with a toast, and the distance field stays open for another entry.
      Assert.Contains("Invalid distance entered", Phone.Toasts);
      Assert.IsType<PlantScaleActivity>(Phone.Top);
      Assert.Null(Phone.TopDialog);
      Assert.True(Phone.Find("Distance").IsShown);

      // A second phone runs under de-DE, so the distance is typed with a decimal comma and echoed
      // with one.
      storage = TestPhone.New(locale: "de-DE");
      TestPhone.StartWithFolder();
      MarkPoints();
      EnterDistance("1,5");
      Assert.Contains("Distance between points: 1,5m", Phone.Toasts);
      Phone.Press("Yes");
      // 1,5 is taken as 1.5 m: 864 px divided by PlanScale, then by 1.5.
      Assert.Equal((X2 - X1) / PlanScale / 1.5f, PointsTo1m(storage), 3);
      }
    }
  }
