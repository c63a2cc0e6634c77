/*
 * Scroll entry for one crafting task. It shows the task output's name, icon and held amount, and
 * when clicked it assigns the task to the selected building.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class CraftMenuItem : ScrollMenuItem
{
	public Text		label;
	public Text		amountLabel;

	private bool unlocked;
	private string taskID = string.Empty;

	public override void Refresh( int index )
	{
		base.Refresh( index );
		
		List<CraftingTask> data = CraftMenu.Instance().GetCurrentCraftingData();
		if( data != null && data.Count > index )
		{
			taskID = data[ index ].m_ID;
			string item = data[ index ].m_ObjectCreated;

			SceneControllerChallengeIsland scene = SceneManager.Instance().GetCurrentSceneController() as SceneControllerChallengeIsland;
			// Outside a challenge island scene, unlocked keeps its previous value (false at
			// first), so the item is shown but cannot be assigned.
			if( scene != null && scene.GetChallengeProgressData() != null )
			{
			    if( scene.GetChallengeProgressData().GetCurrentDay() >= data[ index ].m_UnlocksAtDay )
			    {
				    label.text = ResourceDatabase.GetLocalisedName( item );
				    unlocked = true;
			    }
			    else
			    {
				    label.text = SyraDex.DictionaryManager.GetPhraseFromDefultDictionary( "ItemLockedTitle" );
				    unlocked = false;
			    }
            }

			icon.sprite = ResourceDatabase.GetSprite( item );
			amountLabel.text = PlayerProfile.Instance().GetResource( item ).ToString();
		}
    }

	public override void OnClick()
	{
		// The panel is looked up from the item's grandparent upward and told to hold its location
		// before the task is assigned.
		ItemScrollPanel scrollPanel = transform.parent.parent.GetComponentInParent<ItemScrollPanel>();
		if( scrollPanel )
		{
			scrollPanel.HoldLocation();
		}

		TaskBuilding building = Jet.Singleton<WorldObjectManager>.Instance().GetSelectedBuilding() as TaskBuilding;
		if( building != null )
		{
			// Only an unlocked item with a task ID assigns anything, and only when the selected
			// building is a TaskBuilding.
			if( !string.IsNullOrEmpty( taskID ) && unlocked )
			{
				building.AssignTask( taskID );
			}
		}
	}
}
