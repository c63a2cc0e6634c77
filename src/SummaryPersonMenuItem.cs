/*
 * Extends a person row in a summary list to show dead or leaving status and to offer a premium
 * morale boost. RefreshInternal looks up the person by the row index, then tints and labels the
 * status, hides bar fills for the dead, and shows the boost button only for people who are
 * leaving. SpendPremium opens a popup whose callback, AddMorale, raises morale, clears the leaving
 * flag and refreshes the row.
 */
using UnityEngine;
using UnityEngine.UI;

public class SummaryPersonMenuItem : PersonMenuItem
{
    public GameObject statusGroup;
    public Image statusTint;
    public Text statusLabel;

    public GameObject boostButton;
    public Text boostLabel;

    public Color leavingColor;
    public Color deadColor;

    protected override void RefreshInternal(int index)
    {
        base.RefreshInternal(index);

        Person person = Jet.Singleton<PeopleManager>.Instance().GetPersonById(index);
        if (person != null)
        {
            // Dead takes priority for the tint; when neither flag is set the tint is left
            // unchanged, and the status group is hidden.
            if (person.m_IsDead)
            {
                statusTint.color = deadColor;
            }
            else if (person.m_IsLeaving)
            {
                statusTint.color = leavingColor;
            }

            if (moraleBar && person.m_IsDead)
            {
                moraleBar.ShowFill(false);
            }

            for (int i = 0; i < skillBars.Count; i++)
            {
                skillBars[i].ShowFill(!person.m_IsDead);
            }

            statusGroup.SetActive(person.m_IsLeaving || person.m_IsDead);

            if (statusGroup.activeSelf)
            {
                // Leaving is checked before dead here, so a person flagged as both gets the dead
                // tint but the leaving text.
                if (person.m_IsLeaving)
                {
                    statusLabel.text = SyraDex.DictionaryManager.GetPhraseFromDefultDictionary("PersonLeaving");
                }
                else if (person.m_IsDead)
                {
                    // The day the person left fills the phrase's format placeholder.
                    statusLabel.text = string.Format(SyraDex.DictionaryManager.GetPhraseFromDefultDictionary("PersonLeftOnDay"), person.m_DayLeft);
                }
            }

            boostButton.SetActive(person.m_IsLeaving);
            boostLabel.text = SyraDex.DictionaryManager.GetPhraseFromDefultDictionary("MoraleBoostTitle");
        }
    }

    protected override void OnClickInternal()
    {
    }

    public void SpendPremium()
    {
        Person person = Jet.Singleton<PeopleManager>.Instance().GetPersonById(index);

        // AddMorale is passed as the confirm callback, and it looks the person up again by index.
        AcceleratePopup.Instance().MoraleBoostPopup(person.Name, AddMorale);
    } 

    private void AddMorale()
    {
        Person person = Jet.Singleton<PeopleManager>.Instance().GetPersonById(index);
        if (person != null)
        {
            person.AddToSkillLevel("Morale", GameSettingsDatabase.Instance().m_MoraleBoost);
            // Clearing the leaving flag before Refresh makes the refresh hide the boost button and
            // the status group.
            person.m_IsLeaving = false;
            Refresh(person.Id);
        }

        AudioManager.Instance().PlaySFX("MoraleBoost", 1f, false);
    }
}
