/*
 * Shows one reward as a tile, switching on the reward type to pick the background sprite, whether
 * the small icon is shown, and the label text. The background sprite is captured on Awake so
 * resource and quest rewards can restore it after the tile showed another type.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RewardItem : MonoBehaviour
{
  public Image background;
  public Image icon;
  public Text label;

  /// <summary>
  /// Indexed by (int)type, so RewardType.Energy, Morale and Premium must have the values 0, 1 and 2
  /// in this order.
  /// </summary>
  private List<string> baseTypes = new List<string> { "Economy/Energy", "Economy/Morale", "Economy/Premium" };

  private Sprite originalBackground = null;

  void Awake()
  {
    if(background)
    {
      originalBackground = background.sprite;
    }
  }

  public void Init(RewardType type, string item, int amount)
  {
    // A type with no case here leaves the tile unchanged.
    switch(type)
    {
      case RewardType.Energy:
      {
        if (background)
        {
          background.sprite = Resources.Load<Sprite>(baseTypes[(int)type]);
        }

        if (icon)
        {
          icon.enabled = false;
        }

        SetText(string.Format("{0} {1}", amount, SyraDex.DictionaryManager.GetPhraseFromDefultDictionary("EnergyLabel")));        

        break;
      }
      case RewardType.Morale:
      {
        if (background)
        {
          background.sprite = Resources.Load<Sprite>(baseTypes[(int)type]);
        }

        if (icon)
        {
          icon.enabled = false;
        }

        SetText(string.Format("{0} {1}", amount, SyraDex.DictionaryManager.GetPhraseFromDefultDictionary("MoraleLabel")));

        break;
      }
      case RewardType.Premium:
      {
        if (background)
        {
          background.sprite = Resources.Load<Sprite>(baseTypes[(int)type]);
        }

        if (icon)
        {
          icon.enabled = false;
        }

        SetText(string.Format("{0} {1}", amount, SyraDex.DictionaryManager.GetPhraseFromDefultDictionary("MettleLabel")));

        break;
      }
      case RewardType.Resource:
      {
        if (background)
        {
          background.sprite = originalBackground;
        }

        // Only resource and quest rewards turn the icon on; every other case turns it off, so no
        // earlier icon stays visible.
        if(icon)
        {
          icon.sprite = ResourceDatabase.GetSprite(item);
          icon.enabled = true;
        }

        SetText(string.Format("{0} {1}", amount, ResourceDatabase.GetLocalisedName(item)));

        break;
      }
      case RewardType.Building:
      {
        if(background)
        {
          background.sprite = Building.GetIcon(item);
        }

        if(icon)
        {
          icon.enabled = false;
        }

        SetText(Building.GetLocalisedName(item));

        break;
      }
      case RewardType.Skill:      
      {
        if (background)
        {
          // Skill rewards use the skill sprite as background and show only the amount as text.
          background.sprite = ResourceDatabase.GetSkillIcon(item);
        }

        if (icon)
        {
          icon.enabled = false;
        }

        SetText(amount.ToString());

        break;
      }
      case RewardType.Quest:
      {
        if(background)
        {
          background.sprite = originalBackground;
        }

        if(icon)
        {
          icon.sprite = QuestDatabase.GetSprite(item);
          icon.enabled = true;
        }

        // The quest entry's title is a dictionary key, looked up for the display text.
        SetText(SyraDex.DictionaryManager.GetPhraseFromDefultDictionary(QuestDatabase.Instance().GetEntry(item).m_Title));

        break;
      }
    }
  }

  /// <summary>
  /// All label writes go through here so a missing label is skipped.
  /// </summary>
  private void SetText(string text)
  {
    if(label)
    {
      label.text = text;
    }
  }
}
