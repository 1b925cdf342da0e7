/*
 * Defines the payloads of the three events that PurchaseAdmin raises, each holding read-only
 * values fixed by its constructor.
 */
using System;

using Android.BillingClient.Api;

namespace InAppBilling
{
    public class ProductStateChangedEventArgs : EventArgs
    {
        private string _productId;
        private OneTimeProduct.ProductState _state;
        private bool _informUser;

        /// <summary>
        /// tellUser is true only when ProcessPurchases has just requested an acknowledgement,
        /// meaning a newly completed purchase.
        /// </summary>
        public ProductStateChangedEventArgs (string id, OneTimeProduct.ProductState state, bool tellUser)
        {
            _productId = id;
            _state = state;
            _informUser = tellUser;
        }

        public string Id
        {
            get { return _productId; }
        }

        public OneTimeProduct.ProductState ProductState
        {
            get { return _state; }
        }
        
        public bool InformUser
        {
            get { return _informUser; }
        }
    }

    public class BillingInitCompleteEventArgs : EventArgs
    {
        private bool _completeOK;
        private string _errorMessage;

        /// <summary>
        /// error carries display text from PurchaseErrors.ToString, not an ErrorCode.
        /// </summary>
        public BillingInitCompleteEventArgs (bool success, string error)
        {
            _completeOK = success;
            _errorMessage = error;
        }

        public bool InitOK
        {
            get { return _completeOK; }
        }

        public string InitErrorMsg
        {
            get { return _errorMessage; }
        }
    }

    public class PurchaseErrorEventArgs : EventArgs
    {
        private string _productId;
        private ErrorCode _errorCode;

        /// <summary>
        /// id is empty whenever the failure comes from PurchaseInitialised, because it never names
        /// the product.
        /// </summary>
        public PurchaseErrorEventArgs(string id, ErrorCode error)
        {
            _productId = id;
            _errorCode = error;
        }

        public string Id
        {
            get { return _productId; }
        }

        public ErrorCode ErrorCode
        {
            get { return _errorCode; }
        }
    }
}
