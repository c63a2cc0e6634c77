using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>
/// The shop for premium currency ("Mettle"), rewarded videos and the daily reward crate.
/// </summary>
public class ShopTests : IslandSession
{
    static int Coins()
    {
        return PlayerProfile.Instance().GetCoins();
    }

    static int Premium()
    {
        return PlayerProfile.Instance().GetPremiumCoins();
    }

    /// <summary>
    /// Opens the shop from the wallet's coin button and waits for its rows.
    /// </summary>
    static void OpenShop()
    {
        Click(GameObject.FindGameObjectWithTag("GameWallet").transform.Find("IAPButton").gameObject);
        RunUntil(() => IAPMenu.Instance().GetComponentsInChildren<IAPOptionItem>().Length > 0, 60);
    }

    static GameObject BuyButton(string row)
    {
        return IAPMenu.Instance().GetComponentsInChildren<IAPOptionItem>().First(item => item.name == row).buyButton;
    }

    [Fact]
    public void AStorePurchaseIsDeclinedUnpaidAndGrantedWhenPaid()
    {
        RunIsolated(nameof(BuyMettle));
        RunIsolated(nameof(FindTheMettle));
    }

    void BuyMettle()
    {
        PlayTutorial();
        int premium = Premium();
        OpenShop();
        IAPOptionItem[] rows = IAPMenu.Instance().GetComponentsInChildren<IAPOptionItem>();
        Assert.Equal(new[] { "IAP_PremiumSmall", "IAP_PremiumLarge", "IAP_EnergyForPremium", "IAP_EnergyForVideo" }, rows.Select(row => row.name));
        Assert.Equal("$0.99", rows[0].priceLabel.text);
        Assert.Equal("20", rows[0].amount.text);

        // The billing stand-in takes no payment: the store declines and nothing is granted.
        Click(BuyButton("IAP_PremiumSmall"));
        RunUntil(() => PopupButton("OK") != null, 60);
        Assert.Equal(DictionaryManagerPhrase("PurchaseErrorPaymentDeclined"), Object.FindObjectsOfType(typeof(GenericPopup)).Cast<GenericPopup>().Single().messageLabel.text);
        Press("OK");
        Assert.Equal(premium, Premium());

        UnityPurchasing.StandInPays = true;
        Click(BuyButton("IAP_PremiumSmall"));
        Host.Run(10);
        Assert.Equal(premium + 20, Premium());
        Assert.False(MenuSystem.ShowingPopup());
        Assert.False(IAPMenu.Instance().waitObject.activeSelf);

        Click(IAPMenu.Instance().contentAnchor.transform.Find("CloseButton").gameObject);
        Host.Run(30);
        Assert.Equal("HUD", MenuSystem.Instance().GetCurrentMenuName());
        Host.Pause(true);
        Host.Quit();
    }

    void FindTheMettle()
    {
        StartIsland();
        Assert.Equal(40, Premium());
    }

    static string DictionaryManagerPhrase(string key)
    {
        return SyraDex.DictionaryManager.GetPhraseFromDefultDictionary(key);
    }

    [Fact]
    public void MettleBuysEnergyOnlyWhileThereIsEnoughOfIt()
    {
        RunIsolated(nameof(SpendMettle));
    }

    void SpendMettle()
    {
        PlayTutorial();
        int coins = Coins();
        OpenShop();

        // 20 Mettle buy four packs of 50 energy at 5 each; the fifth is refused.
        for (int i = 0; i < 5; ++i)
        {
            Click(BuyButton("IAP_EnergyForPremium"));
            Host.Step();
        }
        Assert.Equal(0, Premium());
        Assert.Equal(coins + 200, Coins());
    }

    [Fact]
    public void AVideoInTheShopPaysItsEnergy()
    {
        RunIsolated(nameof(WatchAVideoInTheShop));
    }

    void WatchAVideoInTheShop()
    {
        PlayTutorial();
        int coins = Coins();
        OpenShop();
        GameObject watch = BuyButton("IAP_EnergyForVideo");
        RunUntil(() => watch.activeSelf, 10);

        Click(watch);
        Assert.False(watch.activeSelf);
        Host.Run(3);
        Assert.Equal(coins + 20, Coins());
        Assert.False(AudioManager.Instance().IsMusicMuted());
        Assert.False(AudioManager.Instance().IsSFXMuted());
        int gameTime = PlayerProfile.Instance().GetGameTime();
        Host.Run(60);
        Assert.True(PlayerProfile.Instance().GetGameTime() > gameTime);

        // The next video is asked for at once and the button comes back when it is there.
        RunUntil(() => watch.activeSelf, 10);

        // Opened again with the video waiting, the shop offers it at once.
        Click(IAPMenu.Instance().contentAnchor.transform.Find("CloseButton").gameObject);
        Host.Run(30);
        GameObject shown = watch;
        OpenShop();
        RunUntil(() => shown == null, 60);
        watch = BuyButton("IAP_EnergyForVideo");
        RunUntil(() => watch.activeSelf, 10);

        // A video kept over 300 seconds is stale: a press on it only asks for a new one.
        PassTimeUntil(() => Time.realtimeSinceStartup > 400f, 400);
        coins = Coins();
        Click(watch);
        Assert.False(watch.activeSelf);
        Host.Run(3);
        Assert.Equal(coins, Coins());
        Assert.True(watch.activeSelf);
    }

    [Fact]
    public void ALowWalletIsOfferedEnergyForAWatchedVideoOnly()
    {
        RunIsolated(nameof(RunLowOnEnergy));
    }

    void RunLowOnEnergy()
    {
        PlayTutorial();

        // The wallet falls to the threshold (5): the offer comes; "No" gives nothing.
        PlayerProfile.Instance().SetCoins(5);
        RunUntil(() => PopupButton("No") != null, 30);
        Press("No");
        Host.Run(30);
        Assert.Equal(5, Coins());
        Assert.False(MenuSystem.ShowingPopup());

        // An unchanged low wallet is not offered again; a new low is, and "Yes" plays the video.
        PlayerProfile.Instance().SetCoins(4);
        RunUntil(() => PopupButton("Yes") != null, 30);
        Press("Yes");
        Host.Run(3);
        Assert.Equal(54, Coins());
    }

    [Fact]
    public void ANewGameDayBringsOneDailyRewardInTheCrate()
    {
        RunIsolated(nameof(PlayAGameDay));
        RunIsolated(nameof(OpenTheCrate));
        RunIsolated(nameof(ComeBackTheSameDay));
    }

    void PlayAGameDay()
    {
        PlayTutorial();

        // No reward yet: the crate stays shut.
        Tap(Building("Crate").transform.position);
        Host.Run(30);
        Assert.False(MenuSystem.ShowingPopup());

        // A game day turns after 16 hours of play (the day starts at 08:00 of the game's clock);
        // they pass as one-minute frames.
        Host.FrameStep = 60f;
        RunUntil(() => PlayerProfile.Instance().GetGameDay() == 1, 1000);
        Host.FrameStep = 1f / 30f;
        Host.Pause(true);
        Host.Quit();
    }

    void OpenTheCrate()
    {
        StartIsland();
        Assert.Equal("DR_Wood", PlayerProfile.Instance().m_DailyReward);

        // Night on the island: the crate waits for the next morning.
        Host.Run(60);
        Assert.Equal(ChallengeState.Normal, ChallengeNow());
        EndTheDay(true);
        RunUntil(() => ChallengeNow() == ChallengeState.DailyReward, 30);
        RunUntil(() => ChallengeNow() == ChallengeState.Normal, 120);

        int wood = PlayerProfile.Instance().GetResource("Wood");
        Tap(Building("Crate").transform.position);
        Press("OK");
        Assert.Equal(wood + 5, PlayerProfile.Instance().GetResource("Wood"));
        Assert.Equal(string.Empty, PlayerProfile.Instance().m_DailyReward);
        Assert.Equal(1, PlayerProfile.Instance().LastShownGameDay());

        // The crate hides once opened.
        WorldObjectManager.Instance().CancelCurrentSelection();
        Tap(Building("Crate").transform.position);
        Host.Run(30);
        Assert.False(MenuSystem.ShowingPopup());
        Host.Pause(true);
        Host.Quit();
    }

    void ComeBackTheSameDay()
    {
        StartIsland();
        Host.Run(60);
        Assert.Equal(string.Empty, PlayerProfile.Instance().m_DailyReward);
        Assert.Equal(ChallengeState.Normal, ChallengeNow());
    }
}
