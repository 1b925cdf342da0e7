// Stand-in for the Android platform used to run the app off-phone: Play Billing
// (Android.BillingClient.Api). It answers unpaid: purchases come only from StandIn.Store, which the
// stand-in never fills; a launched purchase screen is cancelled by the user. Answers to the
// asynchronous calls arrive through the main queue. A phone without the store (Phone.HasStore
// false) answers the connection with BillingUnavailable.
using System;
using System.Collections.Generic;
using System.Text.Json;
using Android.App;
using Android.Content;
using StandIn;

namespace Android.BillingClient.Api
  {
  public enum BillingResponseCode
    {
    ServiceTimeout = -3,
    FeatureNotSupported = -2,
    ServiceDisconnected = -1,
    Ok = 0,
    UserCanceled = 1,
    ServiceUnavailable = 2,
    BillingUnavailable = 3,
    ItemUnavailable = 4,
    DeveloperError = 5,
    Error = 6,
    ItemAlreadyOwned = 7,
    ItemNotOwned = 8
    }

  public enum PurchaseState
    {
    Unspecified = 0,
    Purchased = 1,
    Pending = 2
    }

  public class BillingResult
    {
    internal BillingResult (BillingResponseCode code, string debugMessage = "")
      {
      ResponseCode = code;
      DebugMessage = debugMessage;
      }

    public BillingResponseCode ResponseCode { get; }
    public string DebugMessage { get; }
    }

  // A purchase as the store signs it: the fields are read from its JSON.
  public class Purchase : Java.Lang.Object
    {
    readonly JsonElement json;
    bool? acknowledged;

    public Purchase (string jsonPurchaseInfo, string signature)
      {
      OriginalJson = jsonPurchaseInfo;
      Signature = signature;
      using (JsonDocument document = JsonDocument.Parse(jsonPurchaseInfo))
        json = document.RootElement.Clone();
      }

    public string OriginalJson { get; }
    public string Signature { get; }

    string Text (string name)
      {
      return json.TryGetProperty(name, out JsonElement value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
      }

    public string Sku { get { return Text("productId"); } }
    public string PurchaseToken { get { return Text("purchaseToken") ?? Text("token"); } }

    // The JSON's purchaseState: 0 purchased, 4 pending, anything else unspecified.
    public PurchaseState PurchaseState
      {
      get
        {
        int state = json.TryGetProperty("purchaseState", out JsonElement value) && value.ValueKind == JsonValueKind.Number ? value.GetInt32() : 1;
        return state == 0 ? PurchaseState.Purchased : state == 4 ? PurchaseState.Pending : PurchaseState.Unspecified;
        }
      }

    public bool IsAcknowledged
      {
      get
        {
        if (acknowledged.HasValue)
          return acknowledged.Value;
        return !json.TryGetProperty("acknowledged", out JsonElement value) || value.ValueKind != JsonValueKind.False;
        }
      }

    internal void Acknowledge ()
      {
      acknowledged = true;
      }

    public class PurchasesResult
      {
      internal PurchasesResult (BillingResult billingResult, IList<Purchase> purchasesList)
        {
        BillingResult = billingResult;
        PurchasesList = purchasesList;
        }

      public BillingResult BillingResult { get; }
      public IList<Purchase> PurchasesList { get; }
      }
    }

  public class SkuDetails : Java.Lang.Object
    {
    readonly JsonElement json;

    public SkuDetails (string jsonSkuDetails)
      {
      using (JsonDocument document = JsonDocument.Parse(jsonSkuDetails))
        json = document.RootElement.Clone();
      }

    public string Sku { get { return json.GetProperty("productId").GetString(); } }
    }

  public class SkuDetailsParams
    {
    SkuDetailsParams ()
      {
      }

    internal IList<string> Skus { get; private set; }
    internal string SkuType { get; private set; }

    public static Builder NewBuilder ()
      {
      return new Builder();
      }

    public class Builder
      {
      readonly SkuDetailsParams built = new SkuDetailsParams();

      public Builder SetSkusList (IList<string> skusList)
        {
        built.Skus = new List<string>(skusList);
        return this;
        }

      public Builder SetType (string type)
        {
        built.SkuType = type;
        return this;
        }

      public SkuDetailsParams Build ()
        {
        return built;
        }
      }
    }

  public class BillingFlowParams
    {
    BillingFlowParams ()
      {
      }

    internal SkuDetails SkuDetails { get; private set; }

    public static Builder NewBuilder ()
      {
      return new Builder();
      }

    public class Builder
      {
      readonly BillingFlowParams built = new BillingFlowParams();

      public Builder SetSkuDetails (SkuDetails skuDetails)
        {
        built.SkuDetails = skuDetails;
        return this;
        }

      public BillingFlowParams Build ()
        {
        return built;
        }
      }
    }

  public class ConsumeParams
    {
    ConsumeParams ()
      {
      }

    internal string PurchaseToken { get; private set; }

    public static Builder NewBuilder ()
      {
      return new Builder();
      }

    public class Builder
      {
      readonly ConsumeParams built = new ConsumeParams();

      public Builder SetPurchaseToken (string purchaseToken)
        {
        built.PurchaseToken = purchaseToken;
        return this;
        }

      public ConsumeParams Build ()
        {
        return built;
        }
      }
    }

  public class AcknowledgePurchaseParams
    {
    AcknowledgePurchaseParams ()
      {
      }

    internal string PurchaseToken { get; private set; }

    public static Builder NewBuilder ()
      {
      return new Builder();
      }

    public class Builder
      {
      readonly AcknowledgePurchaseParams built = new AcknowledgePurchaseParams();

      public Builder SetPurchaseToken (string purchaseToken)
        {
        built.PurchaseToken = purchaseToken;
        return this;
        }

      public AcknowledgePurchaseParams Build ()
        {
        return built;
        }
      }
    }

  public interface IPurchasesUpdatedListener
    {
    void OnPurchasesUpdated (BillingResult billingResult, IList<Purchase> purchases);
    }

  public interface IBillingClientStateListener
    {
    void OnBillingSetupFinished (BillingResult billingResult);
    }

  public interface ISkuDetailsResponseListener
    {
    void OnSkuDetailsResponse (BillingResult billingResult, IList<SkuDetails> skuDetailsList);
    }

  public interface IConsumeResponseListener
    {
    void OnConsumeResponse (BillingResult billingResult, string purchaseToken);
    }

  public interface IAcknowledgePurchaseResponseListener
    {
    void OnAcknowledgePurchaseResponse (BillingResult billingResult);
    }

  public class BillingClient : Java.Lang.Object
    {
    enum ClientState { Disconnected, Connecting, Connected, Closed }

    readonly IPurchasesUpdatedListener purchasesUpdatedListener;
    ClientState state = ClientState.Disconnected;

    BillingClient (IPurchasesUpdatedListener listener)
      {
      purchasesUpdatedListener = listener;
      }

    public static class SkuType
      {
      public const string Inapp = "inapp";
      public const string Subs = "subs";
      }

    public static Builder NewBuilder (Context context)
      {
      return new Builder(context);
      }

    public class Builder
      {
      IPurchasesUpdatedListener listener;
      bool pendingPurchases;

      internal Builder (Context context)
        {
        if (context == null)
          throw new ArgumentException("Please provide a valid Context.");
        }

      public Builder SetListener (IPurchasesUpdatedListener listener)
        {
        this.listener = listener;
        return this;
        }

      public Builder EnablePendingPurchases ()
        {
        pendingPurchases = true;
        return this;
        }

      public BillingClient Build ()
        {
        if (listener == null)
          throw new ArgumentException("Please provide a valid listener for purchases updates.");
        if (!pendingPurchases)
          throw new ArgumentException("Support for pending purchases must be enabled. Enable this by calling 'enablePendingPurchases()' on BillingClientBuilder.");
        return new BillingClient(listener);
        }
      }

    static BillingResult Result (BillingResponseCode code, string message = "")
      {
      return new BillingResult(code, message);
      }

    static readonly BillingResult NotConnected = Result(BillingResponseCode.ServiceDisconnected, "Service not connected.");

    public void StartConnection (IBillingClientStateListener listener)
      {
      if (state == ClientState.Connected)
        {
        Phone.Post(() => listener.OnBillingSetupFinished(Result(BillingResponseCode.Ok)));
        return;
        }
      if (state == ClientState.Closed)
        {
        Phone.Post(() => listener.OnBillingSetupFinished(Result(BillingResponseCode.DeveloperError, "Client was already closed and can't be reused.")));
        return;
        }
      if (state == ClientState.Connecting)
        {
        Phone.Post(() => listener.OnBillingSetupFinished(Result(BillingResponseCode.DeveloperError, "Client is already in the process of connecting to billing service.")));
        return;
        }
      state = ClientState.Connecting;
      Phone.Post(() =>
        {
        if (state != ClientState.Connecting)
          return;
        if (!Phone.HasStore)
          {
          state = ClientState.Disconnected;
          listener.OnBillingSetupFinished(Result(BillingResponseCode.BillingUnavailable, "Billing service unavailable on device."));
          return;
          }
        state = ClientState.Connected;
        listener.OnBillingSetupFinished(Result(BillingResponseCode.Ok));
        });
      }

    public void EndConnection ()
      {
      state = ClientState.Closed;
      }

    public Purchase.PurchasesResult QueryPurchases (string skuType)
      {
      if (state != ClientState.Connected)
        return new Purchase.PurchasesResult(NotConnected, null);
      if (string.IsNullOrEmpty(skuType))
        return new Purchase.PurchasesResult(Result(BillingResponseCode.DeveloperError, "Please provide a valid SKU type."), null);
      // The store holds one-time products only.
      List<Purchase> purchases = skuType == SkuType.Inapp ? new List<Purchase>(Store.Purchases) : new List<Purchase>();
      return new Purchase.PurchasesResult(Result(BillingResponseCode.Ok), purchases);
      }

    public void QuerySkuDetails (SkuDetailsParams skuDetailsParams, ISkuDetailsResponseListener listener)
      {
      if (state != ClientState.Connected)
        {
        Phone.Post(() => listener.OnSkuDetailsResponse(NotConnected, null));
        return;
        }
      List<SkuDetails> details = new List<SkuDetails>();
      // Every requested SKU gets details here, whether or not the product exists, and each carries
      // only productId and the requested type in its JSON. The Play Billing library instead
      // returns details only for products Google Play knows, filled with the store's own fields
      // such as price and title.
      foreach (string sku in skuDetailsParams.Skus)
        details.Add(new SkuDetails(JsonSerializer.Serialize(new Dictionary<string, string> { { "productId", sku }, { "type", skuDetailsParams.SkuType } })));
      Phone.Post(() => listener.OnSkuDetailsResponse(Result(BillingResponseCode.Ok), details));
      }

    // The purchase screen opens and the user leaves it: the store never sells.
    public BillingResult LaunchBillingFlow (Activity activity, BillingFlowParams billingFlowParams)
      {
      if (state != ClientState.Connected)
        return NotConnected;
      Phone.Print("[store] purchase screen for " + billingFlowParams.SkuDetails.Sku + ": cancelled");
      Phone.Post(() => purchasesUpdatedListener.OnPurchasesUpdated(Result(BillingResponseCode.UserCanceled), null));
      return Result(BillingResponseCode.Ok);
      }

    public void AcknowledgePurchase (AcknowledgePurchaseParams acknowledgePurchaseParams, IAcknowledgePurchaseResponseListener listener)
      {
      if (state != ClientState.Connected)
        {
        Phone.Post(() => listener.OnAcknowledgePurchaseResponse(NotConnected));
        return;
        }
      Purchase purchase = Store.Purchases.Find(p => p.PurchaseToken == acknowledgePurchaseParams.PurchaseToken);
      purchase?.Acknowledge();
      BillingResult result = purchase != null ? Result(BillingResponseCode.Ok) : Result(BillingResponseCode.ItemNotOwned, "Purchase not found.");
      Phone.Post(() => listener.OnAcknowledgePurchaseResponse(result));
      }

    public void Consume (ConsumeParams consumeParams, IConsumeResponseListener listener)
      {
      string token = consumeParams.PurchaseToken;
      if (state != ClientState.Connected)
        {
        Phone.Post(() => listener.OnConsumeResponse(NotConnected, token));
        return;
        }
      int removed = Store.Purchases.RemoveAll(p => p.PurchaseToken == token);
      BillingResult result = removed > 0 ? Result(BillingResponseCode.Ok) : Result(BillingResponseCode.ItemNotOwned, "Purchase not found.");
      Phone.Post(() => listener.OnConsumeResponse(result, token));
      }
    }
  }
