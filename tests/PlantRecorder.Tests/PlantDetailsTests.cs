// The plant details screen: a plant's type and own details, shown and edited, sent back to the plan.
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Widget;
using Google.Android.Material.Tabs;
using StandIn;
using Xunit;

namespace PlantRecorder.Tests
  {
  /// <summary>
  /// Each test starts its own phone through Open, so no test depends on another test's files.
  /// </summary>
  public class PlantDetailsTests
    {
    /// <summary>
    /// The plant list written as PR_plants.xml. The rose fills every field shown on the two tabs.
    /// The birch has an Evergreen value of 7, which the empty foliage field below shows has no
    /// entry. G, the fescue's type, is the type a plant is changed to in the Back and Up test.
    /// </summary>
    const string Plants = @"<?xml version=""1.0"" encoding=""utf-8""?>
<Root>
  <Plant><Name>Rose Jekyll</Name><Awards>AGM</Awards><Type>S</Type><Height>1.5</Height><Spread>1.2</Spread>
    <Evergreen>2</Evergreen><Shade>0-1</Shade><Water>1-2</Water><Country>England</Country><Region>Europe</Region>
    <Habitat>Hedgerows</Habitat><Comment>Strong scent</Comment><Supplier>Rose nursery</Supplier><Price>24.95</Price>
    <PurchaseDate>05 May 2022</PurchaseDate><Bed>Rose bed</Bed><LocX>300</LocX><LocY>400</LocY><Tag>AM</Tag>
    <Note>Prune in March</Note></Plant>
  <Plant><Name>Silver birch</Name><Type>T</Type><Spread>4.0</Spread><Evergreen>7</Evergreen><Shade>3</Shade>
    <LocX>600</LocX><LocY>700</LocY></Plant>
  <Plant><Name>Blue fescue</Name><Type>G</Type><Spread>0.3</Spread><LocX>200</LocX><LocY>900</LocY></Plant>
</Root>";

    /// <summary>
    /// Each Open sets this and Saved reads it, so Saved always reads the files of the phone opened
    /// last.
    /// </summary>
    static string folder;

    // My own plan (the sample drawing as PR_plan.svg) and plant list; the main screen, then the plant's details.
    static void Open (string plant, string locale = "en-GB")
      {
      // A new GUID on each call gives every test an empty storage folder under the temp path. The
      // locale decides the decimal separator and currency that the screens show.
      string storage = TestPhone.New(Path.Combine(Path.GetTempPath(), "details-" + System.Guid.NewGuid().ToString("N")), locale);
      folder = Path.Combine(storage, "Documents", "PlantRecorder");
      Directory.CreateDirectory(folder);
      // The plan and mapping are copied from the app's sample assets; only the plant list is this
      // test's own.
      File.Copy(Path.Combine(Phone.AppDirectory, "Assets", "PR_sampleplan.svg"), Path.Combine(folder, "PR_plan.svg"));
      File.Copy(Path.Combine(Phone.AppDirectory, "Assets", "PR_samplemapping.xml"), Path.Combine(folder, "PR_mapping.xml"));
      File.WriteAllText(Path.Combine(folder, "PR_plants.xml"), Plants);
      TestPhone.StartWithFolder();
      // With no dialog on top, the null-conditional comparison is false and nothing is pressed;
      // the trial notice is dismissed only when it covers the main screen.
      if (Phone.TopDialog?.Title == "Plant Recorder trial version")
        Phone.Press("OK");
      // A null name leaves the test on the main screen; a plant name taps that plant's button,
      // which opens its details.
      if (plant != null)
        Assert.True(Phone.Tap(Phone.Find(plant)));
      }

    static void Type (string id, string text)
      {
      Assert.True(Phone.Type(Phone.Find(id), text));
      }

    static bool Select (string id, int position)
      {
      return Phone.Select((Spinner)Phone.Find(id), position);
      }

    static string Shown (string id)
      {
      // A spinner is read through its selected item's text, so the assertions compare what the
      // user sees and not the stored code. Other views are read through TestPhone.Text.
      return Phone.Find(id) is Spinner spinner ? spinner.Items[spinner.SelectedItemPosition] : TestPhone.Text(id);
      }

    static void Tab (int n)
      {
      // The tests read the type's fields before any switch and the plant's own fields after
      // switching to tab 1. Drain lets the switch finish before the caller looks for that tab's
      // views.
      Phone.Views().OfType<TabLayout>().First().GetTabAt(n).Select();
      Phone.Drain();
      }

    // The plant as Save wrote it to PR_plants.xml.
    static XElement Saved (string name)
      {
      // Saving goes through the main screen's menu, so callers go back from the details screen
      // first. Single fails the test if the name is missing or appears twice.
      Assert.True(Phone.Menu("action_Save"));
      return XDocument.Load(Path.Combine(folder, "PR_plants.xml")).Root.Elements("Plant").Single(p => (string)p.Element("Name") == name);
      }

    [Fact]
    public void EveryFieldShowsThePlantsValueAndTheTabsHaveTheAdaptersIcons ()
      {
      Open("Rose Jekyll");
      Assert.IsType<informationDisplayActivity>(Phone.Top);
      Assert.Equal("Rose Jekyll", TestPhone.Text("txtPlantName"));
      string[] typeFields = { "nameValueField", "AwardsValueField", "HeightValueField", "SpreadValueField", "ShadeValueField",
        "WaterValueField", "PlantTypeValueField", "EvergreenValueField", "CountryValueField", "RegionValueField", "HabitatValueField", "CommentValueField" };
      // The stored codes come out as words: Type S as Shrub, Shade 0-1 as Quarter, Water 1-2 as
      // Medium to high and Evergreen 2 as Semi-evergreen.
      Assert.Equal(new[] { "Rose Jekyll", "AGM", "1.5", "1.2", "Quarter", "Medium to high", "Shrub", "Semi-evergreen", "England", "Europe",
        "Hedgerows", "Strong scent" }, typeFields.Select(Shown));
      Tab(1);
      string[] plantFields = { "fc_plantBed", "fc_plantTag", "fc_supplierName", "fc_purchasePrice", "fc_datePurchased", "fc_comment2" };
      // Tag AM shows as To be moved, and the price 24.95 gains the pound sign of the en-GB locale.
      Assert.Equal(new[] { "Rose bed", "To be moved", "Rose nursery", "£24.95", "05 May 2022", "Prune in March" }, plantFields.Select(Shown));

      TabLayout tabs = Phone.Views().OfType<TabLayout>().First();
      Assert.Equal(2, tabs.TabCount);
      // Each tab's custom view is an ImageView, and the icons are compared in tab order by
      // drawable resource id.
      Assert.Equal(new[] { Resource.Drawable.ic_plant_black, Resource.Drawable.ic_paint_brush },
        Enumerable.Range(0, 2).Select(i => ((ImageView)tabs.GetTabAt(i).CustomView).Drawable.ResourceId));
      // Tab 1 is still the selected tab after the Tab call above.
      Assert.Equal(1, tabs.SelectedTabPosition);
      }

    [Fact]
    public void TypeEditsAreSentOnLosingFocusOrAtOnceInThePhonesLanguage ()
      {
      // Unknown shade and foliage values show as the empty entry; the spinners' first selections send nothing.
      Open("Silver birch", "de-DE");
      // Evergreen 7 matches no entry, so the field is empty.
      Assert.Equal("", Shown("EvergreenValueField"));
      Phone.Back();
      Assert.True(Phone.Menu("action_Save"));
      // The success toast is absent, so opening and leaving the birch sent no edit.
      Assert.DoesNotContain("Plant data saved", Phone.Toasts);

      Assert.True(Phone.Tap(Phone.Find("Rose Jekyll")));
      // Under de-DE, the height 1.5 from the file is shown with a decimal comma.
      Assert.Equal("1,5", TestPhone.Text("HeightValueField"));
      Type("HeightValueField", "1,75");
      Type("SpreadValueField", "20");
      // Moving focus to the spread field sent the height: 1,75 is kept to one decimal as 1,8.
      Assert.Equal("1,8", TestPhone.Text("HeightValueField"));
      Type("HeightValueField", "1,2,3");
      // Leaving the spread field for the height field sent 20, which is over the 12 m limit, so it
      // becomes 12,0 and a toast appears.
      Assert.Equal("12,0", TestPhone.Text("SpreadValueField"));
      Assert.Contains("Spread limited to maximum: 12m", Phone.Toasts);
      Type("SpreadValueField", "1,2,3");
      // The malformed height 1,2,3 is refused when focus moves back to the spread field, and 1,8
      // stays.
      Assert.Equal("1,8", TestPhone.Text("HeightValueField"));
      Assert.Contains("Invalid plant height entered. Keeping previous", Phone.Toasts);
      Type("nameValueField", "Rosa");
      // The malformed spread is refused when focus moves to the name field.
      Assert.Contains("Invalid spread entered. Retaining previous.", Phone.Toasts);
      Type("SpreadValueField", "");
      // An empty spread, sent by the keyboard's action, counts as zero and is refused too.
      Assert.True(Phone.Ime(Phone.Find("SpreadValueField")));
      Assert.Contains("Spread cannot be zero. Retaining previous.", Phone.Toasts);
      Type("SpreadValueField", "2,25");
      Assert.True(Select("ShadeValueField", 5));
      // Choosing a spinner entry sends the pending spread of 2,25, which is shown rounded to 2,3.
      Assert.Equal("2,3", TestPhone.Text("SpreadValueField"));
      Assert.True(Select("WaterValueField", 1));
      Assert.True(Select("EvergreenValueField", 2));
      Type("CountryValueField", "France");
      Type("RegionValueField", "Provence");
      Type("HabitatValueField", "Walls");
      Type("CommentValueField", "Repeat flowering");
      // Tapping the title takes focus from the comment field, so its edit is sent before Back.
      Assert.True(Phone.Tap(Phone.Find("nameTitleField")));
      Phone.Back();

      XElement rose = Saved("Rosa");
      // The file keeps the invariant decimal point whatever the locale. Spinner positions 5, 1 and
      // 2 are saved as the codes 2, 0 and 1.
      Assert.Equal(new[] { "1.8", "2.3", "2", "0", "1", "France", "Provence", "Walls", "Repeat flowering" },
        new[] { "Height", "Spread", "Shade", "Water", "Evergreen", "Country", "Region", "Habitat", "Comment" }.Select(n => (string)rose.Element(n)));
      }

    [Fact]
    public void PlantEditsReachThePlantBedTagSupplierPriceDateAndNote ()
      {
      Open("Rose Jekyll");
      Tab(1);
      Type("fc_plantBed", "Herb bed");
      Type("fc_supplierName", "Market");
      // Position 5 is refused. Position 2, To be planted, is accepted and later saved as AN.
      Assert.False(Select("fc_plantTag", 5));
      Assert.True(Select("fc_plantTag", 2));
      Assert.Equal(new[] { "", "To be moved", "To be planted", "To be removed", "Moved", "New", "Removed" }, ((Spinner)Phone.Find("fc_plantTag")).Items);

      // The price: the sign kept while editing, or typed without it; an invalid one keeps the previous.
      EditText price = (EditText)Phone.Find("fc_purchasePrice");
      price.RequestFocus();
      // Setting the text directly keeps the pound sign in the field, and the keyboard's action
      // then sends it.
      price.Text = "£3.5";
      Assert.True(Phone.Ime(price));
      // 3.5 is reformatted with two decimals and the sign.
      Assert.Equal("£3.50", price.Text);
      Type("fc_purchasePrice", "1.2.3");
      Assert.True(Phone.Ime(price));
      Assert.Equal("£3.50", price.Text);
      Assert.Contains("Invalid purchase price entered. Keeping previous", Phone.Toasts);
      // A price typed without the sign is read as well: 7 becomes £7.00.
      Type("fc_purchasePrice", "7");
      Assert.True(Phone.Ime(price));
      Assert.Equal("£7.00", price.Text);

      Assert.True(Phone.Tap(Phone.Find("fc_datePurchased")));
      Assert.True(Phone.PickDate(new System.DateTime(2024, 3, 7)));
      // The picked date is shown in the same day, short month, year form as PurchaseDate in the
      // file.
      Assert.Equal("07 Mar 2024", TestPhone.Text("fc_datePurchased"));
      Type("fc_comment2", "Water weekly");
      // Tapping the bed's title takes focus from the note, so the note is sent before Back.
      Assert.True(Phone.Tap(Phone.Find("fc_plantBedTitle")));
      Phone.Back();

      XElement rose = Saved("Rose Jekyll");
      // The price is saved as 7.00 without the sign, and the tag as the code AN.
      Assert.Equal(new[] { "Herb bed", "AN", "Market", "7.00", "07 Mar 2024", "Water weekly" },
        new[] { "Bed", "Tag", "Supplier", "Price", "PurchaseDate", "Note" }.Select(n => (string)rose.Element(n)));
      }

    [Fact]
    public void BackAndUpSendTheEditsToThePlantsButton ()
      {
      // The test stays on the main screen so the fescue can be hidden first.
      Open(null);
      Assert.True(Phone.LongTap(Phone.Find("Blue fescue")));
      // Hiding the fescue, whose type is G, is what puts a plant changed to type G below on a
      // hidden layer.
      Assert.True(Phone.ActionItem("pAction_hide"));

      Assert.True(Phone.Tap(Phone.Find("Rose Jekyll")));
      Type("nameValueField", "Rosa");
      Type("SpreadValueField", "2.4");
      // Type position 5 is saved as G, the fescue's type.
      Assert.True(Select("PlantTypeValueField", 5));
      // Up, like Back, returns to the main screen and passes the edits to the plant's button,
      // which is then found by its new name.
      Assert.True(Phone.Up());
      Assert.IsType<MainActivity>(Phone.Top);
      Assert.Contains("Changing type moves plant to hidden layer.", Phone.Toasts);
      Button rosa = (Button)Phone.Find("Rosa");
      Assert.False(rosa.IsShown);
      // Button width follows the spread. With the birch at 4.0 m and the rose now at 2.4 m, the
      // rose's button is 0.6 of the birch's width, within one pixel.
      Assert.Equal(((Button)Phone.Find("Silver birch")).LayoutParameters.Width * 2.4 / 4.0, rosa.LayoutParameters.Width, 1.0);

      Assert.True(Phone.Tap(Phone.Find("Silver birch")));
      Tab(1);
      Assert.True(Select("fc_plantTag", 2));
      Phone.Back();
      // Tag position 2 tints the birch's button with the colour filter #FF4CAF50.
      Assert.Equal("#FF4CAF50", Phone.Find("Silver birch").Background.ColorFilter.Color.ToString());

      // Each Saved call presses Save again, so both reads see the latest file.
      Assert.Equal("G", (string)Saved("Rosa").Element("Type"));
      Assert.Equal("AN", (string)Saved("Silver birch").Element("Tag"));
      }

    [Fact]
    public void HelpItemsShowTheirTextsAndFeedbackOpensTheBrowser ()
      {
      Open("Rose Jekyll");
      Assert.True(Phone.Menu("menu_help_type"));
      // Each help item shows its string resource in the popup's message view; Back closes the
      // popup before the next item is opened.
      Assert.Equal(Phone.Top.GetString(Resource.String.menu_help_type_text), TestPhone.Text("message_for_popup"));
      Phone.Back();
      Assert.True(Phone.Menu("menu_help_plant"));
      Assert.Equal(Phone.Top.GetString(Resource.String.menu_help_plant_text), TestPhone.Text("message_for_popup"));
      Phone.Back();
      // Menu returns false for action_settings on this screen.
      Assert.False(Phone.Menu("action_settings"));
      Assert.True(Phone.Menu("action_send_feedback"));
      // Feedback opens exactly one browser page and leaves the details screen on top.
      Assert.Equal("https://support.example/plants/", Phone.BrowserUrls.Single());
      Assert.IsType<informationDisplayActivity>(Phone.Top);
      }
    }
  }
