// Trial and in-app purchase of all plants: the billing stand-in answers unpaid, so the
// purchased state and a store purchase are reached only from here.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Android.BillingClient.Api;
using Android.Views;
using InAppBilling;
using StandIn;
using Xunit;

namespace PlantRecorder.Tests
  {
  /// <summary>
  /// Tests call PurchaseAdmin's callbacks directly and use the Store.Purchases list. Each callback
  /// is followed by Phone.Drain before its dialogs are checked.
  /// </summary>
  public class PurchaseTests
    {
    /// <summary>
    /// The product id used in every state and error assertion.
    /// </summary>
    const string AllPlants = "elrerel.plantrecorder.allplants";
    const string TrialTitle = "Plant Recorder trial version";
    const string TrialMessage = "The number of plants is limited with this free version.";

    // A phone whose Documents/PlantRecorder holds a 700x700 plan and a list of 35 plants; started to the main screen.
    static MainActivity StartWith35Plants (bool hasStore = true, Purchase inStore = null)
      {
      // A GUID folder on each call keeps each phone's files apart.
      string storage = Path.Combine(Path.GetTempPath(), "purchase-" + Guid.NewGuid().ToString("N"));
      string folder = Path.Combine(TestPhone.New(storage, hasStore: hasStore), "Documents", "PlantRecorder");
      // Added before start, so the purchase is already in the store when the app connects.
      if (inStore != null)
        Store.Purchases.Add(inStore);
      Directory.CreateDirectory(folder);
      File.WriteAllText(Path.Combine(folder, "PR_plan.svg"), "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"700\" height=\"700\">"
        + "<rect width=\"700\" height=\"700\" fill=\"#C8E6C9\"/></svg>");
      File.WriteAllText(Path.Combine(folder, "PR_mapping.xml"), "<?xml version=\"1.0\" encoding=\"utf-8\"?><Root><Scale>1.0</Scale>"
        + "<ShiftX>0</ShiftX><ShiftY>0</ShiftY><Flipped>no</Flipped><PointsTo1m>35.0</PointsTo1m></Root>");
      StringBuilder plants = new StringBuilder("<?xml version=\"1.0\" encoding=\"utf-8\"?><Root><Date>2024-May-05</Date>");
      // 35 plants, five more than the 30 buttons shown on trial. Types cycle with a period of
      // seven, and positions fill rows of seven plants 100 apart, with rows 120 apart. For
      // example, i = 8 gives Test plant 09 with the string's second type letter, LocX 150 and LocY
      // 170.
      for (int i = 0; i < 35; i++)
        plants.Append($"<Plant><Name>Test plant {i + 1:00}</Name><Type>{"TSCGFBP"[i % 7]}</Type><Height>1.0</Height><Spread>1.0</Spread>"
          + $"<LocX>{50 + i % 7 * 100}</LocX><LocY>{50 + i / 7 * 120}</LocY></Plant>");
      File.WriteAllText(Path.Combine(folder, "PR_plants.xml"), plants.Append("</Root>").ToString());
      return TestPhone.StartWithFolder();
      }

    static PurchaseAdmin Admin (MainActivity main)
      {
      // Reads MainActivity's private purchaseAdmin field by reflection. If that field is renamed,
      // GetField returns null and this line throws.
      return (PurchaseAdmin)typeof(MainActivity).GetField("purchaseAdmin", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(main);
      }

    static int PlantButtons ()
      {
      return ((ViewGroup)Phone.Find("plantContainerLayout")).ChildCount;
      }

    // Long press on the plan, the action mode's New and the quick entry's OK: true when a plant was added.
    static bool NewPlant ()
      {
      int before = PlantButtons();
      // A long press on the plan, then New from the action mode.
      Phone.LongPress(540, 900);
      Assert.True(Phone.ActionItem("actionModePlantNew"));
      // Without the quick entry dialog no plant can be entered, so false is returned.
      if (Phone.Find("quickEntry_Name") == null)
        return false;
      Phone.Type(Phone.Find("quickEntry_Name"), "New plant");
      Assert.True(Phone.Press("OK"));
      // True only if exactly one button was added.
      return PlantButtons() == before + 1;
      }

    static void CloseDialogs ()
      {
      // Dismisses from the top down until none are left, so dialogs stacked beneath others are
      // closed too.
      while (Phone.TopDialog != null)
        Phone.TopDialog.Dismiss();
      }

    static bool Shows (string title, string message)
      {
      // Searches every open dialog, not just the top one.
      return Phone.Dialogs.Any(d => d.Title == title && d.Message == message);
      }

    [Fact]
    public void ConnectsOnceTheListIsLoadedAndStaysOnTrialWithOrWithoutTheStore ()
      {
      MainActivity main = StartWith35Plants();
      // With the store reachable and no purchase, the trial notice comes up and 30 of the 35
      // plants are shown.
      Assert.Equal(TrialTitle, Phone.TopDialog.Title);
      Assert.Equal(TrialMessage, Phone.TopDialog.Message);
      Assert.Equal(OneTimeProduct.ProductState.NotPurchased, Admin(main).GetProductState(AllPlants));
      Assert.Equal(30, PlantButtons());

      main = StartWith35Plants(hasStore: false);
      // Without a store, the connection failure is shown in place of the trial notice, and the
      // limit still holds.
      Assert.Equal("ERROR", Phone.TopDialog.Title);
      Assert.Equal("Unable to reach Play Store App on device. Please ensure you have the latest version installed. "
        + "The Plant Recorder will run without any add-ons.", Phone.TopDialog.Message);
      Assert.False(Shows(TrialTitle, TrialMessage));
      Assert.Equal(OneTimeProduct.ProductState.NotPurchased, Admin(main).GetProductState(AllPlants));
      Assert.Equal(30, PlantButtons());
      }

    [Fact]
    public void BuyingIsCancelledByTheStoreAndCanBeTriedAgainOnTrial ()
      {
      MainActivity main = StartWith35Plants();
      // Console output is captured so the store's log lines can be counted. The finally block
      // restores the original writer even when an assertion fails.
      TextWriter console = Console.Out;
      StringWriter printed = new StringWriter();
      Console.SetOut(printed);
      try
        {
        for (int attempt = 0; attempt < 2; attempt++)
          {
          // The first attempt answers the trial notice shown at start; the second reopens it from
          // the Buy menu.
          if (attempt > 0)
            Assert.True(Phone.Menu("action_Buy"));
          Assert.Equal(TrialMessage, Phone.TopDialog.Message);
          Assert.True(Phone.TopDialog.Press("OK"));
          // Pressing OK starts the purchase, which stays BeingPurchased until Drain delivers the
          // store's cancellation.
          Assert.Equal(OneTimeProduct.ProductState.BeingPurchased, Admin(main).GetProductState(AllPlants));
          Phone.Drain();
          Assert.Equal(OneTimeProduct.ProductState.NotPurchased, Admin(main).GetProductState(AllPlants));
          }
        }
      finally
        {
        Console.SetOut(console);
        }
      // One cancelled purchase screen is logged for each attempt.
      Assert.Equal(2, printed.ToString().Split('\n').Count(l => l.Contains("[store] purchase screen for " + AllPlants + ": cancelled")));
      Assert.Null(Phone.TopDialog);
      Assert.Equal(30, PlantButtons());
      // The phone is still on trial: adding a plant fails and brings the trial notice back.
      Assert.False(NewPlant());
      Assert.Equal(TrialTitle, Phone.TopDialog.Title);
      }

    [Fact]
    public void AStorePurchaseSignedWithAnotherKeyFailsVerificationAndIsConsumed ()
      {
      // A purchase record as JSON. It is signed below with a freshly made RSA key, so its
      // signature does not match the key the app checks against.
      string json = "{\"orderId\":\"GPA.1234\",\"packageName\":\"elrerel.plantrecorder\",\"productId\":\"" + AllPlants
        + "\",\"purchaseTime\":1700000000000,\"purchaseState\":0,\"purchaseToken\":\"token-1\",\"acknowledged\":false}";
      using RSA rsa = RSA.Create(2048);
      // Uses SHA-1 with PKCS#1 v1.5 padding, the same scheme the VerifyPurchase test at the end of
      // this class uses.
      string signature = Convert.ToBase64String(rsa.SignData(Encoding.UTF8.GetBytes(json), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));
      MainActivity main = StartWith35Plants(inStore: new Purchase(json, signature));
      Assert.True(Shows("Purchase error", "The purchase failed verification."));
      // The refused purchase is consumed, so the store's list is empty and the product stays
      // unpurchased.
      Assert.Empty(Store.Purchases);
      Assert.Equal(OneTimeProduct.ProductState.NotPurchased, Admin(main).GetProductState(AllPlants));
      Assert.Equal(TrialTitle, Phone.TopDialog.Title);
      Assert.Equal(30, PlantButtons());
      }

    [Fact]
    public void PurchasedShowsAllPlantsAndLiftsTheLimitUntilNotPurchasedAgain ()
      {
      MainActivity main = StartWith35Plants();
      // The trial notice from start is closed so the thank-you can be the top dialog.
      CloseDialogs();
      PurchaseAdmin admin = Admin(main);
      try
        {
        // Purchased with OK and the last argument true gives the thank-you dialog; the same call
        // with false, further down, gives none.
        admin.NewPurchaseReceived(AllPlants, PurchaseState.Purchased, ErrorCode.OK, true);
        Phone.Drain();
        Assert.Equal("Thank you for your purchase!", Phone.TopDialog.Title);
        Assert.Equal("The Plant Recorder will display all your plants from now on.", Phone.TopDialog.Message);
        Phone.Press("OK");
        // All 35 plants are now shown, and a new plant can be added without the trial notice.
        Assert.Equal(35, PlantButtons());
        Assert.True(NewPlant());
        Assert.Null(Phone.TopDialog);

        // Unspecified returns the product to NotPurchased, brings the trial notice back and blocks
        // new plants again.
        admin.NewPurchaseReceived(AllPlants, PurchaseState.Unspecified, ErrorCode.OK, false);
        Phone.Drain();
        Assert.Equal(OneTimeProduct.ProductState.NotPurchased, admin.GetProductState(AllPlants));
        Assert.Equal((TrialTitle, TrialMessage), (Phone.TopDialog.Title, Phone.TopDialog.Message));
        CloseDialogs();
        int buttons = PlantButtons();
        Assert.False(NewPlant());
        Assert.Equal(buttons, PlantButtons());
        Assert.Equal(TrialTitle, Phone.TopDialog.Title);

        // A purchase the user is not to be told of (already acknowledged): no thank-you.
        CloseDialogs();
        admin.NewPurchaseReceived(AllPlants, PurchaseState.Purchased, ErrorCode.OK, false);
        Phone.Drain();
        Assert.Null(Phone.TopDialog);
        }
      finally
        {
        // Runs even if an assertion fails, so the product is left unpurchased.
        admin.NewPurchaseReceived(AllPlants, PurchaseState.Unspecified, ErrorCode.OK, false);
        Phone.Drain();
        }
      }

    // Each code: its message, and whether MainActivity shows a "Purchase error" dialog for a failed purchase of the product.
    static readonly (ErrorCode Code, string Message, bool Shown)[] Errors =
      {
      (ErrorCode.OK, "OK.", false),
      (ErrorCode.ServiceDisconnected, "Cannot access Play Store App. Maybe it is being updated? Please try again later.", false),
      (ErrorCode.PlayStoreAppError, "Unable to reach Play Store App on device. Please ensure you have the latest version installed.", true),
      (ErrorCode.NetworkError, "Unable to reach Google Play. Please ensure you have network coverage.", true),
      (ErrorCode.VerificationError, "Purchase failed verification.", true),
      (ErrorCode.UserCancelled, "Request was cancelled by user.", false),
      (ErrorCode.ItemAlreadyOwned, "Item already owned by user.", false),
      (ErrorCode.ItemUnavailable, "Item not available for purchase.", true),
      (ErrorCode.LogicError, "Invalid purchase flow. Please refer to log file.", true),
      (ErrorCode.UnknownError, "Unknown error occurred. Please refer to log file.", true),
      (ErrorCode.ProductUnknown, "Product unknown. Unable to proceed.", true),
      };

    [Fact]
    public void EachErrorCodeShowsItsMessageAsMainActivityRoutesIt ()
      {
      // Errors must list every ErrorCode, so a new code makes this test fail until it has a row.
      Assert.Equal(Enum.GetValues<ErrorCode>().Length, Errors.Length);
      MainActivity main = StartWith35Plants();
      PurchaseAdmin admin = Admin(main);
      foreach ((ErrorCode code, string message, bool shown) in Errors)
        {
        Assert.Equal(message, PurchaseErrors.ToString(code));
        CloseDialogs();

        // The connection's answer: failures show "ERROR" with the message.
        admin.InitialisationComplete(false, code);
        // Drain runs the callback. Even OK shows the ERROR dialog here, because the first argument
        // reports a failed connection.
        Phone.Drain();
        Assert.Equal(("ERROR", message + " The Plant Recorder will run without any add-ons."), (Phone.TopDialog.Title, Phone.TopDialog.Message));
        Phone.TopDialog.Dismiss();

        // A failed purchase start names no product.
        admin.PurchaseInitialised(string.Empty, code);
        Phone.Drain();
        // Only a failing start shows Unable to make purchases; OK shows no dialog.
        if (code == ErrorCode.OK)
          Assert.Null(Phone.TopDialog);
        else
          Assert.Equal(("Unable to make purchases", message), (Phone.TopDialog.Title, Phone.TopDialog.Message));
        CloseDialogs();

        // A failed purchase of the product (OK there is a purchase, not an error).
        if (code == ErrorCode.OK)
          continue;
        // A Purchased state arriving with a failing code is not taken as a purchase.
        admin.NewPurchaseReceived(AllPlants, PurchaseState.Purchased, code, false);
        Phone.Drain();
        Assert.Equal(OneTimeProduct.ProductState.NotPurchased, admin.GetProductState(AllPlants));
        // VerificationError is the one code whose dialog text differs from its PurchaseErrors
        // message, hence the swap.
        Assert.Equal(shown, Shows("Purchase error", code == ErrorCode.VerificationError ? "The purchase failed verification." : message));
        // This second check also makes sure no Purchase error dialog with some other text appears
        // where none is expected.
        Assert.Equal(shown, Phone.Dialogs.Any(d => d.Title == "Purchase error"));
        }
      }

    [Fact]
    public void EachStoreResponseCodeMapsToItsErrorCode ()
      {
      (BillingResponseCode, ErrorCode)[] table =
        {
        (BillingResponseCode.ServiceTimeout, ErrorCode.NetworkError),
        (BillingResponseCode.FeatureNotSupported, ErrorCode.PlayStoreAppError),
        (BillingResponseCode.ServiceDisconnected, ErrorCode.ServiceDisconnected),
        (BillingResponseCode.Ok, ErrorCode.OK),
        (BillingResponseCode.UserCanceled, ErrorCode.UserCancelled),
        (BillingResponseCode.ServiceUnavailable, ErrorCode.NetworkError),
        (BillingResponseCode.BillingUnavailable, ErrorCode.PlayStoreAppError),
        (BillingResponseCode.ItemUnavailable, ErrorCode.ItemUnavailable),
        (BillingResponseCode.DeveloperError, ErrorCode.LogicError),
        (BillingResponseCode.Error, ErrorCode.UnknownError),
        (BillingResponseCode.ItemAlreadyOwned, ErrorCode.ItemAlreadyOwned),
        (BillingResponseCode.ItemNotOwned, ErrorCode.LogicError),
        ((BillingResponseCode)99, ErrorCode.UnknownError),
        };
      // The extra row is the cast value 99, which lies outside the enum and must fall back to
      // UnknownError; every defined response also needs a row.
      Assert.Equal(Enum.GetValues<BillingResponseCode>().Length + 1, table.Length);
      foreach ((BillingResponseCode response, ErrorCode expected) in table)
        Assert.Equal((response, expected), (response, PurchaseErrors.ToErrorCode(response)));
      }

    [Fact]
    public void VerifyPurchaseAcceptsOnlyAValidSignatureUnderItsKey ()
      {
      using RSA key = RSA.Create(2048), other = RSA.Create(2048);
      // The public key is exported as base64 SubjectPublicKeyInfo, the form VerifyPurchase takes
      // as its first argument.
      string publicKey = Convert.ToBase64String(key.ExportSubjectPublicKeyInfo());
      string data = "{\"productId\":\"" + AllPlants + "\",\"purchaseState\":0}";
      string signature = Convert.ToBase64String(key.SignData(Encoding.UTF8.GetBytes(data), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));
      string otherSignature = Convert.ToBase64String(other.SignData(Encoding.UTF8.GetBytes(data), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));

      // Only the matching data, key and signature pass; each later line changes one of the three.
      Assert.True(InAppBillingSecurity.VerifyPurchase(publicKey, data, signature));
      Assert.False(InAppBillingSecurity.VerifyPurchase(publicKey, data.Replace(":0", ":1"), signature));
      Assert.False(InAppBillingSecurity.VerifyPurchase(Convert.ToBase64String(other.ExportSubjectPublicKeyInfo()), data, signature));
      Assert.False(InAppBillingSecurity.VerifyPurchase(publicKey, data, otherSignature));
      // A malformed signature, a malformed key and an empty signature all return false instead of
      // throwing.
      Assert.False(InAppBillingSecurity.VerifyPurchase(publicKey, data, "not base64!"));
      Assert.False(InAppBillingSecurity.VerifyPurchase("not a key", data, signature));
      Assert.False(InAppBillingSecurity.VerifyPurchase(publicKey, data, ""));
      // With 2, TransformString returns AbC= unchanged.
      Assert.Equal("AbC=", InAppBillingSecurity.TransformString("AbC=", 2));
      }
    }
  }
