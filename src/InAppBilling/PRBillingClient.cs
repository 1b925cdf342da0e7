/*
 * Wraps one Play Billing connection for one-time products and reports every outcome back to the
 * PurchaseAdmin given to the constructor. The constructor starts the connection, and serviceState
 * tracks it so that UpdatePurchases can either query purchases or reconnect. A purchase runs in
 * two asynchronous steps. InitiatePurchase asks for the product's details, then
 * SkuDetailsResponseListener launches the store's purchase screen and reports through
 * PurchaseInitialised. The store later delivers the result to PurchasesUpdatedListener, which,
 * like UpdatePurchases, uses ProcessPurchases to verify, acknowledge and report each purchase
 * through NewPurchaseReceived. The billing client, context and admin are static, so every instance
 * and listener shares whichever set was constructed last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Android.BillingClient.Api;
using InAppBilling;
using Utils = PlantRecorder.Utils;

namespace InAppBilling
{
    public class PRBillingClient : IDisposable
    {
        enum ServiceState { Uninitialised, Connecting, Connected, Disconnected }

        #region private data
        /// <summary>
        /// Starts as Uninitialised, the enum default. The constructor and UpdatePurchases set it to
        /// Connecting, and only BillingClientStateListener sets it to Connected or Disconnected.
        /// </summary>
        private ServiceState serviceState { get; set; }

        /// <summary>
        /// These are static so the nested listeners, which hold no instance reference, can reach
        /// them. Each new PRBillingClient overwrites all three.
        /// </summary>
        static Context mainActivityContext;
        static BillingClient GoogleBillingClient;

        static PurchaseAdmin purchaseAdministrator;
        #endregion

        internal PRBillingClient(Context context, PurchaseAdmin purchaseAdmin)
        {
            purchaseAdministrator = purchaseAdmin;
            mainActivityContext = context;
            // Enabling pending purchases lets purchases arrive in the Pending state, which
            // ProcessPurchases passes on unverified. The single listener receives the outcome of
            // every billing flow.
            GoogleBillingClient = BillingClient.NewBuilder(context)
                .EnablePendingPurchases().SetListener(new PurchasesUpdatedListener()).Build();

            // The connection completes asynchronously, and OnBillingSetupFinished later moves the
            // state to Connected.
            GoogleBillingClient.StartConnection(new BillingClientStateListener(this));
            serviceState = ServiceState.Connecting;
        }

        public void Dispose()
        {
            // Only ends a connection that was started and not reported lost. The state then
            // becomes Disconnected, so a second Dispose does nothing.
            if (this.serviceState == ServiceState.Connected || this.serviceState == ServiceState.Connecting)
            {
                GoogleBillingClient.EndConnection();
                this.serviceState = ServiceState.Disconnected;
            }
        }


        #region Update Purchases
        /// <summary>
        /// Queries the store's current purchases of the given type and feeds them to
        /// ProcessPurchases. OK means either that they were processed or that the connection is
        /// still being set up and nothing was queried. Any other response code is converted through
        /// PurchaseErrors.ToErrorCode; for example, ServiceTimeout gives NetworkError.
        /// </summary>
        public ErrorCode UpdatePurchases(string skuType)
        {
            switch (this.serviceState)
            {
                case ServiceState.Connected:
                {
                    var purchResult = GoogleBillingClient.QueryPurchases(skuType);

                    if (purchResult.BillingResult.ResponseCode == BillingResponseCode.Ok)
                    {
                        // An OK result with a null list has nothing to process and still counts as
                        // OK.
                        if (purchResult.PurchasesList != null)
                        {
                            ProcessPurchases(purchResult.PurchasesList);
                        }
                        return ErrorCode.OK;
                    }
                    else
                    {
                        return PurchaseErrors.ToErrorCode(purchResult.BillingResult.ResponseCode);
                    }
                }

                case ServiceState.Connecting:
                {
                    // Nothing is queried while connecting, yet OK lets PurchaseAdmin mark its
                    // Uninitialised products as NotPurchased.
                    return ErrorCode.OK;
                }

                case ServiceState.Uninitialised:
                case ServiceState.Disconnected:
                {
                    // Restarts the connection. The caller gets ServiceDisconnected now and must
                    // call again once the connection is up.
                    GoogleBillingClient.StartConnection(new BillingClientStateListener(this));
                    serviceState = ServiceState.Connecting;
                    return ErrorCode.ServiceDisconnected;
                }

                default:
                {
                    // Reached only if serviceState holds a value outside the four enum members.
                    Utils.LogFile.WriteError("UpdatePurchases: Unexpected connection state.");
                    return ErrorCode.LogicError;
                }
            }
        }

        // Source: https://stackoverflow.com/questions/58635156/how-to-consume-consumables-with-the-google-play-billing-library-2-0-0

        public ErrorCode ConsumeProduct(string productId)
        {
            // Reads one-time purchases directly, whatever serviceState says, and consumes the
            // first Purchased entry whose Sku matches productId. OK means only that the consume
            // request was sent, because its outcome reaches ConsumeResponseListener, which just
            // logs it. If no entry matches, the loop ends and UnknownError is returned. An OK
            // result with a null list gives LogicError.
            var purchResult = GoogleBillingClient.QueryPurchases(BillingClient.SkuType.Inapp);

            if (purchResult.BillingResult.ResponseCode == BillingResponseCode.Ok)
            {
                if (purchResult.PurchasesList != null)
                {
                    foreach (var purchase in purchResult.PurchasesList)
                    {
                        // Pending purchases are skipped, so only completed ones are consumed.
                        if (purchase.Sku == productId && purchase.PurchaseState == PurchaseState.Purchased)
                        {
                            var consumeParams = ConsumeParams.NewBuilder().SetPurchaseToken(purchase.PurchaseToken).Build();
                            GoogleBillingClient.Consume(consumeParams, new ConsumeResponseListener());
                            return ErrorCode.OK;
                        }
                    }
                }
                else
                {
                    return ErrorCode.LogicError;
                }
            }
            else
            {
                return PurchaseErrors.ToErrorCode(purchResult.BillingResult.ResponseCode);
            }

            return ErrorCode.UnknownError;
        }

        /// <summary>
        /// A failed consume is only logged, because the caller has already been told OK.
        /// </summary>
        private class ConsumeResponseListener : Java.Lang.Object, IConsumeResponseListener
        {
            public void OnConsumeResponse(BillingResult billingResult, string outToken)
            {
                if (billingResult.ResponseCode != BillingResponseCode.Ok)
                {
                    Utils.LogFile.WriteError("Unable to consume product");
                }
            }
        }
        #endregion

        #region purchase
        /// <summary>
        /// Only requests the details of the single one-time product and always returns true. The
        /// real outcome arrives later through SkuDetailsResponseListener, StartBillingFlow and
        /// PurchaseAdmin.PurchaseInitialised.
        /// </summary>
        public bool InitiatePurchase(string productId)
        {
            var productList = new List<string>();
            productList.Add(productId);

            var paramsBuilder = SkuDetailsParams.NewBuilder();
            paramsBuilder.SetSkusList(productList).SetType(BillingClient.SkuType.Inapp);
            GoogleBillingClient.QuerySkuDetails(paramsBuilder.Build(), new SkuDetailsResponseListener());

            return true;
        }

        // source: https://www.androidauthority.com/how-to-add-subscriptions-in-android-app-4176077/
        // Check here for details of purchase flow https://developer.android.com/google/play/billing/integrate#flow
        static ErrorCode StartBillingFlow(SkuDetails productDetails)
        {
            // Opens the store's purchase screen for the product. The returned code says only
            // whether the screen launched; the purchase itself arrives in
            // PurchasesUpdatedListener.
            var billParams = BillingFlowParams.NewBuilder().SetSkuDetails(productDetails).Build();          // SetOldSku(oldProductId) allows for replacement of a product
            // The context given to the constructor serves as the activity that hosts the purchase
            // screen.
            var result = GoogleBillingClient.LaunchBillingFlow(mainActivityContext as Activity, billParams);

            // Failures are logged here and still converted, so OK becomes ErrorCode.OK and, for
            // example, UserCanceled becomes UserCancelled.
            if (result.ResponseCode != BillingResponseCode.Ok)
            {
                logBillingError(result.ResponseCode);
            }

            return PurchaseErrors.ToErrorCode(result.ResponseCode);
        }
        #endregion

        #region Process purchases
        /// <summary>
        /// Reports every purchase to PurchaseAdmin.NewPurchaseReceived. The last argument is true
        /// only when this call has just requested an acknowledgement, so it marks a newly completed
        /// purchase that the user should hear about.
        /// </summary>
        static void ProcessPurchases(IList<Purchase> purchases)
        {
            foreach (var purchase in purchases)
            {
                if (purchase.PurchaseState == PurchaseState.Purchased)
                {
                    // Verify the purchase. If verification is succesful acknowledge it if that has not been done yet, if not pass it on
                    // with a verification error.

                    if (VerifyPurchase(purchase.OriginalJson, purchase.Signature, purchase.Sku))
                    {
                        // Acknowledgement is requested only once. Purchases read again later, for
                        // example by UpdatePurchases, are already acknowledged and report false.
                        if (!purchase.IsAcknowledged)
                        {
                            var acknowledgePurchaseParams = AcknowledgePurchaseParams.NewBuilder().SetPurchaseToken(purchase.PurchaseToken).Build();
                            GoogleBillingClient.AcknowledgePurchase(acknowledgePurchaseParams, new AcknowledgePurchaseResponseListener());
                            // Reported straight away, without waiting for the acknowledgement
                            // result, which AcknowledgePurchaseResponseListener only logs.
                            purchaseAdministrator.NewPurchaseReceived(purchase.Sku, purchase.PurchaseState, ErrorCode.OK, true);
                        }
                        else
                        {
                            purchaseAdministrator.NewPurchaseReceived(purchase.Sku, purchase.PurchaseState, ErrorCode.OK, false);
                        }
                    }
                    else
                    {
                        // This error code makes PurchaseAdmin consume the purchase and return the
                        // product to NotPurchased.
                        purchaseAdministrator.NewPurchaseReceived(purchase.Sku, purchase.PurchaseState, ErrorCode.VerificationError, false);
                    }
                }
                else
                {
                    // Pending and unspecified purchases are passed on unverified, with OK, so
                    // PurchaseAdmin can map their state.
                    purchaseAdministrator.NewPurchaseReceived(purchase.Sku, purchase.PurchaseState, ErrorCode.OK, false);
                }
            }
        }
        #endregion

        #region Verify purchases
        // PRKeyA, B and C are parts of the public license key (PRKeyA+PRKeyB+PRKeyC), each transformed by InAppBillingSecurity.TransformString.
        private const string PRKeyA = "OKK@KhCL@eisjikE;u2@CSGDCCMACS:COKK@AeIACSGCiqFp1L@3cPaws;a7cVAPRTriPNV7GmL36Sq[iHuVw1K3;;f:@HvTdoWO@Lp{Q``zO-P3z";
        private const string PRKeyB = "uKWICQreUnpoSS7qVP6suMpV7=`V56K}c|S^^uUBUsUahRS}skbo/=<\\u]QLm=`uN^2FI^J~iRFP4u34^gR]/`bllc`f<c}U1|tLu5w/oh@A3/2f3q0kqOJ5JVTRcQH7@4IE+L";
        private const string PRKeyC = "jGlMLflyjHM1dXLNhsSogC4NUYB`S.6RfwwgQ6krIh*U4H7TMUX`0ikRYvb.Jw5Qhg5BiqyK[HqtV2VD[N[VexD3mKh[fp`t@bn*i1fIxNVv8dv[.@E*JvMF3X@tNu*58``rPXe4yPvHE@P@C";
        
        /// <summary>
        /// productId only labels the log entry. An empty signature fails before any key work.
        /// Otherwise the rebuilt key, the signed JSON and the signature go to
        /// InAppBillingSecurity.VerifyPurchase, and its answer decides the purchase.
        /// </summary>
        static bool VerifyPurchase(string signedData, string signature, string productId=null, string transactionId=null)
        {
            if (signature == string.Empty)
            {
                Utils.LogFile.WriteError(productId + ": Signature is empty!");

                return false;
            }

            // Each part is transformed with its own second argument, and the results must be
            // joined in A, B, C order to form the key.
            var A = InAppBillingSecurity.TransformString(PRKeyA, 2);
            var B = InAppBillingSecurity.TransformString(PRKeyB, 4);
            var C = InAppBillingSecurity.TransformString(PRKeyC, 1);
 
            return InAppBillingSecurity.VerifyPurchase( A + B + C, signedData, signature);
        }
        #endregion

        #region Logging
        /// <summary>
        /// Only writes a log line. Response codes without a case, such as Error, fall to the
        /// default message.
        /// </summary>
        private static void logBillingError(BillingResponseCode resultCode)
        {
            switch (resultCode)
            {
                case BillingResponseCode.ServiceTimeout:
                {
                    Utils.LogFile.WriteError("PRBillingClient: Service timed out.");
                    break;
                }

                case BillingResponseCode.FeatureNotSupported:
                {
                    Utils.LogFile.WriteError("PRBillingClient: Requested action not supported by Play Services on device.");
                    break;
                }

                case BillingResponseCode.ServiceDisconnected:
                {
                    Utils.LogFile.WriteError("PRBillingClient: Play Service not connected."); 
                    break;
                }

                case BillingResponseCode.UserCanceled:
                {
                    Utils.LogFile.WriteError("PRBillingClient: Cancelled by user.");
                    break;
                }

                case BillingResponseCode.ServiceUnavailable:
                {
                    Utils.LogFile.WriteError("PRBillingClient: Service unavailable; network issues.");
                    break;
                }

                case BillingResponseCode.BillingUnavailable:
                {
                    Utils.LogFile.WriteError("PRBillingClient: Play Store App uses wrong version of Google Play Billing.");
                    break;
                }

                case BillingResponseCode.ItemUnavailable:
                {
                    Utils.LogFile.WriteError("PRBillingClient: Item not available for purchase.");
                    break;
                }

                case BillingResponseCode.DeveloperError:
                {
                    Utils.LogFile.WriteError("PRBillingClient: Incorrect argument sent to Google Play Billing.");
                    break;
                }

                case BillingResponseCode.ItemAlreadyOwned:
                {
                    Utils.LogFile.WriteError("PRBillingClient: Item already owned by user.");
                    break;
                }

                case BillingResponseCode.ItemNotOwned:
                {
                    Utils.LogFile.WriteError("PRBillingClient: Attempt to consume an item which the user does not own.");
                    break;
                }

                default:
                {
                    Utils.LogFile.WriteError("PRBillingClient: Unknow error.");
                    break;
                }
            }
        }
        #endregion

        #region Listener classes
        /// <summary>
        /// Receives the result of every billing flow and any purchase update the store pushes. A
        /// successful result is processed like UpdatePurchases. Any failure, user cancellation
        /// included, returns products in BeingPurchased to NotPurchased so they can be bought
        /// again, and no error event is raised here.
        /// </summary>
        private class PurchasesUpdatedListener : Java.Lang.Object, IPurchasesUpdatedListener
        {
            public void OnPurchasesUpdated(BillingResult billingResult, IList<Purchase>purchases)
            {
                if (billingResult.ResponseCode == BillingResponseCode.Ok)
                {
                    // An OK result with a null list changes nothing.
                    if (purchases != null)
                    {
                        ProcessPurchases(purchases);
                    }
                }
                else
                { 
                    Utils.LogFile.WriteError("OnPurchasesUpdated(): " + PurchaseErrors.ToString(PurchaseErrors.ToErrorCode(billingResult.ResponseCode)));
                    purchaseAdministrator.ResetBeingPurchased();
                }
            }
        }

        // Overrides OnSkuDetailsResponse() to process the purchase.
        class SkuDetailsResponseListener : Java.Lang.Object, ISkuDetailsResponseListener
        {
            /// <summary>
            /// With an OK response, each returned product gets its own purchase screen, and
            /// PurchaseInitialised reports whether it launched. An OK response with an empty list
            /// gives ToErrorCode(Ok) = OK, so PurchaseInitialised(string.Empty, OK) only resets
            /// BeingPurchased products and raises no error event. A failed response resets them and
            /// raises an error event without a product id.
            /// </summary>
            public void OnSkuDetailsResponse(BillingResult billingResult, IList<SkuDetails> skuDetailsList)
            {
                if (billingResult.ResponseCode == BillingResponseCode.Ok)
                {
                    if (skuDetailsList != null && skuDetailsList.Count > 0)
                    {
                        foreach (SkuDetails skuDetails in skuDetailsList)
                        {
                            var Result = StartBillingFlow(skuDetails);                  // StartBillingFlow returns an outcome detailing whether the initialisation
                            purchaseAdministrator.PurchaseInitialised(skuDetails.Sku, Result);    // succeeded.
                        }
                    }
                    else
                    {
                        var result = PurchaseErrors.ToErrorCode(billingResult.ResponseCode);
                        Utils.LogFile.WriteError("OnSkuDetailsResponse(): no product details received.");
                        purchaseAdministrator.PurchaseInitialised(string.Empty, result);
                    }
                }
                else
                {
                    var result = PurchaseErrors.ToErrorCode(billingResult.ResponseCode);
                    Utils.LogFile.WriteError("OnSkuDetailsResponse(): error returned from Google Play: " + PurchaseErrors.ToString(result));
                    purchaseAdministrator.PurchaseInitialised(string.Empty, result);
                }
            }
        }

        /// <summary>
        /// The only listener that keeps the instance, because serviceState belongs to the instance
        /// and not to the shared static data.
        /// </summary>
        class BillingClientStateListener : Java.Lang.Object, IBillingClientStateListener
        {
            PRBillingClient billingClient;

            internal BillingClientStateListener(PRBillingClient localBillingClient)
            {
                this.billingClient = localBillingClient;
            }

            public void OnBillingSetupFinished(BillingResult billingResult)
            {
                if (billingResult.ResponseCode == BillingResponseCode.Ok)
                {
                    this.billingClient.serviceState = ServiceState.Connected;
                    // PurchaseAdmin then marks Uninitialised products as NotPurchased and raises
                    // its initialisation event with success.
                    purchaseAdministrator.InitialisationComplete(true, ErrorCode.OK);
                }
                else
                {
                    Utils.LogFile.WriteError("PRBillingClient: Unable to complete initialisation.");
                    // PurchaseAdmin still marks Uninitialised products as NotPurchased, but its
                    // event reports failure with the message for the converted code.
                    purchaseAdministrator.InitialisationComplete(false, PurchaseErrors.ToErrorCode(billingResult.ResponseCode));
                }
            }

            public void OnBillingServiceDisconnected()
            {
                // Disconnected makes the next UpdatePurchases call restart the connection.
                this.billingClient.serviceState = ServiceState.Disconnected;
                purchaseAdministrator.InitialisationComplete(false, ErrorCode.ServiceDisconnected);
                
                Utils.LogFile.WriteError("Billing service disconnected.");
            }
        }
        #endregion

        /// <summary>
        /// Only logs failures, because ProcessPurchases has already reported the purchase.
        /// </summary>
        private class AcknowledgePurchaseResponseListener : Java.Lang.Object, IAcknowledgePurchaseResponseListener
        {
            public void OnAcknowledgePurchaseResponse(BillingResult billingResult)
            {
                if (billingResult.ResponseCode != BillingResponseCode.Ok)
                {
                    Utils.LogFile.WriteError("Unable to acknowledge purchase: " + billingResult.DebugMessage);
                }
            }
        }
    }
}
