/*
 * Describes one product the app sells, with its store id, product type and current purchase state,
 * which PurchaseAdmin updates.
 */
using Android.Runtime;

namespace InAppBilling
{
    /// <summary>
    /// Keeps all members from being removed by the Xamarin linker.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class OneTimeProduct
    {
        private string _type = "";

        internal OneTimeProduct(string id, string type)  // Note: internal constructor prevents app from creating a product.
        {
            ProductId = id;
            ProductType = type;
        }

        public string ProductId   { get; set; }

        public string ProductType
        {
            get
            {
                return _type;
            }

            set
            {
                // Values other than the one-time and subscription types are ignored, so
                // ProductType keeps its previous value, starting with an empty string.
                if ((value == Android.BillingClient.Api.BillingClient.SkuType.Inapp) || (value == Android.BillingClient.Api.BillingClient.SkuType.Subs))
                {
                    _type = value;
                }
            }
        }

        public enum ProductState { Uninitialised, NotPurchased, BeingPurchased, Pending, Purchased}
        /// <summary>
        /// Defaults to Uninitialised, the first enum value, until PurchaseAdmin sets it.
        /// </summary>
        public ProductState State { get; set; }
    }
}
