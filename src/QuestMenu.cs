/*
 * Fills a scrolling quest menu when it initialises on a challenge island. It caches the full quest
 * list, adds the current day's scenario challenges with one prefab, then adds the island's active
 * quests with another. Each spawned item gets its entry's position in the cached list and reads
 * that list back through the static Instance, so the list must be set before items are added.
 * Removal goes through the quest manager first and then the panel.
 */
using System.Collections.Generic;
using UnityEngine;

public class QuestMenu : MenuScreen 
{
  public ItemScrollPanel scrollPanel;
  public GameObject questPrefab;
  public GameObject challengePrefab;

  /// <summary>
  /// Each Awake overwrites this, so items always reach the most recently woken menu.
  /// </summary>
  private static QuestMenu instance = null;

  private List<QuestData> quests = new List<QuestData>();

  public List<QuestData> GetCurrentQuestData()
  {
    return quests;
  }

  protected override void Awake() 
  {
    base.Awake();
    instance = this;
  }

  public static QuestMenu Instance()
  {
    return instance;
  }

  public override void Init()
  {
    base.Init();

    scrollPanel.CancelReset();
    scrollPanel.Reset();

    SceneControllerChallengeIsland island = SceneManager.Instance().GetCurrentSceneController() as SceneControllerChallengeIsland;
    // Off a challenge island or without progress data, no items are added and quests keeps
    // whatever it held before.
    if (island != null && island.GetChallengeProgressData() != null)
    {
      quests = QuestDatabase.Instance().GetAllData();

      ScenarioData scenario = ScenarioDatabase.Instance().GetScenario(PlayerProfile.Instance().Season,island.GetChallengeProgressData().GetCurrentDay());

       List<string> activeQuests = island.GetChallengeProgressData().GetActiveQuests();

      for (int i = 0; i < scenario.m_Challenges.Count; ++i)
      {
        QuestData data = QuestDatabase.Instance().GetEntry(scenario.m_Challenges[i]);
        if (data != null)
        {
          AddQuest(data, challengePrefab);
        }
      }

      for (int i = 0; i < activeQuests.Count; ++i)
      {
        QuestData data = QuestDatabase.Instance().GetEntry(activeQuests[i]);
        if (data != null)
        {
          AddQuest(data, questPrefab);
        }
      }        
    }
  }

  public override void Show()
  {
    base.Show();

    scrollPanel.Animate();
  }

  public void RemoveQuest(ScrollMenuItem item, string id)
  {
    QuestManager.Instance().RemoveQuest(id);    
    scrollPanel.RemoveItem(item);
  }

  private void AddQuest(QuestData quest, GameObject prefab)
  {
    GameObject panelItem = Instantiate(prefab);
    ScrollMenuItem item = panelItem.GetComponent<ScrollMenuItem>();
    if (item)
    {
      // IndexOf gives the position in the full cached list, not in the panel, which is what
      // QuestMenuItem.Refresh indexes with.
      item.Refresh(quests.IndexOf(quest));
      scrollPanel.AddItem(item);
    }
  }
}
