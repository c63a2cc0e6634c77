/*
 * Holds the game's tuning values, read from the GameSettings economy table through a single
 * instance created on first use. LoadDatabase only starts an asynchronous load. Process then
 * copies each named row's Value into a field, scaling percentage entries to fractions, and builds
 * lookup tables from groups of rows whose keys share a text fragment. The remaining methods read
 * those fields and tables, so their results mean something only after Process has run.
 */
using System.Collections.Generic;
using UnityEngine;



public class GameSettingsDatabase : CSVDatabase
{
	/// <summary>
	/// Created on the first call to Instance and shared by every caller after that; the private
	/// constructor keeps other code from making its own.
	/// </summary>
	static GameSettingsDatabase s_Instance = null;

	public int m_QuestCooldown;
    public int m_StartingCoins;
    public int m_StartingPremiumCoins;
    public int m_MinimumPeople;
    public float m_MoraleWarningThreshold;
    public float m_MoraleDepletionRate;
    public float m_MoraleDepletionAmount;
    public int m_MoraleDepletionActiveDay = 1;
    public int m_MoraleBoost;
    /// <summary>
    /// These are premium-currency rates per second and per coin, reached only through
    /// GetSecondsToPremium and GetCoinsToPremium.
    /// </summary>
    float m_SecondToPremium;
    float m_CoinsToPremium;

    public int m_GatherEnergyCost;
    public int m_GatherSpawnAmountEarly;
    public int m_GatherSpawnAmount;
    public int m_GatherSpawnEarlyDay = 1;
    public int m_GatherSpawnTimer;
    public int m_PCtoSaveCharacter;
    public float m_PCtoSaveDayModifier;

    public int m_HarvestSpawnTimer = 60;

    public float m_BuildingDamageThreshold;
    public float m_RepairPerSecond;
    public float m_ProductionSpeedPenalty;
    public float m_DamageBarHidden;
    public float m_DamageBarGreen;
    public float m_DamageBarOrange;
    public int m_BuildSkillEarnedForRepairComplete;

    public int m_MaxPCSkippable = 25;

    public Dictionary<string, int> m_StartingItems = new Dictionary<string, int>();

	/// <summary>
	/// Maps skill-level thresholds to a bonus chance. SetupSkillBonuses inserts them in ascending
	/// key order, and GetBonusChance depends on that order.
	/// </summary>
	public Dictionary<int, int> m_SkillPercentages = new Dictionary<int, int>();
    /// <summary>
    /// Maps morale percentages to a chance of leaving. The keys are inserted in descending order
    /// for GetLeaveChance.
    /// </summary>
    Dictionary<int, int> m_LeaveChances = new Dictionary<int, int>();
    /// <summary>
    /// GetTimeBonus and GetSkillBonus clamp counts to 1..5 before indexing, so each group needs
    /// five rows to serve counts of five or more.
    /// </summary>
    List<int> m_TimeBonus = new List<int>();
	List<int> m_SkillBonus = new List<int>();

	public int m_ReplayDayCost = 10;
	public int m_ResetGameCost = 1;
	/// <summary>
	/// Thirty minutes expressed in seconds; Process replaces it.
	/// </summary>
	public int m_DefaultResourceTimeCost = (30 * 60);
	/// <summary>
	/// Holds one rollback cost per day, indexed by day minus one.
	/// </summary>
	List<int> m_ReplayCostList = new List<int>();

    public int m_BankruptOfferThreshold;
    public int m_BankruptEnergyReward;

    GameSettingsDatabase() { }

    public static GameSettingsDatabase Instance()
    {
        if (s_Instance == null)
        {
            s_Instance = new GameSettingsDatabase();
        }

        return s_Instance;
    }

    public override void LoadDatabase()
    {
        // kick off async loading of the database
        Game.Instance().StartExternalCoroutine(LoadDatabaseAsync("Database/EconomyDatabase.GameSettings"));
    }

    /// <summary>
    /// Each getter used here returns 0 for a missing key, so an absent row sets its field to zero
    /// and replaces any default written in the field declaration.
    /// </summary>
    protected override void Process ()
    {
        m_QuestCooldown = GetInteger("QUEST_COOLDOWN_TIME_SEC");
        m_StartingCoins = GetInteger("STARTING_COINS");
        m_StartingPremiumCoins = GetInteger("STARTING_PREMIUM");
        m_MinimumPeople = GetInteger("MoraleMinimumNumberOfCharacters");
        // The table stores whole percentages, and multiplying by 0.01 turns 15 into 0.15.
        m_MoraleDepletionAmount = GetInteger("MoraleDepletionAmount") * 0.01f;
        m_MoraleDepletionRate = GetInteger("MoraleDepletionRate") * 0.01f;
        m_MoraleWarningThreshold = GetInteger("MoraleWarningThreshold") * 0.01f;
        m_MoraleDepletionActiveDay = GetInteger("MoraleDepletionActiveFromDay");
        m_MoraleBoost = GetInteger("MoraleBoost");
        m_SecondToPremium = GetNumber("SECOND_TO_PREMIUM");
        m_CoinsToPremium = GetNumber("COIN_TO_PREMIUM");
        m_GatherEnergyCost = GetInteger("SCAVENGABLES_ENERGY_COST");
        m_GatherSpawnEarlyDay = GetInteger("SCAVENGABLES_EARLY_GAME_Day");
        m_GatherSpawnAmountEarly = GetInteger("SCAVENGABLES_MIN_COUNT_EARLY_GAME");
        m_GatherSpawnAmount = GetInteger("SCAVENGABLES_MIN_COUNT_LATE_GAME");
        m_GatherSpawnTimer = GetInteger("SCAVENGABLES_RESPAWN_TIME_SEC");
        m_PCtoSaveCharacter = GetInteger("PC_ToSaveACharacter");
        m_PCtoSaveDayModifier = GetNumber("PC_ToSaveACharacterDayModifier");
        m_ReplayDayCost = GetInteger("ReplayDay");
        m_ResetGameCost = GetInteger("ResetGame");
        m_DefaultResourceTimeCost = GetInteger("SECONDS_ASSUMED_NON_CRAFTABLE_RESOURCE");
        m_MaxPCSkippable = GetInteger("INCENTIVISED_ADVERT_MAX_PREMIUM_COST");
        // GetNumber keeps fractional percentages before the same scaling, so 2.5 becomes 0.025.
        m_BuildingDamageThreshold = GetNumber("BuildingDamageThreshold") * 0.01f;
        m_RepairPerSecond = GetNumber("Repair%PerSecond") * 0.01f;
        m_ProductionSpeedPenalty = GetNumber("ProductionSpeedPenalty%") * 0.01f;
        m_DamageBarHidden = GetNumber("DamageBarHidden") * 0.01f;
        m_DamageBarGreen = GetNumber("DamageBarGreen") * 0.01f;
        m_DamageBarOrange = GetNumber("DamageBarOrange") * 0.01f;
        m_BuildSkillEarnedForRepairComplete = GetInteger("BuildSkillEarnedForRepairComplete");
        m_BankruptOfferThreshold = GetInteger("BankruptOfferThreshold");
        m_BankruptEnergyReward = GetInteger("BankruptEnergyReward");

        // The tables are built after the scalar fields. Dictionary.Add throws on a key already
        // present, so a repeated key within the StartingItems, SkillLevelBonus or
        // MoraleChanceOfLeaving group makes its Setup call fail.
        SetupStartingItems();
        SetupTimeBonus();
        SetupSkillBonus();
        SetupSkillBonuses();
        SetupLeaveThresholds();
        SetupRollbackValues();
    }

    public int GetGatherSpawnAmount(int day)
    {
        // A day counts as early up to and including m_GatherSpawnEarlyDay. With that set to 3, day
        // 3 gives the early amount and day 4 gives the late one.
        return day <= m_GatherSpawnEarlyDay ? m_GatherSpawnAmountEarly : m_GatherSpawnAmount;
    }

    public int GetSecondsToPremium(int seconds)
    {
        // Rounds up. At a rate of 0.01, 150 seconds gives 1.5, which is returned as 2.
        return Mathf.CeilToInt(seconds * m_SecondToPremium);
    }

    public int GetCoinsToPremium(int coins)
    {
        return Mathf.CeilToInt(coins * m_CoinsToPremium);
    }

	public int GetTimeBonus(int count)
	{
		// Clamps count to 1..5 and turns it into a zero-based index. A count of 0 or 1 maps to
		// index 0, 3 maps to 2, and 9 maps to 4.
		int index = Mathf.Max(0, Mathf.Min(count, 5) - 1);
		return m_TimeBonus[index];
	}

	public int GetSkillBonus(int count)
	{
		int index = Mathf.Max(0, Mathf.Min(count, 5) - 1);
		return m_SkillBonus[index];
	}

    /// <summary>
    /// Keeps the value of the last key the level reaches, which is the highest one because the keys
    /// are ascending. With keys 0, 5 and 10 holding 2, 4 and 8, a level of 7 returns 4, and a level
    /// below every key returns 0.
    /// </summary>
    public int GetBonusChance(float skillLevel)
    {
        int bonusChance = 0;
        foreach (int key in m_SkillPercentages.Keys)
        {
            if (skillLevel >= key)
            {
                bonusChance = m_SkillPercentages[key];
            }
        }

        return bonusChance;
    }

    public int GetLeaveChance(float current, int max)
    {
        int leaveChance = 0;
        foreach (int key in m_LeaveChances.Keys)
        {
            // Each key is a percentage of max, rounded up, and the last threshold that current
            // does not exceed wins. With max 10 and keys 50 then 20 holding 10 and 40, a current
            // of 2 first matches 5 and then 2, so it returns 40.
            float per = Mathf.Ceil(max * (key * 0.01f));
            if (current <= per)
            {
                leaveChance = m_LeaveChances[key];
            }
        }

        return leaveChance;
    }

	public int GetRollBackCost(int day)
	{
		// Day is one-based, so day 1 reads the first Rollback row. Day 0, or a day past the row
		// count, throws.
		return m_ReplayCostList[day - 1];
	}

    void SetupStartingItems()
    {
        // The Key column names the item and the Value column gives its amount.
        var pairs = GetGroup("StartingItems");
        for(int i = 0; i < pairs.Count; ++i)
        {
            m_StartingItems.Add(pairs[i].GetString("Key"), pairs[i].GetInteger("Value"));
        }
    }

    void SetupSkillBonuses()
    {
        var pairs = GetGroup("SkillLevelBonus");
        // Sorts by numeric key, ascending.
        pairs.Sort((CSVDatabase.CSVRow a, CSVDatabase.CSVRow b) =>
        {
            return a.GetInteger("Key").CompareTo(b.GetInteger("Key"));
        });

        for(int i = 0; i < pairs.Count; ++i)
        {
            m_SkillPercentages.Add(pairs[i].GetInteger("Key"), pairs[i].GetInteger("Value"));
        }
    }

    void SetupLeaveThresholds()
    {
        var pairs = GetGroup("MoraleChanceOfLeaving");
        // Negating the comparison sorts descending.
        pairs.Sort((CSVDatabase.CSVRow a, CSVDatabase.CSVRow b) =>
        {
            return a.GetInteger("Key").CompareTo(b.GetInteger("Key")) * -1;
        });
        for(int i = 0; i < pairs.Count; ++i)
        {
            m_LeaveChances.Add(pairs[i].GetInteger("Key"), pairs[i].GetInteger("Value"));
        }
    }

    void SetupTimeBonus()
    {
        // Not sorted, so each bonus's position follows the order in which GetGroup enumerates the
        // rows.
        var pairs = GetGroup("TimeBonus");
        for(int i = 0; i < pairs.Count; ++i)
        {
            m_TimeBonus.Add(pairs[i].GetInteger("Value"));
        }
    }

    void SetupSkillBonus()
	{
		var pairs = GetGroup("SkillBonus");
		for(int i = 0; i < pairs.Count; ++i)
		{
			m_SkillBonus.Add(pairs[i].GetInteger("Value"));
		}
	}

	void SetupRollbackValues()
	{
		var pairs = GetGroup("Rollback");
		for(int i = 0; i < pairs.Count; ++i)
		{
			m_ReplayCostList.Add(pairs[i].GetInteger("Value"));
		}
	}

    /// <summary>
    /// A row matches when the group name appears anywhere in its key, not only at the start. The
    /// result follows the enumeration order of m_Rows.
    /// </summary>
    List<CSVDatabase.CSVRow> GetGroup(string group)
    {
        List<CSVDatabase.CSVRow> pairs = new List<CSVDatabase.CSVRow>();
        foreach(string key in m_Rows.Keys)
        {   
            if (key.Contains(group))
            {
                pairs.Add(m_Rows[key]);
            }
        }

        return pairs;
    }

    /// <summary>
    /// These helpers read the Value column of the row named by key. When no such row exists they
    /// fall back to an empty string or zero, which callers cannot tell apart from a stored empty or
    /// zero value.
    /// </summary>
    string GetString(string key)
    {
        CSVDatabase.CSVRow row = null;

        if (m_Rows.TryGetValue(key, out row))
        {
			return row.GetString("Value");
		}

		return string.Empty;
	}
	int GetInteger(string key)
	{
		CSVDatabase.CSVRow row = null;

		if (m_Rows.TryGetValue(key, out row))
		{
			return row.GetInteger("Value");
		}

		return 0;
	}
    float GetNumber(string key)
    {
   		CSVDatabase.CSVRow row = null;

		if (m_Rows.TryGetValue(key, out row))
		{
			return row.GetNumber("Value");
		}

		return 0.0f;
    }

    public class SkillData
	{
		public int startingLevel = 1;
		public int min = 1;
		public int max = 1;
	}
    
}
