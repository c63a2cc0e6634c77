/*
 * Sets up and handles one purchasable row in the IAP list. Setup looks up the IAPData by ID, fills
 * the title, badge, price and reward texts, and picks the click type. That type is Real for a
 * store product, Ad when the premium cost is 0, and Mettle otherwise. OnClick then acts on that
 * type with a store purchase through IAPMenu, a rewarded ad, or a spend of premium coins for
 * coins.
 */
using DG.Tweening;
using Jet;
using SyraDex;
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class IAPOptionItem : ScrollMenuItem
{ 
    public enum OptionType
    {
        Ad,
        Mettle,
        Real,
        none
    }
    public Text title;
    public Text amount;
    public Text info;
    public Text priceLabel;
    public Image buttonIcon;
    public Sprite adImage;
    public Sprite mettleImage;
    public GameObject banner;
    public Sprite redBanner;
    public Sprite greenBanner;
    public GameObject buyButton;

    private IAPData option;
    /// <summary>
    /// Shared by every item, so badge banners alternate red, green, red in setup order, and the
    /// pattern carries over between menu openings.
    /// </summary>
    private static bool secondBanner = false;
    private OptionType clickType = OptionType.none;

    public override void Refresh(int index)
    {
        this.index = index;
    }

    public void Setup(string ID)
    {
        option = IAPDatabase.Instance().GetIAP(ID);

        string title_phrase = DictionaryManager.GetPhraseFromDefultDictionary(option.m_ID);
        string badge_phrase = DictionaryManager.GetPhraseFromDefultDictionary(option.m_BadgePhrase);
        // Falls back to the raw ID, not upper-cased, when the dictionary returns null.
        title.text = title_phrase != null ? title_phrase.ToUpper() : option.m_ID;
        info.text = badge_phrase != null ? badge_phrase.ToUpper() : option.m_BadgePhrase;

        if( !string.IsNullOrEmpty(option.m_BadgePhrase) )
        {
            banner.SetActive(true);
            banner.GetComponent<Image>().sprite = secondBanner ? greenBanner : redBanner;
            secondBanner = !secondBanner;
        }
        else
        {
            banner.SetActive(false);
        }

        if( string.IsNullOrEmpty(option.m_StoreID) == false )
        {
            clickType = OptionType.Real;
            // The price string comes from the store's localised metadata, not from IAPData.
            ProductMetadata metadata = IAPManager.Instance().GetProductMetadata(option.m_StoreID);
            buttonIcon.gameObject.SetActive(false);
            icon.sprite = Resources.Load<Sprite>("Economy/Premium");
            priceLabel.text = metadata.localizedPriceString;
            amount.text = option.m_PremiumReward.ToString();
        }
        else
        {
            if( option.m_PremiumCost == 0 )
            {
                // For ad rows the buy button starts hidden and is handed to AdRewards along with
                // an ad request.
                buyButton.SetActive(false);
                AdRewards.Instance().button = buyButton;
                AdRewards.Instance().RequestAd();
            }

            buttonIcon.gameObject.SetActive(true);
            buttonIcon.sprite = option.m_PremiumCost == 0 ? adImage : mettleImage;
            clickType = option.m_PremiumCost == 0 ? OptionType.Ad : OptionType.Mettle;
            icon.sprite = Resources.Load<Sprite>("Economy/Energy");
            // Ad rows show no price text, while mettle rows show the premium cost beside the
            // mettle icon.
            priceLabel.text = option.m_PremiumCost != 0 ? option.m_PremiumCost.ToString() : string.Empty;
            priceLabel.gameObject.SetActive(option.m_PremiumCost != 0);
            amount.text = option.m_CoinsReward.ToString();
        }
    }

    public override void OnClick()
    {
        // Clicks before Setup has run do nothing.
        if( option == null )
        {            
            return;
        }

        switch( clickType )
        {    
            case OptionType.Real:
                {
                    IAPMenu.Instance().PurchaseProduct(option);
                }
                break;

            case OptionType.Ad:
                {
                    AdRewards.Instance().ShowAd((bool reward) => {
                        Analytics.ViewedAd("iap");
                        buyButton.SetActive(false);
                        // The view is logged and the button hidden whatever the outcome. Coins are
                        // added only when the ad reports a reward, and then the next ad is
                        // requested with the same button.
                        if( reward == true )
                        {
                            PlayerProfile.Instance().SetCoins(PlayerProfile.Instance().GetCoins() + option.m_CoinsReward);
                            ParticleRewardController.Instance().EnergyParticles(option.m_CoinsReward);
                        }

                        AdRewards.Instance().button = buyButton;
                        AdRewards.Instance().RequestAd();
                    });
                }
                break;

            case OptionType.Mettle:
                {
                    // Coins are granted only if the spend succeeds. For example, a cost of 10 and
                    // a reward of 50 takes 10 premium coins and adds 50 coins.
                    if( PlayerProfile.Instance().SpendPremiumCoins(option.m_PremiumCost) )
                    {
                        Analytics.SpentPremium(option.m_PremiumCost, "buy_energy");
                        PlayerProfile.Instance().SetCoins(PlayerProfile.Instance().GetCoins() + option.m_CoinsReward);
                        ParticleRewardController.Instance().EnergyParticles(option.m_CoinsReward);
                    }
                }
                break;
        }
    }
}
