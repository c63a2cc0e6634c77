// Stand-in for Unity IAP's receipt validation (Unity IAP is not in this build): a validator that refuses every receipt, and key classes that hold no keys.
using System;
using System.Text.Json;

namespace UnityEngine.Purchasing.Security
{
    /// <summary>
    /// Stand-in for the generated Google Play key class: it holds no key.
    /// </summary>
    public class GooglePlayTangle
    {
        public static byte[] Data()
        {
            return new byte[0];
        }
    }

    /// <summary>
    /// Stand-in for the generated Apple root certificate class: it holds no certificate.
    /// </summary>
    public class AppleTangle
    {
        public static byte[] Data()
        {
            return new byte[0];
        }
    }

    public class IAPSecurityException : Exception
    {
        public IAPSecurityException()
        {
        }
    }

    public interface IPurchaseReceipt
    {
        string transactionID { get; }

        string productID { get; }

        DateTime purchaseDate { get; }
    }

    /// <summary>
    /// Checks receipts. With no keys it can verify nothing, so it throws IAPSecurityException for
    /// every receipt, unless a test has set UnityPurchasing.StandInPays; then it reads back the
    /// stand-in store's own receipts.
    /// </summary>
    public class CrossPlatformValidator
    {
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
        {
        }

        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            if (!UnityPurchasing.StandInPays || string.IsNullOrEmpty(unityIAPReceipt))
            {
                throw new IAPSecurityException();
            }
            try
            {
                using (JsonDocument receipt = JsonDocument.Parse(unityIAPReceipt))
                {
                    JsonElement root = receipt.RootElement;
                    if (root.GetProperty("Store").GetString() != "StandIn")
                    {
                        throw new IAPSecurityException();
                    }
                    return new IPurchaseReceipt[]
                    {
                        new StandInReceipt(root.GetProperty("Payload").GetString(), root.GetProperty("TransactionID").GetString())
                    };
                }
            }
            catch (Exception e) when (!(e is IAPSecurityException))
            {
                throw new IAPSecurityException();
            }
        }

        sealed class StandInReceipt : IPurchaseReceipt
        {
            internal StandInReceipt(string productID, string transactionID)
            {
                this.productID = productID;
                this.transactionID = transactionID;
                purchaseDate = DateTime.UtcNow;
            }

            public string transactionID { get; private set; }

            public string productID { get; private set; }

            public DateTime purchaseDate { get; private set; }
        }
    }
}
