/*
 * Marks a person row in the assignment list as unavailable and handles taps on it. RefreshInternal
 * derives three flags: assigned comes from TaskAssignMenu, allocated from the person, and tooLow
 * from comparing the person's level in the menu's required skill against the menu's minimum. These
 * flags set the overlay and label, and OnClickInternal acts on the flags from the latest refresh.
 */
using System;

using Jet;
using SyraDex;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AssignPersonMenuItem : PersonMenuItem
{
	public Color overlayColor;
	public Color overlaySkillColor;
	public GameObject unavailableAnchor;
	public Image unavailableImage;
	public TextMeshProUGUI unavailableLabel;

	private bool allocated = false;
	private bool assigned = false;
	private bool tooLow = false;

	protected override void RefreshInternal(int index)
	{
		base.RefreshInternal(index);

		// assigned is cleared on every refresh. allocated and tooLow are only rewritten when the
		// person is found.
		assigned = false;

		Person person = Jet.Singleton<PeopleManager>.Instance().GetPersonById(index);

		if (person != null)
		{
			assigned = TaskAssignMenu.Instance().IsAssigned(index);
			allocated = person.IsAllocated();
			tooLow = person.GetSkillLevel(TaskAssignMenu.Instance().GetRequiredSkill()) < TaskAssignMenu.Instance().GetMinimumSkillLevel();

			// The overlay appears if any of the three flags holds.
			unavailableAnchor.SetActive(allocated || tooLow || assigned);
			// The skill colour wins whenever the skill is too low, even if the person is also
			// allocated.
			unavailableImage.color = tooLow ? overlaySkillColor : overlayColor;

			// When both flags hold, the label shows Unavailable rather than the skill message.
			if (allocated)
			{
				unavailableLabel.text = DictionaryManager.GetPhraseFromDefultDictionary("Unavailable");
			}
			else if (tooLow)
			{
				string skill = TaskAssignMenu.Instance().GetRequiredSkill();
				string skillName = DictionaryManager.GetPhraseFromDefultDictionary(skill);
				string lowSkill = DictionaryManager.GetPhraseFromDefultDictionary("NotEnoughSkill");

				// The label is the upper-cased localized skill name, then a TextMeshPro sprite tag
				// named after the raw skill key, then the not-enough-skill phrase on a new line.
				// An empty localized name leaves only the icon and the message.
				unavailableLabel.text = string.Format("{0} <sprite name={1}>\n{2}", !string.IsNullOrEmpty(skillName) ? skillName.ToUpper() : string.Empty, skill, lowSkill);
			}
			else
			{
				unavailableLabel.text = string.Empty;
			}
		}
	}

	protected override void OnClickInternal()
	{
		// Taps on people who are already assigned or allocated do nothing.
		if (assigned || allocated)
		{
			return;
		}

		if (tooLow)
		{
			MenuLayerGenericPopup.PopupData popupData = new MenuLayerGenericPopup.PopupData();
			popupData.m_Title = DictionaryManager.GetPhraseFromDefultDictionary("NotEnoughSkill");
			popupData.m_Message = DictionaryManager.GetPhraseFromDefultDictionary("SkillTooLowHelp");

			popupData.AddOption("OK", null, "SVG/PNG/Lozenge_Button.png");

			GenericPopup.QueuePopup(popupData);
		}
		else if (TaskAssignMenu.Instance().AssignPerson(this, index))
		{
			// The row is only redrawn when TaskAssignMenu accepts the assignment.
			Refresh(index);
		}
	}
}
