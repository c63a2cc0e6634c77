/*
 * Builds the list of buildings the player may place and shows it in a side scroll panel. Init
 * picks a JSON category from ObjectDatabase and filters it into the static currentCategoryData by
 * tutorial state, campfire presence, season and challenge day. It then creates one BuildMenuItem
 * per name, and each item reads its name back from that list by index. Show and Hide tell the
 * camera which screen area the menu covers. Close fires the build_closed event before going back.
 */
using System.Collections.Generic;

using DG.Tweening;
using Jet;
using SyraDex;

using Newtonsoft.Json.Linq;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;


public class BuildMenu : MenuScreen
{
	/// <summary>
	/// Static and shared by every instance. Init clears and refills this list, so item indices only
	/// match it until the next Init.
	/// </summary>
	static List<string> currentCategoryData = new List<string>();
	static JToken jsonData = null;

	public ItemScrollPanel scrollPanel;
	public GameObject itemPrefab;
	public GameObject blocker;

	private RectTransform rectTransform;

	private static BuildMenu instance;

	protected override void Awake()
	{
		base.Awake();

		instance = this;
		rectTransform = GetComponent<RectTransform>();
	}

	public static BuildMenu Instance()
	{
		return instance;
	}

	public override void Init()
	{
		base.Init();

		jsonData = Singleton<ObjectDatabase>.Instance().BuildMenuData();

		currentCategoryData.Clear();

		//	Decide which data to use based on the tutorial
		string dataName = "Buildings";
		TutorialStateBase tutorialState = TutorialStateMachine.Instance().GetState();
		if (tutorialState != null)
		{
			// The type must match TutorialStateRails exactly; a derived state class keeps the
			// Buildings list.
			if (tutorialState.GetType() == typeof(TutorialStateRails))
			{
				dataName = "Tutorial";
			}
		}

		//	Parse the Challenge progress data or set to a basic state if no CP data is available
		ChallengeProgressData currentCPData = PlayerProfile.Instance().GetCurrentChallengeData();
		// Without challenge data, the menu acts as if it were day 1.
		int currentDay = currentCPData != null ? currentCPData.GetCurrentDay() : 1;
        bool campfireBuilt = Singleton<WorldObjectManager>.Instance().GetCampFires().Count > 0;

		JArray data = jsonData[dataName] as JArray;
		if (data != null)
		{
			for (int i = 0; i < data.Count; ++i)
			{
				string name = data[i].ToString();
				EconomyLevelData entry = EconomyDatabase.Instance().GetEntry(name, 1);

				if (entry != null)
				{
					if (!GameConfig.GameCheats.CAN_BUILD_ANYTHING)
					{
						// Until a campfire exists, only the CampFire entry passes. After that, an
						// entry also needs a season no later than the player's and an
						// m_ShowAtLevel no higher than the day; for example, m_ShowAtLevel 3 first
						// appears on day 3.
						if (name != "CampFire" && !campfireBuilt)
						{
							continue;
						}

						if (entry.m_Season <= PlayerProfile.Instance().Season && entry.m_ShowAtLevel <= currentDay)
						{
							currentCategoryData.Add(name);
						}
					}
					else
					{
						currentCategoryData.Add(name);
					}
				}
			}
		}

		// With the cheat on, the Debug names are appended whether or not they have an economy
		// entry.
		if (GameConfig.GameCheats.CAN_BUILD_ANYTHING)
		{
			data = jsonData["Debug"] as JArray;
			if (data != null)
			{
				for (int i = 0; i < data.Count; ++i)
				{
					string name = data[i].ToString();
					EconomyLevelData entry = EconomyDatabase.Instance().GetEntry(name, 1);
					currentCategoryData.Add(name);
				}
			}
		}

		// The panel is reset before the new items are added, and the items are added in the list's
		// order.
		scrollPanel.Reset(true);

		RefreshItems();

		Singleton<WorldObjectManager>.Instance().CancelCurrentSelection();

		EventManager.Instance().TriggerEvent("build_opened", null);
	}

	public List<string> GetCurrentCategoryData()
	{
		return currentCategoryData;
	}

	private void RefreshItems()
	{
		for (int i = 0; i < currentCategoryData.Count; ++i)
		{
			GameObject target = GameObject.Instantiate(itemPrefab);
			target.SetActive(true);
			BuildMenuItem menuItem = target.GetComponent<BuildMenuItem>();
			target.name = currentCategoryData[i];

			if (menuItem)
			{
				menuItem.Refresh(i);
				scrollPanel.AddItem(menuItem);
			}
		}
	}

	public bool IsValidDrag(GameObject obj)
	{
		return obj == blocker;
	}

	public void Close()
	{
		EventManager.Instance().TriggerEvent("build_closed", null);

		MenuSystem.Instance().Back();
	}

	public override void Show()
	{
		base.Show();

		scrollPanel.Animate();

		if (CameraController.GetInstance())
		{
			// For example, a rect 300 wide with x at -150 gives width 150, so the camera's open
			// area is passed as 0 to Screen.width - 150.
			float width = rectTransform.rect.width + rectTransform.rect.x;
			CameraController.GetInstance().SetOpenMenuArea(0f, Screen.width - width, true);
		}
	}

	public override void Hide()
	{
		base.Hide();

		if (CameraController.GetInstance())
		{
			CameraController.GetInstance().SetOpenMenuArea(0, 0, false);
		}
	}
}
