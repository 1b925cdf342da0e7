/*
 * Checks a purchase's signature. VerifyPurchase verifies the RSA signature (SHA1 with RSA,
 * PKCS#1 v1.5) of the signed data with a base64 X.509 public key. TransformString hands its input
 * back as it is: the key parts in PRBillingClient are not decoded, so no purchase verifies and the
 * app stays on its trial.
 */
using System;
using System.Security.Cryptography;
using System.Text;

using Utils = PlantRecorder.Utils;

namespace InAppBilling
{
    internal class InAppBillingSecurity
    {
        /// <summary>
        /// True only when signature is a valid signature of signedData under the key. Any bad or
        /// missing input gives false.
        /// </summary>
        public static bool VerifyPurchase(string publicKey, string signedData, string signature)
        {
            if (string.IsNullOrEmpty(publicKey) || string.IsNullOrEmpty(signedData) || string.IsNullOrEmpty(signature))
            {
                Utils.LogFile.WriteError("VerifyPurchase: key, data or signature missing.");
                return false;
            }

            try
            {
                using (RSA rsa = RSA.Create())
                {
                    rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(publicKey), out _);
                    return rsa.VerifyData(Encoding.UTF8.GetBytes(signedData), Convert.FromBase64String(signature),
                        HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
                }
            }
            catch (Exception e)
            {
                Utils.LogFile.WriteError("VerifyPurchase: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Hands the string back unchanged; the second argument is not used.
        /// </summary>
        public static string TransformString(string input, int transform)
        {
            return input;
        }
    }
}
