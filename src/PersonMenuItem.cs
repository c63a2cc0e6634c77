/*
 * Shows one person's name, portrait, morale and five skill bars, using the row index as the person
 * ID. Subclasses extend it through RefreshInternal and OnClickInternal.
 */
using DG.Tweening;
using Jet;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PersonMenuItem : ScrollMenuItem 
{
    public Image background;
    public Text nameLabel;
    public MoraleBar moraleBar;
    public List<AttributeBar> skillBars;
    List<string> skills = new List<string>()
    {
        "Building",
        "Crafting",
        "Gathering",
        "Hunting",
        "Leadership"
    };

    public override void Refresh(int index)
    {
        base.Refresh(index);
        RefreshInternal(index);
    }

    protected virtual void RefreshInternal(int index)
    {
        // An unknown ID leaves the row's previous contents in place.
        Person person = PeopleManager.Instance().GetPersonById(index);
        if( person != null )
        {
            nameLabel.text = person.Name;
            icon.sprite = person.GetRender();
            if( moraleBar )
            {
                // Morale is drawn on a fixed scale of 10, while skills use each skill's maximum
                // from the skill database.
                moraleBar.SetAmount(person.GetSkillLevel("Morale"), 10);
            }

            // skillBars must hold at least as many bars as the skill list, in the same order.
            for( int i = 0; i < skills.Count; i++ )
            {
                skillBars[i].SetAmount(person.GetSkillLevel(skills[i]), SkillDatabase.Instance().GetSkillMax(skills[i]));
            }

            if( MenuSystem.Instance().GetCurrentMenuName() == "TaskAssignMenu" )
            {
            }
        }
    }

    protected virtual void OnClickInternal() { }
    public override void OnClick()
    {
        OnClickInternal();
    }
}
