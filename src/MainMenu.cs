/*
 * Title screen that hides the game wallet while shown and restores it on hide. Play loads
 * HomeIsland2 and passes true for start only when no challenge is in progress.
 */
using Jet;
using SyraDex;
using UnityEngine;
using UnityEngine.UI;

public class MainMenu : MenuScreen
{
    public Text buttonLabel;
    GameObject gameWallet;

    protected override void Awake()
    {
        base.Awake();
        gameWallet = GameObject.FindGameObjectWithTag("GameWallet");
    }

    public override void Init()
    {
        base.Init();
        // Skipped when no label is assigned.
        if( buttonLabel )
        {
            buttonLabel.text = DictionaryManager.GetPhraseFromDefultDictionary("TapToStart");
        }
    }

    public void Play()
    {
        bool start = string.IsNullOrEmpty(PlayerProfile.Instance().GetInProgressChallengeID());
        Game.Instance().StartLevel("HomeIsland2", start);
    }

    public override void Show()
    {
        base.Show();
        gameWallet.SetActive(false);
    }

    public override void Hide()
    {
        base.Hide();
        gameWallet.SetActive(true);
    }
}
