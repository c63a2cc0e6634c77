/*
 * Lets the player pick people for one of five task kinds and start the task. A caller first runs
 * one of the Assign methods, which record the mode, cost data, callbacks and return menus and then
 * open this menu by name. Init builds the people list, slots, costs and rewards from that recorded
 * state. Assigning or removing people updates the selected list, the slots, the time or
 * success-chance label and the start button. Starting a task either spends coins and resources and
 * returns to a menu, or, for quest challenges, only reports the selection through the success
 * callback.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using SyraDex;

public class TaskAssignMenu : MenuScreen
{
	public delegate void FailureCallback();
	/// <summary>
	/// Receives the chosen people and the rounded result of GetTimeToComplete, which is seconds in
	/// most modes and a success percentage for TaskChallenge.
	/// </summary>
	public delegate void SuccessCallback(List<Person> peopleSelected, int timeRequired);

	public enum Mode
	{
		Build,
		Harvest,
		Craft,
		Gather,
		TaskChallenge
	};

	private static TaskAssignMenu instance = null;

	string menuToReturnToCancel = "HUD";   
	string menuToReturnToConfirm = "HUD"; 

	public GameObject contentAnchor = null;
	public ItemScrollPanel scrollPanel = null;
	/// <summary>
	/// The slot count caps how many people AssignPerson accepts.
	/// </summary>
	public List<PersonSlotItem> personSlots = new List<PersonSlotItem>();
	public GameObject itemPrefab = null;

	public Text titleLabel = null;

	public Text taskLabel = null;
	public Image taskImage = null;
	public Text timeLabel = null;
	public GameObject timeIcon = null;

	public Button startTaskButton = null;

	public ResourceItem energyResource = null;
	public ResourceItem skillResource = null;
	public ResourceItem requiredBuilding = null;

	public GameObject rewardGroup = null;
	public Text rewardLabel = null;
	public List<RewardItem> rewardItems = null;

	public List<ResourceItem> resources = new List<ResourceItem>();
	public Text descriptionLabel = null;

	public GameObject itemBackground = null;

	/// <summary>
	/// The order is set by SortPeople, and entry i is shown by scroll item i, so both must be
	/// rebuilt together.
	/// </summary>
	private List<Person> peoplePool = new List<Person>();
	List<Person> tempList = new List<Person>();
	List<Person> selectedPeople = new List<Person>();

	FailureCallback failureCallback = null;
	SuccessCallback successCallback = null;

	Mode mode = Mode.Build;

	/// <summary>
	/// While true, AssignPerson lets one person below the minimum skill level through; it is
	/// cleared after each successful assignment.
	/// </summary>
	bool skillIncreased = false;

	// Build / Gather / Craft
	string itemID = string.Empty;
	int requiredPeople = 1;
	/// <summary>
	/// -1 means no override. Any value from 0 up is returned as the time as it stands, skipping the
	/// per-person bonus.
	/// </summary>
	int timeOverride = -1;
	int currentID = 0;
	/// <summary>
	/// Set only by AssignCraftTask and read only in Craft mode, so other modes can leave it stale.
	/// </summary>
	bool damaged = false;

	EconomyLevelData economyLevelData = null;
	TaskData taskData = null;

	public static TaskAssignMenu Instance()
	{
		return instance;
	}

	protected override void Awake()
	{
		base.Awake();
		instance = this;
	}
	
	private void Start()
	{
		// Pools 20 hidden scroll items up front. SetupPeople indexes exactly these 20, so at most
		// 20 people are listed.
		for(int i = 0; i < 20; i++ )
		{
			GameObject itemInstance = GameObject.Instantiate(itemPrefab) as GameObject;
			itemInstance.SetActive(false);
			ScrollMenuItem item = itemInstance.GetComponent<ScrollMenuItem>();
			if(item)
			{
				item.Refresh(-1);
				scrollPanel.AddItem(item);
			}
		}
	}

	/// <summary>
	/// Init resets requiredPeople and timeOverride, so this setter and SetTimeOverride must run
	/// after Init for their values to hold.
	/// </summary>
	public void SetRequiredPeople(int value)
	{
		requiredPeople = value;
	}

	public void SetTimeOverride(int value)
	{
		timeOverride = value;
	}

	private void SortPeople()
	{
		peoplePool.Clear();
		tempList.Clear();

		List<Person> everyone = new List<Person>();
		everyone = Jet.Singleton<PeopleManager>.Instance().GetAllPeople().FindAll(x => x.m_IsDead == false);
		// Sorts ascending by level in the required skill; the reversal at the end turns each group
		// highest-first.
		everyone.Sort((a,b) =>
		{
			return a.GetSkillLevel(GetRequiredSkill()).CompareTo(b.GetSkillLevel(GetRequiredSkill()));
		});

		// Add people who are selected
		for(int i = 0; i < everyone.Count; i++)
		{
			// Groups are built in this order: allocated or selected, below the minimum level,
			// everyone else; then the whole list is reversed. E.g. A at skill 5, B at skill 1 with
			// minimum 2, and C allocated at skill 3: sorted B, C, A; grouped C, B, A; reversed A,
			// B, C. So eligible people come first and selected ones last.
			if(everyone[i].IsAllocated() || selectedPeople.Contains(everyone[i]))
				tempList.Add(everyone[i]);
		}

		// Add people who are not the correct level
		for(int i = 0; i < everyone.Count; i++)
		{
			if(!tempList.Contains(everyone[i]) && everyone[i].GetSkillLevel(GetRequiredSkill()) < GetMinimumSkillLevel() )
				tempList.Add(everyone[i]);
		}

		// Add everyone else
		for(int i = 0; i < everyone.Count; i++)
		{
			if(!tempList.Contains(everyone[i]))
				tempList.Add(everyone[i]);
		}

		peoplePool.AddRange(tempList);
		peoplePool.Reverse();
	}

	public override void Init()
	{
		base.Init();

		// Disabled until RefreshState sees at least requiredPeople selected.
		startTaskButton.interactable = false;

		requiredPeople = 1;
		timeOverride = -1;
		// Cleared before SortPeople so that a previous opening's choices do not land in the
		// selected group.
		selectedPeople.Clear();

		SortPeople();
		RefreshSlots();

		scrollPanel.Reset(false);
		SetupPeople();

		requiredBuilding.gameObject.SetActive(false);
		itemBackground.SetActive(true);

		SetupResources(GetResources());

		skillResource.SetupSkill(GetRequiredSkill(), GetMinimumSkillLevel());

		energyResource.SetupEnergy(GetEnergyCost());
	
		rewardGroup.SetActive(mode == Mode.TaskChallenge);
		timeIcon.SetActive(mode != Mode.TaskChallenge);
        descriptionLabel.gameObject.SetActive(mode != Mode.TaskChallenge);
        descriptionLabel.text = string.Empty;

		rewardLabel.text = DictionaryManager.GetPhraseFromDefultDictionary("RewardLabel");
		// The required skill name doubles as the dictionary key for the title.
		titleLabel.text = DictionaryManager.GetPhraseFromDefultDictionary(GetRequiredSkill());

		switch(mode)
		{
			case Mode.Build:

				string name = Building.GetLocalisedName(itemID);
                taskLabel.text = name;
				taskImage.sprite = Building.GetIcon(itemID);
				// Build is the only mode that hides the item background Init just showed.
				itemBackground.SetActive(false);
                
				break;
			
			case Mode.Gather:
				taskImage.sprite = Resources.Load<Sprite>("Items/Gather");
				taskLabel.text = Building.GetLocalisedName(itemID);
				break;

			case Mode.Harvest:
			case Mode.Craft:
				taskLabel.text = string.Format("{0}x {1}",taskData.m_CreatedAmount, ResourceDatabase.GetLocalisedName(taskData.m_ObjectCreated));
				taskImage.sprite = ResourceDatabase.GetSprite(taskData.m_ObjectCreated);
				break;

			case Mode.TaskChallenge:

				// The cast assumes the TaskData passed to AssignQuestTask is a QuestData; any
				// other subtype throws here.
				QuestData quest = (QuestData)taskData;
				taskLabel.text = quest.GetLocalisedTitle();
				taskImage.sprite = QuestDatabase.GetSprite(itemID);

                // Prerequisite building
				if(!string.IsNullOrEmpty(quest.m_PrerequisiteBuilding))
				{
					requiredBuilding.gameObject.SetActive(true);
					requiredBuilding.SetupBuilding(quest.m_PrerequisiteBuilding);
				}

				// Rewards
				for(int i = 0; i < rewardItems.Count; i++)
				 	rewardItems[i].gameObject.SetActive(false);

				// Hiding every reward item first lets FetchRewardItem hand out a free one for each
				// reward kind below.
				if(quest.m_RewardCoins > 0)
				{
					RewardItem reward = FetchRewardItem();
					reward.Init(RewardType.Energy, string.Empty, quest.m_RewardCoins);
					reward.gameObject.SetActive(true);
				}

				if(quest.m_RewardPremium > 0)
				{
					RewardItem reward = FetchRewardItem();
					reward.Init(RewardType.Premium, string.Empty, quest.m_RewardPremium);
					reward.gameObject.SetActive(true);
				}

				if(quest.m_RewardMorale > 0)
				{
					RewardItem reward = FetchRewardItem();
					reward.Init(RewardType.Morale, string.Empty, quest.m_RewardMorale);
					reward.gameObject.SetActive(true);
				}

				if(!string.IsNullOrEmpty(quest.m_ObjectCreated))
				{
					RewardItem reward = FetchRewardItem();
					reward.Init(RewardType.Resource, quest.m_ObjectCreated, quest.m_CreatedAmount);
					reward.gameObject.SetActive(true);
				}
				break;

			default:
				break;
		}
		
		timeLabel.text = DictionaryManager.GetPhraseFromDefultDictionary("NoPeopleAssigned").ToUpper();

		EventManager.Instance().TriggerEvent("assign_opened", null);
	}

	RewardItem FetchRewardItem()
	{
		// Returns the first inactive item, or null when all are active. So rewardItems needs as
		// many entries as the reward kinds a quest can show, up to four.
		return rewardItems.Find(x => x.gameObject.activeSelf == false);
	}

	int GetEnergyCost()
	{
		switch(mode)
		{
			// Build without economy data costs nothing; Gather uses one global cost.
			case Mode.Build: return economyLevelData != null ? economyLevelData.BuildCostCoins : 0;
			case Mode.Gather: return GameSettingsDatabase.Instance().m_GatherEnergyCost;
			case Mode.Harvest:
			case Mode.Craft:
			case Mode.TaskChallenge: return taskData.m_CostCoins;
			default:
				return 0;
		}
	}

	List<RequiredResource> GetResources()
	{
		switch(mode)
		{
			case Mode.Build: return economyLevelData != null ? economyLevelData.m_Resources : new List<RequiredResource>();
			case Mode.Gather: return new List<RequiredResource>();
			case Mode.Harvest:
			case Mode.Craft:
			case Mode.TaskChallenge: return taskData.m_Resources;

			default:
				return null;
		}
	}

	void SetupResources(List<RequiredResource> resourceList)
	{
		// Rows beyond the list are hidden; entries beyond the row count are not shown.
		for(int i = 0; i < resources.Count; i++)
		{
			if(i < resourceList.Count)
			{
				resources[i].SetupResource(resourceList[i]);
				resources[i].gameObject.SetActive(true);
			}
			else
				resources[i].gameObject.SetActive(false);
		}
	}

	private int CalculateTimeRequired()
	{
		// Rounds up, e.g. 90.2 becomes 91.
		return Mathf.CeilToInt(GetTimeToComplete());
	}

	public float GetTimeToComplete()
	{
		float timeSecs = 0;

		if(timeOverride > -1)
			return timeOverride;

		switch(mode)
		{
			case Mode.Build: 
				if(economyLevelData != null)
					timeSecs = economyLevelData.m_BuildTimeSecs;
				break;

			case Mode.Gather: 
				if(economyLevelData != null)
					timeSecs = economyLevelData.m_RemovalTimeSecs;
				break;

			case Mode.Craft:
				if(taskData != null)
				{
					// A damaged building stretches craft time by the penalty fraction, e.g. 100 s
					// with a penalty of 0.5 gives 150 s.
					if(damaged)
						timeSecs = taskData.m_TimeSecs * (1f+GameSettingsDatabase.Instance().m_ProductionSpeedPenalty);
					else
						timeSecs = taskData.m_TimeSecs;
				}
				break;

			case Mode.Harvest:
				if(taskData != null)
					timeSecs = taskData.m_TimeSecs;
				break;	

			case Mode.TaskChallenge:
                
				QuestData quest = (QuestData)taskData;
                // In quest mode the value is a success percentage, not seconds, and it starts from
                // the quest's base chance.
                timeSecs = quest.m_SuccessChance;
				break;
			default:
				break;
		}

		switch(mode)
		{
		case Mode.TaskChallenge:
			// Adds a bonus for the head count and one for each person based on their skill level,
			// then caps the total at 100.
			timeSecs += GameSettingsDatabase.Instance().GetSkillBonus (selectedPeople.Count);
			for (int i = 0; i < selectedPeople.Count; i++) {
					timeSecs += GameSettingsDatabase.Instance ().GetBonusChance (selectedPeople[i].GetSkillLevel(taskData.m_Skill));
			}
			timeSecs = Mathf.Min(100, timeSecs);
			break;
		default:
            // GetTimeBonus is a percentage, e.g. a bonus of 25 turns 120 s into 90 s.
            float reduction = GameSettingsDatabase.Instance().GetTimeBonus(selectedPeople.Count)*0.01f;
            timeSecs = timeSecs - timeSecs * reduction;
        break;
		}
		return timeSecs;
	}

	public int GetMinimumSkillLevel()
	{
		switch(mode)
		{
			case Mode.Build: return economyLevelData != null ? economyLevelData.m_BuildSkillLevel : 0;
			case Mode.Gather: return 1;
			case Mode.Harvest:
			case Mode.Craft:
			case Mode.TaskChallenge: return taskData != null ? taskData.m_RequiredSkillLevel : 0;
			default:
				return 0;
		}
	}

	public string GetRequiredSkill()
	{
		switch(mode)
		{
			case Mode.Build: return "Building";
			case Mode.Gather: return "Gathering";
			case Mode.Harvest:
			case Mode.Craft:
			case Mode.TaskChallenge: return taskData.m_Skill;
			default:
				break;
		}

		return string.Empty;
	}

	void SetupPeople()
	{
		// Activates items for the first people in the pool, up to 20, and hides the rest.
		for (int i = 0; i < 20; i++)
		{
			ScrollMenuItem item = scrollPanel.items[i];
			item.gameObject.SetActive(i < peoplePool.Count);
			if (i < peoplePool.Count)
			{
				Person person = peoplePool[i];
				if (item)
				{
					item.Refresh(person.Id);
				}
			}
		}
	}

	void RefreshPeople()
	{
		// Only re-binds ids after a re-sort; which items are active is left to SetupPeople.
		for(int i = 0; i < peoplePool.Count; i++)
		{
			Person person = peoplePool[i];
			scrollPanel.items[i].Refresh(person.Id);
		}
	}

	protected override void Update()
	{
		base.Update();

		// Every frame while the menu is at all visible, the camera is told that a menu holds touch
		// input.
		if(canvasGroup.alpha > 0)
		{
			CameraController.GetInstance().SetMenusHasTouch();
		}
	}

	public override void Show()
	{
		base.Show();

		// Rewinding before playing makes the entrance tweens start over on every Show.
		DOTweenAnimation[] anims = contentAnchor.GetComponentsInChildren<DOTweenAnimation>();
		for(int i = 0; i < anims.Length; i++)
		{
			anims[i].DORewind();
			anims[i].DOPlayForward();
		}

		scrollPanel.Animate();
	}

	public void AssignBuildOrUpgradeTask(SuccessCallback onSuccess, FailureCallback onFailure, EconomyLevelData costs, string buildingID)
	{
		mode = Mode.Build;
		economyLevelData = costs;
		successCallback = onSuccess;
		failureCallback = onFailure;
		itemID = buildingID;
		// Build and Gather read only economyLevelData, so taskData is cleared.
		taskData = null;

		menuToReturnToCancel = "HUD";
		menuToReturnToConfirm = "HUD";

		MenuSystem.Instance().StartMenu("TaskAssignMenu");
	}

	public void AssignHarvestTask(SuccessCallback onSuccess, FailureCallback onFailure, TaskData taskData)
	{
		if(taskData == null) return;

		mode = Mode.Harvest;
		economyLevelData = null;
		successCallback = onSuccess;
		failureCallback = onFailure;
		itemID = taskData.m_ID;
		this.taskData = taskData;

		menuToReturnToCancel = "HUD";
		menuToReturnToConfirm = "HUD";

		MenuSystem.Instance().StartMenu("TaskAssignMenu");
	}

	public void AssignCraftTask(SuccessCallback onSuccess, FailureCallback onFailure, TaskData taskData)
	{
		if(taskData == null) return;

		// Requires onSuccess to be an instance method of a CraftBuilding; the cast throws for any
		// other target type.
		CraftBuilding craftBuilding = (CraftBuilding)onSuccess.Target;
		damaged = craftBuilding.IsDamaged();

		mode = Mode.Craft;
		economyLevelData = null;
		successCallback = onSuccess;
		failureCallback = onFailure;
		itemID = taskData.m_ID;
		this.taskData = taskData;

		menuToReturnToCancel = MenuSystem.Instance().GetCurrentMenuName();
		menuToReturnToConfirm = "HUD";

		MenuSystem.Instance().StartMenu("TaskAssignMenu");
	}

	public void AssignGatherTask(SuccessCallback onSuccess, FailureCallback onFailure, EconomyLevelData costs, string buildingID)
	{
		mode = Mode.Gather;
		economyLevelData = costs;
		successCallback = onSuccess;
		failureCallback = onFailure;
		itemID = buildingID;
		taskData = null;

		menuToReturnToCancel = "HUD";
		menuToReturnToConfirm = "HUD";

		MenuSystem.Instance().StartMenu("TaskAssignMenu");
	}

	public void AssignQuestTask(SuccessCallback onSuccess, FailureCallback onFailure, TaskData taskData)
	{
		if(taskData == null) return;

		mode = Mode.TaskChallenge;
		economyLevelData = null;
		successCallback = onSuccess;
		failureCallback = onFailure;

		menuToReturnToCancel = MenuSystem.Instance().GetCurrentMenuName();
		menuToReturnToConfirm = "HUD";

		itemID = taskData.m_ID;
		// Must be a QuestData, since Init, GetTimeToComplete and AttemptStartTask cast it.
		this.taskData = taskData;

		MenuSystem.Instance().StartMenu("TaskAssignMenu");
	}

	public void OnConfirmPurchaseItems()
	{
		// Grants the shortfall in coins and in each resource, logging each purchase, then retries
		// the start; e.g. a cost of 50 with 30 coins adds 20.
		List<RequiredResource> resources = GetResources();
		if(GetEnergyCost() > PlayerProfile.Instance().GetCoins())
		{
			int difference = GetEnergyCost() - PlayerProfile.Instance().GetCoins();
			PlayerProfile.Instance().AddCoins(difference);
			Analytics.BoughtResource("energy", difference);
		}

		for(int i = 0; i < resources.Count; i++)
		{
			if(resources[i].m_Amount > PlayerProfile.Instance().GetResource(resources[i].m_ID))
			{
				int difference = resources[i].m_Amount - PlayerProfile.Instance().GetResource(resources[i].m_ID);
				PlayerProfile.Instance().AddResource(resources[i].m_ID, difference);

				Analytics.BoughtResource(resources[i].m_ID, difference);
			}
		}

		AttemptStartTask();
	}

	public void AttemptStartTask()
	{
		if(mode == Mode.TaskChallenge)
		{
			QuestData quest = (QuestData)taskData;
			string building = quest.m_PrerequisiteBuilding;

			// A quest with a prerequisite building is blocked with a popup until at least one such
			// building exists.
			if (!string.IsNullOrEmpty(building) && Jet.Singleton<WorldObjectManager>.Instance().GetBuildingCount(building) <= 0)
			{
				MenuLayerGenericPopup.PopupData popup = new MenuLayerGenericPopup.PopupData();
				popup.m_Message = string.Format("{0} required!",Building.GetLocalisedName(building));
                popup.AddOption("OK", null, "SVG/PNG/Lozenge_Button.png");
				GenericPopup.QueuePopup(popup);
				return;
			}
		}

		if(!HasRequiredResources())
		{
			// Missing coins or resources go through the tutorial hook, then a buy popup whose
			// confirm runs OnConfirmPurchaseItems.
			TutorialStateMachine.Instance().TriggerTutorial("missingresources", () =>
			{
				AcceleratePopup.Instance().BuyResourcePopup(GetResources(), GetEnergyCost(), OnConfirmPurchaseItems);

			});
			return;
		}

		EventManager.Instance().TriggerEvent("task_start", null);
        AudioManager.Instance().PlaySFX("GUI_Accept");

		// If we're a task challenge then we only send the success callback
		if(mode != Mode.TaskChallenge)
		{
			// Send analytics on how many people we allocated to the task
			Analytics.PeopleAllocated(mode.ToString(),selectedPeople.Count);
			
			// Spend the resources
			List<RequiredResource> resources = GetResources();
			for(int i = 0; i < resources.Count; i++)
			{
				// Only resources flagged as consumed are deducted; the others just have to be
				// held.
				if(resources[i].m_Consumed)
					PlayerProfile.Instance().AddResource(resources[i].m_ID, -resources[i].m_Amount);
			}

			// Spend the coins
			PlayerProfile.Instance().SpendCoins(GetEnergyCost());

			// Whoosh back to the base
			MenuSystem.Instance().StartMenu(menuToReturnToConfirm);
		}

		// Passes the menu's own selectedPeople list, which the next Init clears, so a callback
		// that keeps it must copy it. Quest mode reaches this point without spending anything or
		// changing menu.
		if(successCallback != null)
			successCallback(selectedPeople, CalculateTimeRequired());
	}

	public void Cancel()
	{
		// The failure callback runs before returning to the previous menu.
		if(failureCallback != null)
			failureCallback();

		AudioManager.Instance().PlaySFX("GUI_Cancel");

		MenuSystem.Instance().Back();
    }

	public bool IsAssigned(int ID)
	{
		Person person = peoplePool.Find(x=>x.Id==ID);
		return person != null && selectedPeople.Contains(person);
	}

	public bool AssignPerson(ScrollMenuItem item, int ID)
	{
		// Refused while the panel animates, when every slot is full, for an unknown id, or for a
		// person below the minimum level who is not already assigned.
		if(scrollPanel.Animating) return false;

		if(personSlots.Count > selectedPeople.Count)
		{
			Person person = peoplePool.Find(x=>x.Id==ID);
			if(person != null)
			{
				if(person.GetSkillLevel(GetRequiredSkill()) < GetMinimumSkillLevel() && skillIncreased == false && IsAssigned(ID) == false)
				{
					Debug.Log(person.Name + " is too low level");
					return false;
				}
                

				// Tapping someone already selected does not add them twice, but still moves the
				// item and refreshes.
				if(IsAssigned(ID) == false)
					selectedPeople.Add(person);

				scrollPanel.MoveToBottom(item);
				RefreshState();
				skillIncreased = false;

                // The sound index is the count after adding, so the first assignment plays
                // GUI_Assign1.
                AudioManager.Instance().PlaySFX(string.Format("GUI_Assign{0}",selectedPeople.Count));
				return true;
			}
		}
		return false;
	}

	public void RemovePerson(int ID)
	{
		if(scrollPanel.Animating) return;

		Person person = peoplePool.Find(x=>x.Id==ID);
		if(person != null)
		{
            // Uses the count before removal, so removing the only person plays GUI_Remove1.
            AudioManager.Instance().PlaySFX(string.Format("GUI_Remove{0}",selectedPeople.Count));

			selectedPeople.Remove(person);
			// Re-sorting puts the removed person back among the unselected groups; RefreshPeople
			// then rebinds the items in that order.
			SortPeople();
            RefreshPeople();
            
            RefreshState();
        }
	}

	void RefreshSlots()
	{
		for(int i = 0; i < personSlots.Count; i++)
		{
			if(i < selectedPeople.Count)
			{
				Person person = selectedPeople[i];
				personSlots[i].Refresh(person.Id);
			}
			else
			{
				// -1 marks an empty slot.
				personSlots[i].Refresh(-1);
			}
		}
	}

	bool HasRequiredResources()
	{
		Debug.Log("Has required called");
		bool hasResources = true;
		bool hasEnergy = true;

		// Fails if any single resource is short or if the coins are below the cost.
		List<RequiredResource> resources = GetResources();
		for(int i = 0; i < resources.Count; i++)
		{
			if(resources[i].m_Amount > PlayerProfile.Instance().GetResource(resources[i].m_ID))
			{
				hasResources = false;
				break;
			}
		}

		if(GetEnergyCost() > PlayerProfile.Instance().GetCoins())
		{
			hasEnergy = false;
		}

		return hasResources && hasEnergy;
	}

	void RefreshState()
	{
		// Set the time
		int selected = selectedPeople.Count;
		int secs = CalculateTimeRequired();

		if(selected == 0)
			timeLabel.text = DictionaryManager.GetPhraseFromDefultDictionary("NoPeopleAssigned").ToUpper();
		else
		{
			switch(mode)
			{
			
				case Mode.TaskChallenge:
					// For quests the rounded value is shown as a success percentage.
					timeLabel.text = DictionaryManager.GetPhraseFromDefultDictionary ("SuccessChanceLabel")+ secs.ToString() +"%";
					break;
				default:
					timeLabel.text = FormatTime(secs); 
				break;
			}
		}

		RefreshSlots();
		// Start opens once at least requiredPeople are selected.
		startTaskButton.interactable = selected >= requiredPeople;
	}

	public static string FormatTime(int time)
	{
		// Times longer than a day (86400 s) switch to a day-hour-minute format; exactly one day
		// still uses hours, minutes and seconds.
		if(time > 86400)
			return SVGText.FormatNumber(time, SVGTextNumberFormat.SVGTextNumberFormat_dDD_hHH_mMM);
		return SVGText.FormatNumber(time, SVGTextNumberFormat.SVGTextNumberFormat_hHH_mMM_sSS);
	}
}
