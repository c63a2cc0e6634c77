/*
 * Loads daily rewards, each valid for a span of challenge days, and runs the flow of offering one.
 * CheckDailyReward stores a picked reward ID in the player profile when none is pending and the
 * game day is past the last shown one. CheckShowDailyReward then switches the challenge state
 * once. ShowReward builds a popup whose OK option calls GiveReward, which grants the reward,
 * clears the pending ID and returns to the Normal state. currentReward and shownReward carry state
 * between these steps.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Jet;

public class DailyReward
{	
	public string m_ID = string.Empty;
	public int m_DayMin;
	public int m_DayMax;
	public string m_Type = string.Empty;
	public int m_MoraleBoost;
	public int m_PremiumReward;

	public string m_Reward = string.Empty;
	public int m_RewardAmount;
}

public class DailyRewardDatabase : CSVDatabase{
	
	private static DailyRewardDatabase s_Instance = null;

	private List<DailyReward> m_Data = new List<DailyReward> ();
	
	private DailyRewardDatabase(){}

	/// <summary>
	/// ShowReward sets this just before the popup is queued, and GiveReward grants from it.
	/// </summary>
	private DailyReward currentReward;
	/// <summary>
	/// Stops CheckShowDailyReward from changing state again until GiveReward resets it.
	/// </summary>
	private bool shownReward = false;
	
	public static DailyRewardDatabase Instance(){
		if (s_Instance == null){
			s_Instance = new DailyRewardDatabase();
		}
		return s_Instance;
	}
	
	public override void LoadDatabase(){
		Game.Instance().StartExternalCoroutine(LoadDatabaseAsync("Database/EconomyDatabase.DailyRewards"));	
	}
	
	/// <summary>
	/// Skips comment rows, whose ID starts with //, and rows without an ID; the day bounds default
	/// to 0.
	/// </summary>
	protected override void ParseRow(CSVRow entry)
	{
		string id = entry.GetString("ID");
		if (!string.IsNullOrEmpty(id) && !id.StartsWith("//"))
		{
			DailyReward reward = new DailyReward();
			reward.m_ID = entry.GetString("ID");
			reward.m_DayMin= entry.GetInteger("DayMin", 0);
			reward.m_DayMax= entry.GetInteger("DayMax", 0);
			reward.m_Type= entry.GetString("Type");
			reward.m_MoraleBoost = entry.GetInteger("MoraleBoostPerPerCharacter", 0);
			reward.m_PremiumReward = entry.GetInteger("Premium", 0);
			reward.m_Reward = entry.GetString("Item1");
			reward.m_RewardAmount = entry.GetInteger("Item1Amount", 0);

			m_Data.Add(reward);
		}
	}
	
	public DailyReward GetReward(string id){
		return m_Data.Find (x=>x.m_ID == id);
	}

	public void CheckDailyReward()
	{
		if (string.IsNullOrEmpty (PlayerProfile.Instance ().m_DailyReward) && PlayerProfile.Instance ().LastShownGameDay () < PlayerProfile.Instance ().GetGameDay ()) {
			DailyReward reward = PickReward ();
			if (reward != null) {
				PlayerProfile.Instance ().m_DailyReward = reward.m_ID;
			}
		}
	}

	public void CheckShowDailyReward()
	{
		if (!shownReward && !string.IsNullOrEmpty(PlayerProfile.Instance().m_DailyReward)) {
			ChallengeStateMachine.Instance().ChangeState(ChallengeState.DailyReward);
			shownReward = true;
		}
	}

	/// <summary>
	/// Uses the current challenge day, and the bounds are inclusive. On day 3, with rows spanning
	/// 1-5, 3-3 and 6-9, one of the first two is chosen with equal chance, because the integer
	/// Random.Range excludes its upper bound. Returns null when there is no challenge data or no
	/// match.
	/// </summary>
	public DailyReward PickReward()
	{
		DailyReward reward = null;
		ChallengeProgressData progressData = PlayerProfile.Instance ().GetCurrentChallengeData ();
		if (progressData != null) {
			int day = PlayerProfile.Instance ().GetCurrentChallengeData ().GetCurrentDay ();

			List<DailyReward> rewards = m_Data.FindAll (x => day >= x.m_DayMin && day <= x.m_DayMax);

			if (rewards.Count > 0) {
				reward = rewards[UnityEngine.Random.Range(0, rewards.Count)];
			}
		}
		return reward;
	}

	/// <summary>
	/// Adds the premium coins and the resource, and adds the morale boost to each living person who
	/// is not leaving. It then calls SaveGameDay, clears the pending ID and resets shownReward so
	/// the next reward can show.
	/// </summary>
	private void GiveReward(MenuLayerGenericPopup.PopupData data)
	{		
		PlayerProfile.Instance().SetPremiumCoins(PlayerProfile.Instance().GetPremiumCoins() + currentReward.m_PremiumReward);
		ParticleRewardController.Instance().MettleParticles(currentReward.m_PremiumReward);
			
		PlayerProfile.Instance().AddResource(currentReward.m_Reward, currentReward.m_RewardAmount);
		
		List<Person> people = Singleton<PeopleManager>.Instance().GetAllPeople();
		for (int i=0; i<people.Count; ++i)
		{
			Person p = people[i];
			if (p != null && !p.m_IsDead && !p.m_IsLeaving)
			{
				p.AddToSkillLevel("Morale", currentReward.m_MoraleBoost);
			}
		}

		PlayerProfile.Instance ().SaveGameDay ();
		PlayerProfile.Instance ().m_DailyReward = string.Empty;

		shownReward = false;
		ChallengeStateMachine.Instance().ChangeState(ChallengeState.Normal);
	}

	public void ShowReward()
	{
		if (!string.IsNullOrEmpty (PlayerProfile.Instance ().m_DailyReward)) {
			DailyReward reward = GetReward (PlayerProfile.Instance ().m_DailyReward);
			if (reward != null) {
				currentReward = reward;
				Singleton<WorldObjectManager>.Instance ().CancelCurrentSelection ();
				MenuLayerGenericPopup.PopupData data = new MenuLayerGenericPopup.PopupData ();

				// Only positive amounts appear as popup items.
				if (reward.m_PremiumReward > 0) {
					data.AddItem (RewardType.Premium, string.Empty, reward.m_PremiumReward);
				}

				if (reward.m_MoraleBoost > 0) {
					data.AddItem (RewardType.Morale, string.Empty, reward.m_MoraleBoost);
				}

				if (reward.m_RewardAmount > 0) {
					data.AddItem (RewardType.Resource, reward.m_Reward, reward.m_RewardAmount);
				}

				data.AddOption ("OK", GiveReward, "SVG/PNG/Lozenge_Button.png");

				ChallengePopup.QueueDailyRewardPopup (data);
				SetCrateVisible(false);
			}
		}
	}

	public void SetCrateVisible(bool value)
	{
		List<Building> buildings = Singleton<WorldObjectManager>.Instance().GetBuildingsByType(typeof(Crate));
		for (int i=0; i<buildings.Count; ++i) {
			Crate crate = (Crate)buildings [i];
			crate.SetVisible (value);
		}
	}
}
