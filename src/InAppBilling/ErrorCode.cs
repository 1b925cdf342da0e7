/*
 * Defines eleven billing result codes numbered 0 to 10, with OK at 0, so OK is the enum's default
 * value.
 */
namespace InAppBilling
{
    public enum ErrorCode
    {
        OK = 0,
        ServiceDisconnected = 1,
        PlayStoreAppError = 2,
        NetworkError = 3,
        VerificationError = 4,
        UserCancelled = 5,
        ItemAlreadyOwned = 6,
        ItemUnavailable = 7,
        LogicError = 8,
        UnknownError = 9,
        ProductUnknown = 10
    }
}
