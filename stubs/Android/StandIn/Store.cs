// Stand-in for the Android platform used to run the app off-phone: the Play store's record of this
// user's purchases, which the billing stand-in (Billing.cs) answers from. The stand-in never adds
// one: the store does not sell. Only test code may place a purchase here.
using System.Collections.Generic;
using Android.BillingClient.Api;

namespace StandIn
  {
  public static class Store
    {
    // One-time ("inapp") purchases the store holds; emptied by Phone.Reset.
    public static List<Purchase> Purchases { get { return Phone.Keep<List<Purchase>>("Store.Purchases"); } }
    }
  }
