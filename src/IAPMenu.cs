/*
 * Runs the in-app purchase popup. OpenIAP records where the popup was opened from and starts the
 * menu. Init resets the scroll panel and starts Setup, which waits for IAPManager to initialise,
 * subscribes PurchaseResponse and then lists the products. PurchaseProduct remembers the chosen
 * IAPData and shows the wait object until PurchaseResponse hides it and either grants the premium
 * reward or reports the failure. Hide unsubscribes the callback, so each Init and Hide pair adds
 * and removes one subscription.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using Newtonsoft.Json.Linq;
using Jet;
using SyraDex;
using UnityEngine.UI;

public class IAPMenu : MenuScreen
{
    public Text titleLabel;
    public GameObject contentAnchor;
    public ItemScrollPanel scrollPanel;
    public GameObject IAPItem;
    public GameObject restoreButton;
    public GameObject waitObject;

    private static JToken jsonData = null;
    /// <summary>
    /// Set in Awake, and OpenIAP dereferences it, so the menu object must have woken before OpenIAP
    /// is called.
    /// </summary>
    private static IAPMenu instance = null;
    private RectTransform rectTransform;
    private IAPData currentData;
    /// <summary>
    /// Analytics label for where the popup was opened from, defaulting to "wallet".
    /// </summary>
    private string openedFrom;

    #region Unity Functions 
    protected override void Awake()
    {
        base.Awake();
        instance = this;
        rectTransform = GetComponent<RectTransform>();
    }

    #endregion

    public static IAPMenu Instance()
    {
        return instance;
    }

    public static void OpenIAP(string from = "wallet")
    {
        instance.openedFrom = from;
        MenuSystem.Instance().StartMenu("InAppPurchasePopup");
    }

    public override void Init()
    {
        base.Init();
        titleLabel.text = DictionaryManager.GetPhraseFromDefultDictionary("IAPTitle");
        restoreButton.SetActive(false);
        waitObject.SetActive(false);
        scrollPanel.Reset();
        StartCoroutine(Setup());
    }

    private IEnumerator Setup()
    {
        // Check if the purchasing is available
        yield return IAPManager.Instance().WaitForInit();
        IAPManager iap = IAPManager.Instance();
        iap.purchaseCallback += PurchaseResponse;
        RefreshItems();
    }

    protected override void Update()
    {
        base.Update();

        // While the popup is at all visible, the camera controller is told on each frame that
        // menus hold touch.
        if( canvasGroup.alpha > 0 )
        {
            CameraController.GetInstance().SetMenusHasTouch();
        }
    }

    private void RefreshItems()
    {
        List<IAPData> IAPOptions = IAPDatabase.Instance().GetIAPOptions();
        for( int i = 0; i < IAPOptions.Count; i++ )
        {
            string storeID = IAPOptions[i].m_StoreID;
            // Entries without a store ID are always listed. Store products are listed only when
            // IAPManager reports them available.
            if( string.IsNullOrEmpty(storeID) ||
                IAPManager.Instance().IsProductAvailable(storeID) )
            {
                GameObject newIAPItem = Instantiate<GameObject>(IAPItem);
                newIAPItem.SetActive(true);
                IAPOptionItem iapOptionItem = newIAPItem.GetComponent<IAPOptionItem>();
                iapOptionItem.name = IAPOptions[i].m_ID;
                iapOptionItem.Setup(IAPOptions[i].m_ID);
                scrollPanel.AddItem(iapOptionItem);
            }
        }
    }

    public void PurchaseProduct(IAPData data)
    {
        currentData = data;
        waitObject.SetActive(true);
        IAPManager.Instance().Purchase(data.m_StoreID);
    }

    public void PurchaseResponse(bool result, PurchaseFailureReason reason)
    {
        waitObject.SetActive(false);

        if( result == true )
        {
            // Relies on currentData from the PurchaseProduct call that started this purchase.
            Analytics.BoughtPremium(openedFrom, currentData.m_PremiumReward);
            ParticleRewardController.Instance().MettleParticles(currentData.m_PremiumReward);
        }
        else
        {
            IAPManager.ReportPurchaseError(reason);            
        }
    }

    public void Close()
    {
        MenuSystem.Instance().Back();
    }

    public void Restore()
    {
        IAPManager.Instance().Restore(RestoreResponse);
    }

    public void RestoreResponse(bool result)
    {
        MenuLayerGenericPopup.PopupData popup = new MenuLayerGenericPopup.PopupData();
        popup.m_Title = "Restore Purchases";
        popup.m_Message = result ? "Purchases Restored" : "There was a problem restoring purchases";
        // A single OK option with no action, so the popup just closes.
        popup.AddOption("OK", null, "SVG/PNG/Lozenge_Button.png");
        GenericPopup.QueuePopup(popup);

    }

    public override void Show()
    {
        base.Show();
        // Completing any running tween first means a repeated Show scales from the final size
        // rather than from a half-finished one.
        contentAnchor.transform.DOKill(true);
        contentAnchor.transform.DOScale(0, 0.25f).From().SetEase(Ease.OutBack);

        if( CameraController.GetInstance() )
        {
            // Example: a width of 600 with x at -300 gives 300, so Screen.width minus 300 is
            // passed to the camera controller.
            float width = rectTransform.rect.width + rectTransform.rect.x;
            CameraController.GetInstance().SetOpenMenuArea(0, Screen.width - width);
        }
    }

    public override void Hide()
    {
        base.Hide();
        IAPManager iap = IAPManager.Instance();
        iap.purchaseCallback -= PurchaseResponse;
        if( CameraController.GetInstance() )
        {
            CameraController.GetInstance().SetOpenMenuArea(0, 0, false);
        }
    }
}
