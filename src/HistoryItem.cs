/*
 * Fills the four text fields of one history row in one of three ways: from raw strings, from a
 * SeasonHistory record, or as a role and name line. The last overload leaves the background as it
 * was.
 */
using UnityEngine;
using UnityEngine.UI;

public class HistoryItem : ScrollMenuItem 
{
	public Image background;
    public Text dayText;
    public Text peopleText;
    public Text starsText;
    public Text unlockText;

    public void Init(string day, string stars, string people, string reward, bool showBackground = false)
    {
        dayText.text = day;
        peopleText.text = people;
        starsText.text = stars;
        unlockText.text = reward;
        background.enabled = showBackground;
    }

    public void Init(SeasonHistory data, int totalStars, bool showBackground = false)
    {
        dayText.text = data.m_Season.ToString();
        // People are shown out of a fixed 20, so 7 gives "7/20". Stars are shown out of the
        // caller's totalStars.
        peopleText.text = string.Format("{0}/{1}", data.m_People, 20);
        starsText.text = string.Format("{0}/{1}", data.m_Stars, totalStars);
        unlockText.text = data.m_Reward;
        background.enabled = showBackground;
    }

    public void Init(string role, string name)
    {
        dayText.text = string.Empty;
        peopleText.text = role;
        starsText.text = name;
        unlockText.text = string.Empty;
    }

}
