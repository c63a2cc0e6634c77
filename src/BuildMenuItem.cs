/*
 * One row of the build menu, tied by index to BuildMenu's current name list. Refresh reads the
 * building name at that index and shows its costs, its built count against the limit, and whether
 * it is locked. During the rails tutorial it can show an animated drag hint on one row. OnItemDrag
 * spawns the building under the pointer once a drag reaches the menu's blocker on an unlocked row,
 * then closes the menu.
 */
using System;
using System.Collections.Generic;

using Jet;
using SyraDex;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using TMPro;

using DG.Tweening;

public class BuildMenuItem : ScrollMenuItem
{
	public Text label;
	public TextMeshProUGUI description;
	public Text amountLabel;
	public GameObject dragObject;
	public List<ResourceItem> resources;

	private bool unlocked = false;

	public override bool OnItemDrag(PointerEventData eventData)
	{
		// Returns true only when a building was spawned; false leaves the drag to the caller.
		if (BuildMenu.Instance().IsValidDrag(eventData.pointerCurrentRaycast.gameObject) && unlocked)
		{
			List<string> currentData = BuildMenu.Instance().GetCurrentCategoryData();

			Singleton<WorldObjectManager>.Instance().SpawnBuilding
				(currentData[index], WorldUtils.GetTerrainPosUnderTouch(eventData.position));

			BuildMenu.Instance().Close();

			return true;
		}

		return false;
	}

	public override void Refresh(int index)
	{
		this.index = index;

		List<string> currentData = BuildMenu.Instance().GetCurrentCategoryData();

		if (currentData != null && currentData.Count > index)
		{
			//	Get the name of the building
			string data = currentData[index];

			//	Parse the Challenge progress data
			ChallengeProgressData currentCPData = PlayerProfile.Instance().GetCurrentChallengeData();
			int currentDay = currentCPData != null ? currentCPData.GetCurrentDay() : 1;

			//	Calculate restrictions
			EconomyLevelData entry = EconomyDatabase.Instance().GetEntry(data, 1);
			int built = Singleton<WorldObjectManager>.Instance().GetBuildingCount(data);
			// A name with no economy entry has no build limit (int.MaxValue) and is available from
			// day 1.
			int maxBuilt = entry != null ? entry.m_MaxCount : int.MaxValue;
			int preReq = entry != null ? entry.m_PreReqLevel : 1;

			// All cost slots are hidden first, then the first entries are shown. Resources beyond
			// the number of slots are not displayed.
			for (int i = 0; i < resources.Count; ++i)
			{
				resources[i].gameObject.SetActive(false);
			}

			if (entry != null)
			{
				for (int i = 0; i < entry.m_Resources.Count; ++i)
				{
					if (i < resources.Count)
					{
						resources[i].gameObject.SetActive(true);
						resources[i].SetupResource(entry.m_Resources[i], false);
					}
				}
			}

			// A row is unlocked when the day has reached preReq and the built count is under the
			// limit. For example, 2 built with a limit of 2 shows "2/2" and stays locked.
			if (GameConfig.GameCheats.CAN_BUILD_ANYTHING || currentDay >= preReq)
			{
				label.text = Building.GetLocalisedName(data);
				description.text = Building.GetLocalisedDescription(data);

				unlocked = built < maxBuilt;
				amountLabel.text = string.Format("{0}/{1}", built, maxBuilt);
			}
			else
			{
				icon.color = Color.black;

				label.text = DictionaryManager.GetPhraseFromDefultDictionary("ItemLockedTitle");
				// A locked row turns the icon black and shows the required day in the locked
				// message.
				description.text = string.Format(DictionaryManager.GetPhraseFromDefultDictionary("ItemLockedMsg"), preReq);
				unlocked = false;
			}

			TutorialStateRails trail = TutorialStateMachine.Instance().GetState(typeof(TutorialStateRails)) as TutorialStateRails;
			if (trail.sequence != TutorialStateRails.RailsSequence.Finished)
			{
				int keyIndex = 0;
				// The hinted row is index 0 while waiting for the campfire build and index 1 at
				// every other unfinished tutorial step.
				if (trail.sequence != TutorialStateRails.RailsSequence.CampfireBuildWait)
				{
					keyIndex = 1;
				}

				if (index == keyIndex)
				{
					dragObject.GetComponent<Image>().sprite = Building.GetIcon(data);
					dragObject.SetActive(true);
					DOTweenAnimation anim = dragObject.GetComponent<DOTweenAnimation>();
					anim.DOPlay();
				}
			}
			else
			{
				dragObject.SetActive(false);
			}

			icon.sprite = Building.GetIcon(data);
		}
	}
}
