/*
 * Converts Play Billing response codes into the app's smaller ErrorCode set, and those codes into
 * messages that can be shown to the user. The conversion is many-to-one, so the original billing
 * code cannot be recovered from the result.
 */
using Android.BillingClient.Api;

namespace InAppBilling
{
    internal class PurchaseErrors
    {
        public ErrorCode ErrorCode { get; }

        /// <summary>
        /// Several billing codes share one app code. ServiceTimeout and ServiceUnavailable both
        /// give NetworkError, FeatureNotSupported and BillingUnavailable both give
        /// PlayStoreAppError, and DeveloperError and ItemNotOwned both give LogicError.
        /// </summary>
        public static ErrorCode ToErrorCode(BillingResponseCode code)
        {
            switch(code)
            {
                case BillingResponseCode.ServiceTimeout:            return ErrorCode.NetworkError;           
                case BillingResponseCode.FeatureNotSupported:       return ErrorCode.PlayStoreAppError;
                case BillingResponseCode.ServiceDisconnected:       return ErrorCode.ServiceDisconnected;
                case BillingResponseCode.Ok:                        return ErrorCode.OK;
                case BillingResponseCode.UserCanceled:              return ErrorCode.UserCancelled;
                case BillingResponseCode.ServiceUnavailable:        return ErrorCode.NetworkError;
                case BillingResponseCode.BillingUnavailable:        return ErrorCode.PlayStoreAppError;
                case BillingResponseCode.ItemUnavailable:           return ErrorCode.ItemUnavailable;
                case BillingResponseCode.DeveloperError:            return ErrorCode.LogicError;
                // The generic Error code, like any code without a case, leaves the switch and
                // becomes UnknownError.
                case BillingResponseCode.Error:                     break;
                case BillingResponseCode.ItemAlreadyOwned:          return ErrorCode.ItemAlreadyOwned;
                case BillingResponseCode.ItemNotOwned:              return ErrorCode.LogicError;
                default:                                            break;
            }

            return ErrorCode.UnknownError;
        }

        /// <summary>
        /// Returns user-facing sentences. Codes without a case, UnknownError included, get the
        /// generic message.
        /// </summary>
        public static string ToString(ErrorCode error)
        {
            switch (error)
            {
                case ErrorCode.OK:                      return "OK.";
                case ErrorCode.ServiceDisconnected:     return "Cannot access Play Store App. Maybe it is being updated? Please try again later.";
                case ErrorCode.PlayStoreAppError:       return "Unable to reach Play Store App on device. Please ensure you have the latest version installed.";
                case ErrorCode.NetworkError:            return "Unable to reach Google Play. Please ensure you have network coverage.";
                case ErrorCode.VerificationError:       return "Purchase failed verification.";
                case ErrorCode.UserCancelled:           return "Request was cancelled by user.";
                case ErrorCode.ItemAlreadyOwned:        return "Item already owned by user.";
                case ErrorCode.ItemUnavailable:         return "Item not available for purchase.";
                case ErrorCode.LogicError:              return "Invalid purchase flow. Please refer to log file.";
                case ErrorCode.ProductUnknown:          return "Product unknown. Unable to proceed.";
                default:                                return "Unknown error occurred. Please refer to log file.";
            }
        }
    }
}
