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
        string transactionID { get; }
        string productID { get; }
        DateTime purchaseDate { get; }
    }

    public class IAPSecurityException : Exception
    {
        public IAPSecurityException()
        {
        }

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
                new StandInPurchaseReceipt(StandInStore.TransactionIdOf(unityIAPReceipt), productId, DateTime.UtcNow)
            };
        }
    }

    internal class StandInPurchaseReceipt : IPurchaseReceipt
    {
        public StandInPurchaseReceipt(string transactionId, string productId, DateTime purchaseDate)
        {
            transactionID = transactionId;
            productID = productId;
            this.purchaseDate = purchaseDate;
        }

        public string transactionID { get; private set; }
        public string productID { get; private set; }
        public DateTime purchaseDate { get; private set; }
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
