/*
 * Holds the app's list of one-time products with their purchase states, owns the PRBillingClient
 * and turns its callbacks into three events. The expected order is AddProduct for each product,
 * then StartBillingClient, then UpdatePurchases, PurchaseProduct or ConsumeProduct. Those three
 * dereference billingClient, so calling them before StartBillingClient throws
 * NullReferenceException. PRBillingClient calls back into InitialisationComplete,
 * NewPurchaseReceived, PurchaseInitialised and ResetBeingPurchased. A product moves from
 * Uninitialised to NotPurchased, then to BeingPurchased, then to Pending or Purchased. It returns
 * to NotPurchased on failure, cancellation, failed verification or consumption.
 */
using System;
using System.Collections.Generic;

using Android.BillingClient.Api;
using Utils = PlantRecorder.Utils;

namespace InAppBilling
{
    internal class PurchaseAdmin : IDisposable
    {
        /// <summary>
        /// Holds only one-time products. Duplicate ids are not rejected, and every lookup uses the
        /// first match.
        /// </summary>
        private List<OneTimeProduct> productList;
        /// <summary>
        /// Stays null until StartBillingClient runs.
        /// </summary>
        private PRBillingClient billingClient;

        internal PurchaseAdmin()
        {
            productList = new List<OneTimeProduct>();
        }

        public void Dispose()
        {
            if (this.billingClient != null)
            {
                this.billingClient.Dispose();
            }
        }

        /// <summary>
        /// Any previous client is disposed first, so its connection ends before the new one starts.
        /// Because PRBillingClient keeps its billing client statically, the new one also replaces
        /// the shared one.
        /// </summary>
        public void StartBillingClient(Android.Content.Context context)
        {
            if (this.billingClient != null)
            {
                this.billingClient.Dispose();
            }

            this.billingClient = new PRBillingClient(context, this);
        }

        //EVENTS
        #region Product State Changed Event
        public event EventHandler<ProductStateChangedEventArgs> ProductStateChangedEvent;

        protected virtual void OnProductStateChanged(ProductStateChangedEventArgs e)
        {
            // The handler is copied to a local first, so a handler removed on another thread
            // between the null check and the call cannot cause a null dereference. The other two
            // raisers follow the same pattern.
            EventHandler<ProductStateChangedEventArgs> localEvent = ProductStateChangedEvent;
            localEvent?.Invoke(this, e);
        }
        #endregion

        #region Initialisation Complete Event
        public event EventHandler<BillingInitCompleteEventArgs> InitialisationCompleteEvent;

        protected virtual void OnBillingInitComplete(BillingInitCompleteEventArgs e)
        {
            EventHandler<BillingInitCompleteEventArgs> localEvent = InitialisationCompleteEvent;
            localEvent?.Invoke(this, e);
        }
        #endregion

        #region Purchase Error Event
        public event EventHandler<PurchaseErrorEventArgs> PurchaseErrorEvent;

        protected virtual void OnPurchaseError(PurchaseErrorEventArgs e)
        {
            EventHandler<PurchaseErrorEventArgs> localEvent = PurchaseErrorEvent;
            localEvent?.Invoke(this, e);
        }
        #endregion

        //METHODS
        #region InitialisationComplete()
        public void InitialisationComplete(bool success, ErrorCode error)
        {
            // Runs on both success and failure, disconnection included. Every Uninitialised
            // product becomes NotPurchased, so PurchaseProduct accepts it afterwards. No
            // ProductStateChangedEvent is raised for these changes.
            foreach (OneTimeProduct product in productList)
            {
                if (product.State == OneTimeProduct.ProductState.Uninitialised)
                {
                    product.State = OneTimeProduct.ProductState.NotPurchased;
                }
            }

            // The event carries text rather than a code; ErrorCode.OK, for example, becomes "OK.".
            BillingInitCompleteEventArgs eventArgs = new BillingInitCompleteEventArgs(success, PurchaseErrors.ToString(error));
            OnBillingInitComplete(eventArgs);
        }
        #endregion

        #region Update product list
        /// <summary>
        /// Only one-time products are added, starting as Uninitialised. Subscriptions and unknown
        /// types are ignored without any log entry.
        /// </summary>
        public void AddProduct(string productId, string productType)
        {
            switch (productType)
            {
                case BillingClient.SkuType.Inapp:
                {
                    var Product = new OneTimeProduct(productId, productType);
                    productList.Add(Product);
                    break;
                }
                
                case BillingClient.SkuType.Subs:
                {
                    break;
                }

                default:
                {
                    break;
                }
            }
        }
        #endregion

        #region Update Purchases
        public ErrorCode UpdatePurchases(string skuType)
        {
            // The client processes the store's purchases first, which may raise events through
            // NewPurchaseReceived. Only afterwards do the remaining Uninitialised products become
            // NotPurchased. On ServiceDisconnected nothing changes, and the call has to be
            // repeated once reconnected.
            var errorCode = this.billingClient.UpdatePurchases(skuType);

            if (errorCode == ErrorCode.OK)
            {
                foreach (OneTimeProduct product in this.productList)
                {
                    if (product.State == OneTimeProduct.ProductState.Uninitialised)
                    {
                        product.State = OneTimeProduct.ProductState.NotPurchased;
                    }
                }
             }

            return errorCode;
        }
        #endregion

        #region Get Product State
        public OneTimeProduct.ProductState GetProductState(string productId)
        {
            // An unknown id returns Uninitialised, which cannot be told apart from a product that
            // is not ready yet.
            OneTimeProduct product = productList.Find(prod => prod.ProductId == productId);
            if (product != null)
            {
                return product.State;
            }

            return OneTimeProduct.ProductState.Uninitialised;
        }
        #endregion

        #region Purchase product
        // Triggers the purchasing of the selected product if it is in the "not purchased" state; otherwise an error code is returned.

        public ErrorCode PurchaseProduct(string productId)
        {
            // Only a NotPurchased product starts a purchase; every other state returns an error
            // code without calling billing.
            OneTimeProduct product = productList.Find(prod => prod.ProductId == productId);

            if (product != null)
            {
                switch(product.State)
                {
                    case OneTimeProduct.ProductState.NotPurchased:
                    {
                        // Set before the request, so a repeated call returns LogicError.
                        // ResetBeingPurchased undoes it if the flow fails, and NewPurchaseReceived
                        // replaces it when a result arrives.
                        product.State = OneTimeProduct.ProductState.BeingPurchased;
                        
                        // The returned bool is ignored. OK here means the request was sent, not
                        // that the product was bought.
                        this.billingClient.InitiatePurchase(product.ProductId);
                        return ErrorCode.OK;
                    }

                    case OneTimeProduct.ProductState.Purchased:
                    {
                        Utils.LogFile.WriteError("PurchaseProduct: Item has already been purchased.");
                        return ErrorCode.ItemAlreadyOwned;
                    }

                    case OneTimeProduct.ProductState.BeingPurchased:
                    {
                        Utils.LogFile.WriteError("PurchaseProduct: Product already being purchased.");
                        return ErrorCode.LogicError;
                    }

                    case OneTimeProduct.ProductState.Pending:
                    {
                        Utils.LogFile.WriteError("PurchaseProduct: Product purchase pending.");
                        return ErrorCode.LogicError;
                    }

                    case OneTimeProduct.ProductState.Uninitialised:
                    {
                        Utils.LogFile.WriteError("PurchaseProduct: Product state uninitialised. Cannot purchase.");
                        return ErrorCode.LogicError;
                    }

                    default:
                    {
                        Utils.LogFile.WriteError("PurchaseProduct: Undefined product state. Cannot purchase.");                        
                        return ErrorCode.LogicError;
                    }
                }
            }

            Utils.LogFile.WriteError("PurchaseProduct: Unable to find product " + productId + " in list of available products.");
            return ErrorCode.LogicError;
        }
        #endregion

        #region Consume product
        // Consumes a product - i.e. allows it to be repurchased.

        public ErrorCode ConsumeProduct(string productId)
        {
            // An unknown id returns ProductUnknown. When the client reports OK, which means only
            // that the consume request was sent, the state becomes NotPurchased at once and an
            // event is raised with InformUser false. Any other code leaves the state unchanged and
            // is returned as it is.
            OneTimeProduct consumable = productList.Find(prod => prod.ProductId == productId);

            if (consumable != null)
            {
                var PurchaseResult = this.billingClient.ConsumeProduct(consumable.ProductId);

                if (PurchaseResult == ErrorCode.OK)
                {
                    consumable.State = OneTimeProduct.ProductState.NotPurchased;
                    ProductStateChangedEventArgs eventArgs = new ProductStateChangedEventArgs(consumable.ProductId, consumable.State, false);
                    OnProductStateChanged(eventArgs);
                }
                
                return PurchaseResult;
            }

            Utils.LogFile.WriteError("Product " + productId + " is not in app list of available products.");
            return ErrorCode.ProductUnknown;
        }
        #endregion

        #region New Product Status
        public void NewPurchaseReceived(string productId, Android.BillingClient.Api.PurchaseState purchaseState, ErrorCode status, bool acknowledge)
        {
            // On OK, the store's purchase state is mapped onto the product and an event is raised
            // only if the state changed. For example, an already Purchased product read again by
            // UpdatePurchases raises nothing. On an error, the product goes back to NotPurchased
            // and an error event is raised.
            var Product = productList.Find(prod => prod.ProductId == productId);

            if (status == ErrorCode.OK)
            {
                if (Product != null)
                {
                    var oldState = Product.State;

                    // Unspecified and unrecognised store states both map to NotPurchased, so the
                    // product can be bought again.
                    switch (purchaseState)
                    {
                        case Android.BillingClient.Api.PurchaseState.Pending:
                        {
                            Product.State = OneTimeProduct.ProductState.Pending;
                            break;
                        }
                    
                        case Android.BillingClient.Api.PurchaseState.Purchased:
                        {      
                            Product.State = OneTimeProduct.ProductState.Purchased;
                            break;
                        }

                        case Android.BillingClient.Api.PurchaseState.Unspecified:
                        {
                            Product.State = OneTimeProduct.ProductState.NotPurchased;
                            break;
                        }

                        default:
                        {
                            Utils.LogFile.WriteError("NewPurchaseReceived(): undefined purchase state.");
                            Product.State = OneTimeProduct.ProductState.NotPurchased;
                            break;
                        }
                    }

                    if (Product.State != oldState)                                  // No need to update UI if there is no change in the state of the product.
                    {
                        ProductStateChangedEventArgs eventArgs = new ProductStateChangedEventArgs(Product.ProductId, Product.State, acknowledge);
                        OnProductStateChanged(eventArgs);
                    }
                }
                else
                {
                    // Purchases for ids not in the list are only logged.
                    Utils.LogFile.WriteError("NewPurchase(): product does not exist in product list.");
                    return;
                }
            }
            else                                                // propagate the error.
            {
                // On the error path, ids not in the list are ignored without any log entry.
                if (Product != null)
                {
                    if (status == ErrorCode.VerificationError)
                    {
                        // If the consume succeeds, ConsumeProduct already raises a NotPurchased
                        // ProductStateChangedEvent before the error event below.
                        ConsumeProduct(Product.ProductId);
                    }

                    // Set whether or not the consume worked.
                    Product.State = OneTimeProduct.ProductState.NotPurchased;
                    PurchaseErrorEventArgs eventArgs = new PurchaseErrorEventArgs(Product.ProductId, status);
                    OnPurchaseError(eventArgs);
                }
            }
        }
        #endregion

        #region Purchase Initialised
        public void PurchaseInitialised(string productId, ErrorCode purchaseResult)
        {
            // An empty id comes from SkuDetailsResponseListener when it had no product to name.
            // Every BeingPurchased product is then reset, but an error event is raised only if the
            // code is not OK. For example, an empty details list with OK just resets the products.
            if (productId == string.Empty)
            {
                ResetBeingPurchased();
                Utils.LogFile.WriteWarning("PurchaseInitialised: no product id. Resetting all to not purchased.");

                if (purchaseResult != ErrorCode.OK)
                {
                    PurchaseErrorEventArgs eventArgs = new PurchaseErrorEventArgs(string.Empty, purchaseResult);
                    OnPurchaseError(eventArgs);
                }
            }
            else if (purchaseResult == ErrorCode.OK)
            {
                // On success, this only checks that the product is known. The product stays
                // BeingPurchased until NewPurchaseReceived or a failed purchase update changes it.
                OneTimeProduct Product = productList.Find(prod => prod.ProductId == productId);

                if (Product == null)
                {
                    Utils.LogFile.WriteError("ProductDetails: Unable to find product in list of available products");
                    PurchaseErrorEventArgs eventArgs = new PurchaseErrorEventArgs(string.Empty, ErrorCode.ProductUnknown);
                    OnPurchaseError(eventArgs);
                    return;
                }
            }
            else
            {
                // The error event carries an empty id even though productId is known here.
                PurchaseErrorEventArgs eventArgs = new PurchaseErrorEventArgs(string.Empty, purchaseResult);
                OnPurchaseError(eventArgs);
             }
        }
        #endregion

        #region ResetBeingPurchased
        public void ResetBeingPurchased()
        {
            // Only BeingPurchased products change; Pending and Purchased ones are kept. No events
            // are raised.
            foreach (OneTimeProduct product in this.productList)
            {
                if (product.State == OneTimeProduct.ProductState.BeingPurchased)
                {
                    product.State = OneTimeProduct.ProductState.NotPurchased;
                }
            }
        }
        #endregion

        #region ProductStateToString
        private string ProductStateToString(OneTimeProduct.ProductState state)
        {
            // Any value outside the five states gives "Unknown".
            switch (state)
            {
                case OneTimeProduct.ProductState.Uninitialised:
                {
                    return "Uninitialised";
                }
                case OneTimeProduct.ProductState.NotPurchased:
                {
                    return "Not purchased";
                }
                case OneTimeProduct.ProductState.Pending:
                {
                    return "Pending";
                }
                case OneTimeProduct.ProductState.BeingPurchased:
                {
                    return "Being purchased";
                }
                case OneTimeProduct.ProductState.Purchased:
                {
                    return "Purchased";
                }
                default:
                {
                    return "Unknown";
                }
            }
        }
        #endregion
    }
}
