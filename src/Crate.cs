/*
 * Runs a daily-reward crate. SetVisible records the wanted visibility and marks a change, and the
 * next Update with a render asset applies it to the first ActiveEffect found and regenerates
 * shadows. Selecting the crate shows the daily reward only while it is visible and the challenge
 * state is Normal. It adds no context buttons and ignores button presses.
 */
using System.Collections.Generic;
using UnityEngine;

public class Crate : Building
{
    private bool stateChange = false;

    private bool visible = false;

    private void Awake()
    {
        // The crate starts hidden. The change flag stays set until Update has a render asset to
        // apply it to.
        SetVisible(false);
    }
    public void SetVisible(bool value)
    {
        visible = value;
        stateChange = true;
    }

    protected override void PopulateContextButtonsData(List<HUDContextButtonData> data)
    {

    }

    public override void OnContextButtonPressed(string id)
    {

    }

    protected override void ShowWhenSelected()
    {
        AudioManager.Instance().PlaySFX("GUI_EditSelectBuilding");

        if (visible && ChallengeStateMachine.Instance().GetCurrentState() == ChallengeState.Normal)
        {
            DailyRewardDatabase.Instance().ShowReward();
        }
    }

    public override void Update()
    {
        base.Update();

        if (stateChange && m_RenderAsset)
        {
            ActiveEffect faders = m_RenderAsset.GetComponentInChildren<ActiveEffect>();
            if (faders)
                faders.Show(visible);

            if (ShadowCamera.Instance() != null)
            {
                ShadowCamera.Instance().GenerateShadows();
            }

            // Cleared only after applying, so a change made before the asset exists is not lost.
            stateChange = false;
        }
    }
}
