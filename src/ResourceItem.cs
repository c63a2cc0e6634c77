/*
 * Fills a small cost or requirement tile in one of four modes: energy, skill, resource or
 * building. Each mode sets the background, icon and label, and most colour the label by whether
 * the player has enough. Only SetupResource stores a non-null RequiredResource, and Click acts on
 * that stored value: it tries to assign a crafting task for the resource to a suitable craft
 * building, and otherwise queues an informational popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResourceItem : MonoBehaviour
{
  public Image background;
  public Image icon;
  public Text label;

  public Color normalColor;
  public Color missingColor;

  private RequiredResource resource = null;

  public void SetupEnergy(int amount, string text = null)
  {
    if(background)
    {
      background.sprite = Resources.Load<Sprite>("Economy/Energy");
    }

    if(icon)
    {
      icon.enabled = false;
    }

    if(label)
    {
      label.text = string.Format("{0} {1}", amount, SyraDex.DictionaryManager.GetPhraseFromDefultDictionary("EnergyLabel"));
    }

    // The amount is checked against the player's coin count, so e.g. 3 coins for amount 5 turns
    // the label missingColor.
    int available = PlayerProfile.Instance().GetCoins();

    if(label)
    {
      label.color = available >= amount ? normalColor : missingColor;
    }

    // Clears any resource from an earlier setup so Click does nothing for this tile.
    resource = null;
  }

  public void SetupSkill(string skillID, int amount)
  {
    if (background)
    {
      background.sprite = SkillDatabase.GetSprite(skillID);
    }

    if (icon)
    {
      icon.enabled = false;
    }

    if (label)
    {
      label.text = amount.ToString();
    }

    resource = null;
  }

  public void SetupResource(RequiredResource resource, bool showName = true, bool showCurrent = true, bool showMissing = true)
  {
    this.resource = resource;

    if (label)
    {
      // With showCurrent the label reads held/required, e.g. holding 3 of 5 gives "3/5 " followed
      // by the localised name; showName false leaves the name part empty.
      if (showCurrent)
      {
        label.text = string.Format("{0}/{1} {2}", PlayerProfile.Instance().GetResource(resource.m_ID), resource.m_Amount, showName ? ResourceDatabase.GetLocalisedName(resource.m_ID) : string.Empty);
      }
      else
      {
        label.text = string.Format("{0} {1}", resource.m_Amount, showName ? ResourceDatabase.GetLocalisedName(resource.m_ID) : string.Empty);
      }     
    }

    if (icon)
    {
      icon.sprite = ResourceDatabase.GetSprite(resource.m_ID);
    }

    int available = PlayerProfile.Instance().GetResource(resource.m_ID);

    if(label)
    {     
      if(showMissing)
      {
        // Owning at least the required amount keeps normalColor, so 3 of 5 gives missingColor.
        label.color = available >= resource.m_Amount ? normalColor : missingColor;
      }
      else
      {
        label.color = normalColor;
      }      
    }
  }

  public void SetupBuilding(string buildingID)
  {
    if (background)
    {
      background.sprite = Building.GetIcon(buildingID);
    }

    if (icon)
    {
      icon.enabled = false;
    }

    int num = Jet.Singleton<WorldObjectManager>.Instance().GetBuildingCount(buildingID);

    if(label)
    {
      label.text = Building.GetLocalisedName(buildingID);
      // The colour shows whether at least one building of this ID exists in the world.
      label.color = num > 0 ? normalColor : missingColor;
    }
  }

  public void Click()
  {
    if(resource != null)
    {
      Debug.Log("resource clicked: " + resource.m_ID);
      // These two IDs get no response on click.
      if (resource.m_ID == "Machete" || resource.m_ID == "JerryCan")
      {
        return;
      }

      TaskAssignMenu.Instance().Cancel();

      var craftTask = CraftingDatabase.Instance().GetTaskForResource(resource.m_ID);
      TaskBuilding building = null;

      if (craftTask != null)
      {
        Debug.Log("selected craftable");

        // A selected building without a CraftBuilding is replaced by the first craft building that
        // is neither busy nor damaged. A selected craft building is kept without that check, and
        // with nothing selected no search happens.
        building = (TaskBuilding)Jet.Singleton<WorldObjectManager>.Instance().GetSelectedBuilding();
        if (building != null && building.GetComponent<CraftBuilding>() == null)
        {
          building = null;

          var builds = Jet.Singleton<WorldObjectManager>.Instance().GetBuildingsByType(typeof(CraftBuilding));
          if (builds.Count > 0)
          {
            for (int i = 0; i < builds.Count; ++i)
            {
              var cand = builds[i].GetComponent<CraftBuilding>();
              if (!cand.IsPerformingTask() && (!cand.IsDamaged()))
              {
                building = cand;
                break;
              }
            }
          }
        }
      }

      // Without a craft task, or with no usable building, a popup is queued instead, and its
      // message says which of the two cases applied.
      if (building != null && craftTask != null)
      {
        building.AssignTask(craftTask.m_ID);
      }
      else
      {
        MenuLayerGenericPopup.PopupData data = new MenuLayerGenericPopup.PopupData();

        int season = PlayerProfile.Instance().Season;
        int number = season+1;

        data.m_Title = string.Format(SyraDex.DictionaryManager.GetPhraseFromDefultDictionary("ResourcesClickPopup"));

        if(craftTask != null)
        {
          data.m_Message = string.Format(SyraDex.DictionaryManager.GetPhraseFromDefultDictionary("NoShelterAvailable"));
        }
        else
        {
          data.m_Message = string.Format(SyraDex.DictionaryManager.GetPhraseFromDefultDictionary("SearchForResource"));
        }
        data.AddOption("Yes", null, "SVG/PNG/Lozenge_Button.png");

        GenericPopup.QueuePopup(data);
      }
    }
  }
}
