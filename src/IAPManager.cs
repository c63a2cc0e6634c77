/*
 * Wraps Unity Purchasing as a singleton store listener. Load builds the product catalogue from
 * IAPDatabase and starts initialisation. The store then calls OnInitialized or OnInitializeFailed,
 * and IsInitialised, InitFailed and WaitForInit read the result. Purchase asks the store to buy a
 * product, and the outcome arrives through ProcessPurchase, which checks the receipt and applies
 * the product, or through OnPurchaseFailed. Each outcome, including refusals made directly in
 * Purchase, goes to the single purchaseCallback delegate, and ReportPurchaseError and
 * ReportInitError turn failure reasons into localized popups.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;
using UnityEngine.Purchasing.Security;
using Jet;
using SyraDex;
using Debug = Jet.Debug;

public class IAPManager : Singleton<IAPManager>, IStoreListener
{
    IStoreController storeController;          // The Unity Purchasing system.
    IExtensionProvider storeExtensionProvider; // The store-specific Purchasing subsystems.

    /// <summary>
    /// Set by OnInitializeFailed, together with the reason stored below.
    /// </summary>
    bool initError;
    InitializationFailureReason initFailureReason;

    bool canMakePayments = true;

    /// <summary>
    /// Receives success and a reason from Purchase, OnPurchaseFailed and ProcessPurchase. After a
    /// valid purchase the reason is PurchaseFailureReason.Unknown and carries no meaning.
    /// </summary>
    public UnityAction<bool, PurchaseFailureReason> purchaseCallback;

    /// <summary>
    /// Private, so code outside the class cannot create instances with new.
    /// </summary>
    IAPManager() { }

    public bool IsInitialised()
    {

        // Both objects arrive together in OnInitialized, so this is true only after the store has
        // initialised successfully.
        return storeController != null && storeExtensionProvider != null;
    }

    public bool InitFailed()
    {
        return initError;
    }
    public InitializationFailureReason GetFailureReason()
    {
        return initFailureReason;
    }
    /// <summary>
    /// Coroutine that yields once per frame until the store is ready. If initialisation fails
    /// first, it shows the init-error popup and ends.
    /// </summary>
    public IEnumerator WaitForInit()
    {
        while (!IsInitialised())
        {
            if (InitFailed())
            {
                ReportInitError(GetFailureReason());
                yield break;
            }
            yield return null;
        }
    }

    public void Load()
    {
        // Does nothing once the store is initialised. Products with an empty store ID are left
        // out, the consumable flag chooses the product type, and the store ID also serves as the
        // product's ID.
        if (!IsInitialised())
        {
            var module = StandardPurchasingModule.Instance();

            ConfigurationBuilder builder = ConfigurationBuilder.Instance(module);

            List<IAPData> purchaseData = IAPDatabase.Instance().GetIAPOptions();
            for (int i = 0; i < purchaseData.Count; ++i)
            {
                IAPData productData = purchaseData[i];
                if (!string.IsNullOrEmpty(productData.m_StoreID))
                {
                    builder.AddProduct(productData.m_StoreID, productData.m_Consumable ? ProductType.Consumable : ProductType.NonConsumable);
                }
            }

            // Initialisation finishes later, through OnInitialized or OnInitializeFailed on this
            // object.
            UnityPurchasing.Initialize(this, builder);
        }
    }

    /// <summary>
    /// Returns null when the store is not ready, the ID is unknown, or the product cannot be
    /// bought.
    /// </summary>
    public ProductMetadata GetProductMetadata(string id)
    {
        if (IsInitialised())
        {
            Product product = storeController.products.WithID(id);
            if (product != null && product.availableToPurchase)
            {
                return product.metadata;
            }
        }

        return null;
    }

    public bool IsProductAvailable(string id)
    {
        if (IsInitialised())
        {
            Product product = storeController.products.WithID(id);
            return product != null && product.availableToPurchase;
        }
        return false;
    }
    public void Purchase(string id)
    {
        // Refusals are reported at once: ProductUnavailable for a missing or unavailable product,
        // Unknown when the store is not initialised. A started purchase ends in ProcessPurchase or
        // OnPurchaseFailed.
        if (IsInitialised())
        {
            Product product = storeController.products.WithID(id);
            if (product != null && product.availableToPurchase)
            {
                storeController.InitiatePurchase(product);
            }
            else
            {
                if (purchaseCallback != null)
                    purchaseCallback(false, PurchaseFailureReason.ProductUnavailable);
            }
        }
        else
        {
            if (purchaseCallback != null)
                purchaseCallback(false, PurchaseFailureReason.Unknown);
        }
    }

    public void Restore(System.Action<bool> callback)
    {
        // Restores through the Apple store extension; the callback receives the store's result,
        // and failures are also logged.
        storeExtensionProvider.GetExtension<IAppleExtensions>().RestoreTransactions((bool result) =>
        {
            if (!result)
            {
                Debug.LogError("Restore Transactions failed");
            }

            if (callback != null)
            {
                callback(result);
            }
        });
    }

    //
    // --- IStoreListener
    //

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        storeController = controller;
        storeExtensionProvider = extensions;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.LogError("OnInitializeFailed InitializationFailureReason:" + error);
        initError = true;
        initFailureReason = error;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        Debug.LogError(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));

        if (purchaseCallback != null)
            purchaseCallback(false, failureReason);
    }

    /// <summary>
    /// A receipt is accepted only if one of its entries matches the product's store ID and one
    /// matches the transaction ID. A mismatch is thrown as IAPSecurityException, so it takes the
    /// same path as a receipt the validator rejects. Only a valid purchase applies the product, by
    /// its game ID. Either way the callback is told and Complete is returned, so the store treats
    /// the transaction as finished.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        bool isValid = true;
        PurchaseFailureReason purchaseFailureReason = PurchaseFailureReason.Unknown;
        // The validator checks receipt signatures against the Google Play and Apple data and this
        // app's identifier.
        var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);

        try
        {
            IPurchaseReceipt[] result = validator.Validate(e.purchasedProduct.receipt);
            Debug.Log("Receipt is valid. Contents:");
            bool verifedProduct = false;
            bool verifyTransactionId = false;
            foreach (IPurchaseReceipt productReceipt in result)
            {
                Debug.Log(productReceipt.productID);
                Debug.Log(productReceipt.purchaseDate);
                Debug.Log(productReceipt.transactionID);
                if (productReceipt.productID == e.purchasedProduct.definition.storeSpecificId)
                {
                    verifedProduct = true;
                }
                if (productReceipt.transactionID == e.purchasedProduct.transactionID)
                {
                    verifyTransactionId = true;
                }
            }
            if (!verifedProduct || !verifyTransactionId)
            {
                throw new IAPSecurityException();
            }
        }
        catch (IAPSecurityException)
        {
            Debug.Log("Invalid receipt, not unlocking content");
            isValid = false;
            purchaseFailureReason = PurchaseFailureReason.SignatureInvalid;
        }

        if (isValid)
        {
            IAPDatabase.Instance().ApplyProduct(e.purchasedProduct.definition.id);
        }

        if (purchaseCallback != null)
            purchaseCallback(isValid, purchaseFailureReason);

        return PurchaseProcessingResult.Complete;
    }

    public void AskToBuy(Product product)
    {
        // Only logs the product's ID.
        Debug.Log("Asking to buy?: " + product.definition.id);
    }

    public static void ReportPurchaseError(PurchaseFailureReason reason)
    {

        // Maps the failure reason to a dictionary phrase key, and reasons without a case fall back
        // to IAPErrorUnknown. The popup has one OK option with no action and is queued rather than
        // shown at once.
        MenuLayerGenericPopup.PopupData popup = new MenuLayerGenericPopup.PopupData();
        popup.m_Title = DictionaryManager.GetPhraseFromDefultDictionary("PurchaseErrorTitle");
        string phrase = "IAPErrorUnknown";
        switch (reason)
        {
            case PurchaseFailureReason.PurchasingUnavailable:
                phrase = "PurchaseErrorPurchasingUnavailable";
                break;
            case PurchaseFailureReason.ProductUnavailable:
                phrase = "PurchaseErrorProductUnavailable";
                break;
            case PurchaseFailureReason.PaymentDeclined:
                phrase = "PurchaseErrorPaymentDeclined";
                break;
            case PurchaseFailureReason.SignatureInvalid:
                phrase = "PurchaseErrorSignatureInvalid";
                break;
            case PurchaseFailureReason.ExistingPurchasePending:
                phrase = "PurchaseErrorExistingPurchasePending";
                break;
            case PurchaseFailureReason.UserCancelled:
                phrase = "PurchaseErrorUserCancelled";
                break;
        }
        popup.m_Message = DictionaryManager.GetPhraseFromDefultDictionary(phrase);
        popup.AddOption("OK", null, "SVG/PNG/Lozenge_Button.png");

        GenericPopup.QueuePopup(popup);
    }

    public static void ReportInitError(InitializationFailureReason reason)
    {
        // Follows the same pattern as ReportPurchaseError for initialisation failures; WaitForInit
        // calls it when init fails.
        MenuLayerGenericPopup.PopupData popup = new MenuLayerGenericPopup.PopupData();
        popup.m_Title = DictionaryManager.GetPhraseFromDefultDictionary("IAPErrorTitle");
        string phrase = "IAPErrorUnknown";
        switch (reason)
        {
            case InitializationFailureReason.AppNotKnown:
                phrase = "IAPErrorAppNotKnown";
                break;
            case InitializationFailureReason.NoProductsAvailable:
                phrase = "IAPErrorNoProductsAvailable";
                break;
            case InitializationFailureReason.PurchasingUnavailable:
                phrase = "IAPErrorPurchasingUnavailable";
                break;
        }
        popup.m_Message = DictionaryManager.GetPhraseFromDefultDictionary(phrase);
        popup.AddOption("OK", null, "SVG/PNG/Lozenge_Button.png");

        GenericPopup.QueuePopup(popup);
    }
}
