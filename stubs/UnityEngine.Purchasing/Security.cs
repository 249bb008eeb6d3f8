// Stand-in for the Unity IAP receipt validation (UnityEngine.Purchasing.Security): a receipt
// validates only when this stand-in paid it; any other receipt throws IAPSecurityException.
// GooglePlayTangle and AppleTangle replace the classes Unity's obfuscator generates from the
// store keys, and return empty data.
using System;
using UnityEngine.Purchasing;

namespace UnityEngine.Purchasing.Security
{
    public interface IPurchaseReceipt
    {
        string productID { get; }
    }

    public class IAPSecurityException : Exception
    {
        public IAPSecurityException(string message) : base(message)
        {
        }
    }

    public class CrossPlatformValidator
    {
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
        {
        }

        /// <summary>
        /// One receipt (with the paid product's id) for a receipt this stand-in paid; throws
        /// IAPSecurityException for any other.
        /// </summary>
        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            string productId = StandInStore.PaidProductId(unityIAPReceipt);
            if (productId == null)
            {
                throw new IAPSecurityException("Receipt was not paid by the store stand-in");
            }
            return new IPurchaseReceipt[]
            {
                new StandInPurchaseReceipt(productId)
            };
        }
    }

    internal class StandInPurchaseReceipt : IPurchaseReceipt
    {
        public StandInPurchaseReceipt(string productId)
        {
            productID = productId;
        }

        public string productID { get; private set; }
    }

    public class GooglePlayTangle
    {
        public static byte[] Data()
        {
            return new byte[0];
        }
    }

    public class AppleTangle
    {
        public static byte[] Data()
        {
            return new byte[0];
        }
    }
}
