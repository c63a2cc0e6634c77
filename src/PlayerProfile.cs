/*
 * Holds the player's persistent save state as a lazily created singleton: two coin balances, a
 * clock, season and language settings, tutorial progress, and a list of per-day challenge progress
 * entries. The last entry in that list is treated as the current challenge, and resource reads and
 * writes are forwarded to it, so they only take effect once an entry exists. Serialize and
 * DeSerialize move the fields to and from a JObject under fixed keys, and each ends with the base
 * SaveGame call. Update advances game time by frame delta scaled by the debug speed and ticks the
 * current entry. Reset restores season, reward, time, history and tutorial state to starting
 * values.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using UnityEngine;

using Jet;
using SyraDex;

using Debug = Jet.Debug;


// Persistent Save Data
public class PlayerProfile : SaveGame
{
    /// <summary>
    /// Private, so Instance is the only way to create the profile, and the debug menu items are
    /// registered when Instance first runs. The minus items go through the setters, so a balance
    /// below 50 clamps to 0 instead of going negative.
    /// </summary>
    private PlayerProfile()
    {
		SaveGame.SetVersionString(string.Empty);

        Singleton<DebugMenu>.Instance().AddDebugMenuItem("CHEATS/COINS", "+99999 Coins", () => { this.SetCoins(this.GetCoins() + 99999); });
        Singleton<DebugMenu>.Instance().AddDebugMenuItem("CHEATS/COINS", "+99999 Premium", () => { this.SetPremiumCoins(this.GetPremiumCoins() + 99999); });

        Singleton<DebugMenu>.Instance().AddDebugMenuItem("CHEATS/COINS", "+50 Coins", () => { this.SetCoins(this.GetCoins() + 50); });
        Singleton<DebugMenu>.Instance().AddDebugMenuItem("CHEATS/COINS", "+50 Premium", () => { this.SetPremiumCoins(this.GetPremiumCoins() + 50); });

        Singleton<DebugMenu>.Instance().AddDebugMenuItem("CHEATS/COINS", "-50 Coins", () => { this.SetCoins(this.GetCoins() - 50); });
        Singleton<DebugMenu>.Instance().AddDebugMenuItem("CHEATS/COINS", "-50 Premium", () => { this.SetPremiumCoins(this.GetPremiumCoins() - 50); });

        Singleton<DebugMenu>.Instance().AddDebugMenuItem("CHEATS/COINS", "Coins = 0", () => { this.SetCoins(0); });
        Singleton<DebugMenu>.Instance().AddDebugMenuItem("CHEATS/COINS", "Premium = 0", () => { this.SetPremiumCoins(0); });

        // Speed items only change the multiplier that Update applies to Time.deltaTime; with x10,
        // one real second adds ten seconds to m_GameTime while time is running.
        Singleton<DebugMenu>.Instance().AddDebugMenuItem("CHEATS/SPEED", "Normal", () => { SetSpeed(1.0f); });
        Singleton<DebugMenu>.Instance().AddDebugMenuItem("CHEATS/SPEED", "x2", () => { SetSpeed(2.0f); });
        Singleton<DebugMenu>.Instance().AddDebugMenuItem("CHEATS/SPEED", "x5", () => { SetSpeed(5.0f); });
        Singleton<DebugMenu>.Instance().AddDebugMenuItem("CHEATS/SPEED", "x10", () => { SetSpeed(10.0f); });
        Singleton<DebugMenu>.Instance().AddDebugMenuItem("CHEATS/SPEED", "x100", () => { SetSpeed(100.0f); });
    }
    ~PlayerProfile()
    {
    }

    /// <summary>
    /// Returns 0 when no challenge entry exists, so callers can't tell a missing entry from an
    /// empty stock.
    /// </summary>
    public int GetResource( string id ) 
    {
        if (GetCurrentChallengeData() != null)
        {
            return GetCurrentChallengeData().GetResource(id);
        }

        return 0;
    }

    /// <summary>
    /// Dropped without effect when no challenge entry exists.
    /// </summary>
    public void SetResource( string id, int amount ) 
    {
        if (GetCurrentChallengeData() != null)
        {
            GetCurrentChallengeData().SetResource(id, amount); 
        }
    }

    public void AddResource(string id, int amount)
    {
        // Only gains are reported to analytics; a negative amount changes the stock without a
        // report.
        if ( amount > 0 )
        {
            Analytics.ResourceCollect(id, amount);
        }

        // Reads through GetResource, so with no entry this sums against 0 and the null check below
        // then discards the result. Example: stock 10 with amount -3 stores 7 and reports nothing.
        amount = GetResource(id) + amount;

        if (GetCurrentChallengeData() != null)
        {
            GetCurrentChallengeData().SetResource(id, amount);
        }
    }

	/// <summary>
	/// The current entry is the last element of the list; this returns null while the list is
	/// empty.
	/// </summary>
	public ChallengeProgressData GetCurrentChallengeData()
	{

        ChallengeProgressData returnValue = null;

        if (m_ProgressDataList.Count > 0)
		{
            returnValue = m_ProgressDataList[m_ProgressDataList.Count - 1];
		}

        return returnValue;
	}

    /// <summary>
    /// Any out-of-range index, negative ones included, gives null rather than throwing.
    /// </summary>
    public ChallengeProgressData GetChallengeData(int index)
    {
        if (index < m_ProgressDataList.Count && index >= 0)
        {
            return m_ProgressDataList[index];
        }

        return null;
    }

    public ChallengeProgressData[] GetChallengeData()
    {
        return m_ProgressDataList.ToArray();
    }

    /// <summary>
    /// Returns the count, which is one past the index of the current entry: with three entries it
    /// returns 3 while the current one sits at index 2.
    /// </summary>
    public int GetLatestChallengeDataIndex()
    {
        return m_ProgressDataList.Count;
    }

    /// <summary>
    /// Drops every earlier entry, so the new data becomes both the only entry and the current one.
    /// </summary>
    public void SetCurrentChallengeData(ChallengeProgressData data)
    {
        m_ProgressDataList.Clear();
        m_ProgressDataList.Add(data);
    }

    /// <summary>
    /// Appending makes the new data the current entry, since the current entry is the last one.
    /// </summary>
    public void AddNewChallengeData(ChallengeProgressData data)
    {
        m_ProgressDataList.Add(data);
    }

    /// <summary>
    /// Keeps the first day entries and resets the last one kept. Example: with five entries and day
    /// 2, RemoveRange drops indexes 2 to 4 and ResetDay runs on index 1. Day must be between 1 and
    /// the count: above the count RemoveRange throws, and 0 empties the list so the index on the
    /// next line fails.
    /// </summary>
    public void ResetChallengeData(int day)
    {
        m_ProgressDataList.RemoveRange(day, m_ProgressDataList.Count - day);
        ChallengeProgressData data = m_ProgressDataList[m_ProgressDataList.Count - 1];
        data.ResetDay();
    }

    /// <summary>
    /// Counts completed challenges over every stored entry, looking up each entry's scenario by the
    /// current season and that entry's own day, so the total covers all days kept in the list, not
    /// only the current one.
    /// </summary>
    public int GetStarCount()
    {
        int value = 0;

        for ( int i=0 ; i < m_ProgressDataList.Count ; i++ )
        {
            ChallengeProgressData progressData = m_ProgressDataList[i] ;
            ScenarioData scenarioData = ScenarioDatabase.Instance().GetScenario( m_Season, progressData.GetCurrentDay() );

            for (int j = 0; j < scenarioData.m_Challenges.Count; j++)
            {
                if (progressData.GetQuestCompleted(scenarioData.m_Challenges[j]))
                {
                    value++;
                }
            }
        }

        return value;
    }

    /// <summary>
    /// Returns the live list, so changes made by the caller are what gets saved.
    /// </summary>
    public List<SeasonHistory> GetSeasonHistory()
    {
        return m_SeasonHistory;
    }

    // ========= PREMIUM COINS =========
    public bool SpendPremiumCoins( int amount )
    {
        // Fails without change when the balance is short; spending exactly the balance is allowed
        // and leaves 0.
        if (m_PremiumCoins < amount)
            return false;
        m_PremiumCoins -= amount;
        return true;
    }

    /// <summary>
    /// Negative values clamp to 0, which the debug minus items rely on.
    /// </summary>
    public void SetPremiumCoins(int premiumCoins)
    {
        if (premiumCoins < 0)
            premiumCoins = 0;
        m_PremiumCoins = premiumCoins;
    }

    public int GetPremiumCoins()
    {
        return m_PremiumCoins;
    }

    // ========= COINS =========
    public bool SpendCoins(int amount)
    {
        if (m_Coins < amount)
            return false;
        m_Coins -= amount;
        return true;
    }

    /// <summary>
    /// Unlike SetCoins, this adds without clamping.
    /// </summary>
    public void AddCoins(int amount)
    {
        m_Coins += amount;
    }

    public void SetCoins(int coins)
    {
        if (coins < 0)
            coins = 0;
        m_Coins = coins;
    }

    public int GetCoins()
    {
        return m_Coins;
    }

    /// <summary>
    /// Created on the first call, so that caller also triggers the constructor's debug menu
    /// registration.
    /// </summary>
    public static PlayerProfile Instance()
    {
        if (s_Instance == null)
        {
            s_Instance = new PlayerProfile();
        }
        return s_Instance;
    }

    public int GetGameTime()
    {
        // Game time in whole seconds: the float accumulator is truncated and then the fast-forward
        // offset is added, so FastForwardTime moves this value even while time is paused.
        return (int)m_GameTime + m_TimeOffset;
    }

    public DateTime GetGameDateTime()
    {
        return PlatformUtils.GetTime() + new TimeSpan(0, 0, m_TimeOffset);
    }

    /// <summary>
    /// Adds the epoch start hour, in seconds, to game time before converting to whole days, and
    /// drops the fraction. Example: 90000 game seconds with an epoch hour of 6 gives 90000 + 21600
    /// = 111600 seconds, about 1.29 days, which becomes day 1.
    /// </summary>
    public int GetGameDay()
    {
        int total = GetGameTime() + (int)TimeSpan.FromHours(PlatformUtils.GetEpochStart().Hour).TotalSeconds;
        return (int)TimeSpan.FromSeconds(total).TotalDays;
    }

    /// <summary>
    /// Uses the device UTC clock plus the offset, not m_GameTime, and counts down to the next
    /// midnight. Example: at 22:30:15 the added span is one day minus 22:30:15, which is 01:29:45,
    /// so the result is 5385 seconds.
    /// </summary>
    public int GetTimeLeftCurrentGameDay()
    {
        DateTime now = DateTime.UtcNow + new TimeSpan(0, 0, m_TimeOffset);
        DateTime nextDay = now + new TimeSpan(1, -now.Hour, -now.Minute, -now.Second);
        return (int)(nextDay - now).TotalSeconds;
    }

    /// <summary>
    /// The offset accumulates across calls and is saved, so skipped time carries over between
    /// sessions.
    /// </summary>
    public void FastForwardTime(int seconds)
    {
        m_TimeOffset += seconds;
    }

    private void SetSpeed(float value)
    {
        m_Speed = value;
    }

    /// <summary>
    /// Only assigned by Instance.
    /// </summary>
    private static PlayerProfile s_Instance = null;


    // Variables
    private int m_Coins = 0;

    private int m_PremiumCoins = 0;

    /// <summary>
    /// Seconds of play, advanced in Update only while m_IncreaseGameTime is true, and saved under
    /// the m_GameTime key.
    /// </summary>
    private float m_GameTime = 0.0f;
    /// <summary>
    /// Starts false, so game time stays still until PauseGameTime(false) is called.
    /// </summary>
    private bool m_IncreaseGameTime = false;
    private float m_Speed = 1.0f;

    /// <summary>
    /// Seconds added to every time query; changed only by FastForwardTime and when loading.
    /// </summary>
    private int m_TimeOffset = 0;

    public string UserName
    {
        get { return m_UserName; }
        set { m_UserName = value; }
    }
    private string m_UserName = string.Empty;

    public int Season
    {
        get { return m_Season; }
    }
    /// <summary>
    /// Seasons start at 1; AdvanceSeason raises the value and Reset returns it to 1.
    /// </summary>
    private int m_Season = 1;
    /// <summary>
    /// Also raises the start-of-season flag, which stays set until ClearSeasonFlag, so the next
    /// level start can read it.
    /// </summary>
    public void AdvanceSeason()
    {
        m_Season++;
        m_startSeason = true;
    }
    public bool StartingNewSeason()
    {
        return m_startSeason;
    }
    public void ClearSeasonFlag()
    {
        m_startSeason = false;
    }

    private ChallengeProgressData m_CurrentChallengeProgressData;

    public string m_DailyReward = string.Empty;

    /// <summary>
    /// Saved by member name rather than number, so reordering members leaves saves valid but
    /// renaming one makes a stored choice unreadable; eNotSet means no choice has been made yet.
    /// </summary>
    public enum Language
    {
        eEnglish = 0,
        eFrench,
        eItalian,
        eGerman,
        eSpanish,
        ePortuguese,
        eBrazilianPortuguese,
        eTurkish,
        eRussian,
        eArabic,
        eNorwegian,
        eDutch,
        eNotSet
    };

    /// <summary>
    /// Only asks the device when no language is stored. Device languages without a case here, and
    /// Norwegian, Dutch and Brazilian Portuguese which never come from the device, stay eNotSet,
    /// show English, and are looked up again on the next call.
    /// </summary>
    public void AutoDetectLanguage()
    {
        if (m_UserLanguage == Language.eNotSet)
        {
            switch (Application.systemLanguage)
            {
                case SystemLanguage.English:
                    m_UserLanguage = Language.eEnglish;
                    break;

                case SystemLanguage.French:
                    m_UserLanguage = Language.eFrench;
                    break;

                case SystemLanguage.Italian:
                    m_UserLanguage = Language.eItalian;
                    break;

                case SystemLanguage.German:
                    m_UserLanguage = Language.eGerman;
                    break;

                case SystemLanguage.Spanish:
                    m_UserLanguage = Language.eSpanish;
                    break;

                case SystemLanguage.Portuguese:
                    m_UserLanguage = Language.ePortuguese;
                    break;

                case SystemLanguage.Turkish:
                    m_UserLanguage = Language.eTurkish;
                    break;

                case SystemLanguage.Russian:
                    m_UserLanguage = Language.eRussian;
                    break;

                case SystemLanguage.Arabic:
                    m_UserLanguage = Language.eArabic;
                    break;

                default:
                    m_UserLanguage = Language.eNotSet;
                    break;
            }

            Debug.Log("Language determined from device: " + Application.systemLanguage);

            Debug.Log("Language mapped to: " + m_UserLanguage);

            // Runs even when the result is eNotSet, which SetLangauge maps to the English
            // dictionary.
            SetLangauge(m_UserLanguage);
        }
        else
        {
            Debug.Log("Language determined from Player Profile: " + m_UserLanguage);
            SetLangauge(m_UserLanguage);
        }
    }

    /// <summary>
    /// Stores the choice before switching the dictionary; both Portuguese values load the same
    /// pt_brazilian dictionary.
    /// </summary>
    public void SetLangauge(Language language)
    {
        m_UserLanguage = language;

        switch (m_UserLanguage)
        {
			case Language.eFrench:
                DictionaryManager.Instance().GetDictionary().SetLanguage("french"); break;
			case Language.eItalian:
                DictionaryManager.Instance().GetDictionary().SetLanguage("italian"); break;
			case Language.eGerman:
                DictionaryManager.Instance().GetDictionary().SetLanguage("german"); break;
			case Language.eSpanish:
                DictionaryManager.Instance().GetDictionary().SetLanguage("spanish"); break;
			case Language.ePortuguese:
			case Language.eBrazilianPortuguese:
                DictionaryManager.Instance().GetDictionary().SetLanguage("pt_brazilian"); break;
			case Language.eTurkish:
                DictionaryManager.Instance().GetDictionary().SetLanguage("turkish"); break;
			case Language.eRussian:
                DictionaryManager.Instance().GetDictionary().SetLanguage("russian"); break;
			case Language.eArabic:
                DictionaryManager.Instance().GetDictionary().SetLanguage("arabic"); break;
            case Language.eNorwegian:
                DictionaryManager.Instance().GetDictionary().SetLanguage("norwegian"); break;
            case Language.eDutch:
                DictionaryManager.Instance().GetDictionary().SetLanguage("dutch"); break;
            case Language.eEnglish:
            case Language.eNotSet:
            default:
                DictionaryManager.Instance().GetDictionary().SetLanguage("english"); break;
        }

        MenuRoot.Instance().TouchAllSVG();
    }

    public Language GetLanguage()
    {
        return m_UserLanguage;
    }

    /// <summary>
    /// Unlike SetLangauge, the two Portuguese values give different names here; unset or unknown
    /// values give english.
    /// </summary>
    public string GetLanguageFlag()
    {
        var lang = GetLanguage();
        switch (lang)
        {
            case Language.eFrench:
                return "french";
            case Language.eItalian:
                return "italian";
            case Language.eGerman:
                return "german";
            case Language.eSpanish:
                return "spanish";
            case Language.ePortuguese:
                return "portuguese";
            case Language.eBrazilianPortuguese:
                return "pt-brazilian";
            case Language.eTurkish:
                return "turkish";
            case Language.eRussian:
                return "russian";
            case Language.eArabic:
                return "arabic";

            case Language.eDutch:
                return "dutch";
            case Language.eNorwegian:
                return "norwegian";

            case Language.eEnglish:
            case Language.eNotSet:
            default:
                return "english";
        }
    }

    private Language m_UserLanguage = Language.eNotSet;

    private List<ChallengeProgressData> m_ProgressDataList = new List<ChallengeProgressData>();

    private bool m_startSeason = false;
    private List<SeasonHistory> m_SeasonHistory = new List<SeasonHistory>();

    /// <summary>
    /// Last game day stored by SaveGameDay, saved under the LastShownDate key.
    /// </summary>
    private int m_GameDay = 0;

    /// <summary>
    /// Saved and loaded under the InPCID key.
    /// </summary>
    private string m_InProgressChallengeID = String.Empty;

    /// <summary>
    /// Filled from the tutorial state machine when saving and from the saved arrays when loading.
    /// </summary>
    public Dictionary<string, int> m_TutorialProgress = new Dictionary<string, int>();

    public bool m_AllowNotifications = true;
    // Functions
    protected override void Reset()
    {
        // Premium coins are only raised to the starting amount, never lowered, so a larger balance
        // survives a reset.
        base.Reset();

        if (GetPremiumCoins() < GameSettingsDatabase.Instance().m_StartingPremiumCoins)
            SetPremiumCoins(GameSettingsDatabase.Instance().m_StartingPremiumCoins);

        m_Season = 1;
        m_DailyReward = String.Empty;
        m_GameTime = 0.0f;
        m_SeasonHistory.Clear();

        m_TutorialProgress.Clear();
    }

    public void ResetProfile()
    {
        Reset();
    }

    protected override void Serialize(JObject saveData)
    {
        // The cheat flag is saved with the profile, and DeSerialize writes it back into
        // GameConfig.
        saveData["ENABLE_PROTOTYPE_MENU"] = GameConfig.GameCheats.ENABLE_PROTOTYPE_MENU;
        saveData["m_GameTime"] = m_GameTime;
        saveData["UserName"] = UserName;
        saveData["TimeOffset"] = m_TimeOffset;
        saveData["MuteMusic"] = AudioManager.Instance().IsMusicMuted();
        saveData["MuteSFX"] = AudioManager.Instance().IsSFXMuted();
        saveData["usrLang"] = this.m_UserLanguage.ToString();

        saveData["Coins"] = m_Coins;
        saveData["PremiumCoins"] = m_PremiumCoins;

        saveData["InPCID"] = m_InProgressChallengeID;

        saveData["Season"] = m_Season;

        // An empty list writes no key; loading then finds no key and leaves the list empty.
        if (m_ProgressDataList.Count > 0)
        {
            
            JArray serializedPDLs = new JArray();

            for ( int i=0 ; i < m_ProgressDataList.Count ; i++ )
            {
                ChallengeProgressData progressData = m_ProgressDataList[i];

                serializedPDLs.Add(progressData.Serialize());
            }

            saveData["ChallengeProgressData"] = serializedPDLs;
        }

        if (m_SeasonHistory.Count > 0)
        {
            JArray temp = new JArray();
            for (int i = 0; i < m_SeasonHistory.Count; i++)
            {
                SeasonHistory h = m_SeasonHistory[i];
                temp.Add(h.Serialize());
            }

            saveData["SeasonHistory"] = temp;
        }

        saveData["LastShownDate"] = m_GameDay;
        saveData["m_DailyReward"] = m_DailyReward;

        // The people manager writes its own keys into the same object.
        Singleton<PeopleManager>.Instance().Serialize(ref saveData);

        saveData["m_AllowNotifications"] = m_AllowNotifications;  

        // Without a tutorial state machine no tutorial keys are written, so that save loads with
        // empty tutorial progress.
        if (TutorialStateMachine.Instance() != null)
        {
            m_TutorialProgress = TutorialStateMachine.Instance().GetProgress();

            // Keys and values go into two arrays filled in the same loop, so index i in one pairs
            // with index i in the other.
            JArray keys = new JArray();
            JArray values = new JArray();

            foreach (KeyValuePair<string, int> entry in m_TutorialProgress)
	        {
                keys.Add(entry.Key);
                values.Add(entry.Value);
            }
            
            saveData["TutorialProgressIDS"] = keys;
            saveData["TutorialProgressValues"] = values;
        }


        saveData["AudioVolume"] = AudioManager.Instance().GetMasterVolume();

        // Base serialization runs last, after all profile keys are in place.
        base.Serialize(saveData);
    }

    protected override void DeSerialize(JObject saveData)
    {
        // Each key is optional: when one is missing, its field keeps its current value.
        if (saveData["m_GameTime"] != null)
        {
            m_GameTime = (float)saveData["m_GameTime"];
        }

        if (saveData["LastShownDate"] != null)
        {
            m_GameDay = (int)saveData["LastShownDate"];
        }

        if (saveData["m_DailyReward"] != null)
        {
            m_DailyReward = (string)saveData["m_DailyReward"];
        }

        if (saveData["ENABLE_PROTOTYPE_MENU"] != null)
        {
            GameConfig.GameCheats.ENABLE_PROTOTYPE_MENU = (bool)saveData["ENABLE_PROTOTYPE_MENU"];
        }

        if (saveData["InPCID"] != null)
        {
            m_InProgressChallengeID = (string)saveData["InPCID"];
        }


        // UserName is the only scalar read without a presence check.
        UserName = (string)saveData["UserName"];
        if (saveData["TimeOffset"] != null)
        {
            m_TimeOffset = (int)saveData["TimeOffset"];
        }
        if (saveData["MuteMusic"] != null)
        {
            AudioManager.Instance().MuteMusic((bool)saveData["MuteMusic"]);
        }

        if (saveData["MuteSFX"] != null)
        {
            AudioManager.Instance().MuteSFX((bool)saveData["MuteSFX"]);
        }

        if (saveData["Coins"] != null)
        {
            m_Coins = (int)saveData["Coins"];
        }

        if (saveData["PremiumCoins"] != null)
        {
            m_PremiumCoins = (int)saveData["PremiumCoins"];
        }

        if (saveData["Season"] != null)
        {
            m_Season = (int)saveData["Season"];
        }


        // Current Challenge Progress Data
        m_ProgressDataList.Clear();

        // The list was cleared just above, so a save without this key loads with no current
        // challenge, and resource calls then do nothing.
        if (saveData["ChallengeProgressData"] != null)
        {
            JArray serializedPDLs = saveData["ChallengeProgressData"] as JArray;
            if (serializedPDLs != null)
            {
                for (int i = 0; i < serializedPDLs.Count; i++)
                {
                    ChallengeProgressData data = new ChallengeProgressData();
                    data.DeSerialize(serializedPDLs[i]);
                    m_ProgressDataList.Add(data);
                }
            }
        }

        m_SeasonHistory.Clear();

        if (saveData["SeasonHistory"] != null)
        {
            JArray temp = saveData["SeasonHistory"] as JArray;
            if (temp != null)
            {
                for (int i = 0; i < temp.Count; i++)
                {
                    SeasonHistory history = new SeasonHistory();
                    history.DeSerialize(temp[i]);
                    m_SeasonHistory.Add(history);
                }
            }
        }


        // people
        Singleton<PeopleManager>.Instance().DeSerialize(saveData);

        // The language is matched by enum name; an unknown name is ignored and the current choice
        // kept.
        var usr = saveData["usrLang"];
        if (usr != null && Enum.IsDefined(typeof(Language), usr.ToString()))
        {
            m_UserLanguage = (Language)Enum.Parse(typeof(Language), usr.ToString());
        }


        var canNotify = saveData["m_AllowNotifications"];
        if (canNotify != null)
        {
            m_AllowNotifications = (bool)saveData["m_AllowNotifications"];
        }


        m_TutorialProgress.Clear();

        // Rebuilds progress from the parallel arrays; the loop runs over the key count, so the
        // values array must be at least as long.
        if ( saveData["TutorialProgressIDS"] != null && saveData["TutorialProgressValues"] != null)
        {
            JArray keys = saveData["TutorialProgressIDS"] as JArray;
            JArray values = saveData["TutorialProgressValues"] as JArray;

            for (int i = 0; i < keys.Count; i++)
            {
                m_TutorialProgress[(string)keys[i]] = (int)values[i];
            }
        }


        // The volume goes both to the audio manager and directly to Unity's AudioListener.volume.
        if (saveData["AudioVolume"] != null)
        {
            AudioManager.Instance().SetMasterVolume( (float)saveData["AudioVolume"] );
            AudioListener.volume = (float)saveData["AudioVolume"];
        }


        // Base deserialization runs after all profile fields are set.
        base.DeSerialize(saveData);
    }

    protected override string GetSavePath()
    {
        // The file is named TheIsland plus the version string with a .dat extension, inside
        // Unity's persistent data folder.
        return string.Format("{0}/TheIsland{1}.dat", Application.persistentDataPath, SaveGame.m_VersionString);
    }

    /// <summary>
    /// Advances game time by Time.deltaTime times m_Speed only while unpaused; the current
    /// challenge entry is updated either way.
    /// </summary>
    public void Update()
    {
        if (m_IncreaseGameTime == true)
        {
            m_GameTime += Time.deltaTime * m_Speed;
        }

        if (GetCurrentChallengeData() != null)
        {
            GetCurrentChallengeData().Update();
        }
    }

    /// <summary>
    /// Returns true only when the current scene is a fully loaded island scene, the loading screen
    /// is fully hidden, no popup is queued or shown, no menu change is in progress and the active
    /// menu is HUD; each failed check returns false at once.
    /// </summary>
    public bool IsSafeToShowPopup()
    {
        var tmp = SceneManager.Instance().GetCurrentSceneController() as SceneControllerIslandBase;
        if (tmp == null || !tmp.IsFullyLoaded())
        {
            return false;
        }

        if (!LoadingScreen.Instance().IsFullyHidden())
        {
            return false;
        }

        if (MenuRoot.Instance().IsPopupQueued())
        {
            return false;
        }

        if (MenuRoot.Instance().IsPopupShown())
        {
            return false;
        }

        if (MenuRoot.Instance().IsChangingMenu())
        {
            return false;
        }

        if (MenuRoot.Instance().GetCurrentMenuName() != "HUD")
        {
            return false;
        }

        return true;
    }

    public string GetInProgressChallengeID()
    {
        return m_InProgressChallengeID;
    }

    public void SetInProgressChallengeID( string id )
    {
        m_InProgressChallengeID = id;
    }

    public void SaveGameDay()
    {
        // Copies GetGameDay into m_GameDay, which is saved as LastShownDate and read back by
        // LastShownGameDay.
        m_GameDay = GetGameDay();
    }

    public int LastShownGameDay()
    {
        return m_GameDay;
    }

    /// <summary>
    /// Inverts the argument: true stops game time and false lets Update advance it; the comparison
    /// only skips a redundant write.
    /// </summary>
    public void PauseGameTime(bool value)
    {
        if (m_IncreaseGameTime != !value)
        {
            m_IncreaseGameTime = !value;
        }
    }

    /// <summary>
    /// Unlike the parameterless overload, this creates and appends an entry for a season that has
    /// none, so a lookup also grows the saved history.
    /// </summary>
    public SeasonHistory GetSeasonHistory(int season)
    {
        SeasonHistory seasonHistory = m_SeasonHistory.Find(x => x.m_Season == season);

        if (seasonHistory == null)
        {
            seasonHistory = new SeasonHistory();
            seasonHistory.m_Season = season;
            m_SeasonHistory.Add(seasonHistory);
        }

        return seasonHistory;
    }
};
