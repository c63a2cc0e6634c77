/*
 * Each frame, copies the selected building's context actions into a pool of ContextButtons. The
 * menu shows only when there is at least one action and it is not night.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class ContextMenu : MonoBehaviour
{
	public Text				itemLabel;
	public GameObject		buttonPrefab;
	public GameObject		group;

	private Building currentBuilding;
	private int buildingLevel;

	private CanvasGroup				canvasGroup;
	private List<ContextButton>		contextButtons = new List<ContextButton>();

	private void Awake()
	{
		canvasGroup = GetComponent<CanvasGroup>();
		canvasGroup.alpha = 0.0f;
	}

	private void Update()
	{
		int countOfOptions = 0;

		bool isNight = false;
		SceneControllerIslandBase scene = SceneManager.Instance().GetCurrentSceneController() as SceneControllerIslandBase;
		if( scene != null )
		{
			isNight = scene.IsNightTime();
		}

		if( Jet.Singleton<WorldObjectManager>.Instance().GetSelectedBuilding() != null && !isNight )
		{
			Building building = Jet.Singleton<WorldObjectManager>.Instance().GetSelectedBuilding();
			int lvl = building.GetLevel();

			// The name label is refreshed only when the selected building or its level changes.
			if( currentBuilding != building || lvl != buildingLevel )
			{
				currentBuilding = building;
				buildingLevel = lvl;
				itemLabel.text = building.GetLocalisedName();
			}

			List<HUDContextButtonData> options = building.GetContextButtonData();
			countOfOptions = options.Count;

			// The pool only grows. With 2 buttons and 4 options, two new buttons are instantiated.
			// With 5 buttons and 3 options, the last two get null and hide.
			int max = Mathf.Max( options.Count, contextButtons.Count );
			for( int i = 0; i < max; i++ )
			{
				if( contextButtons.Count <= i )
				{
					GameObject obj = GameObject.Instantiate( buttonPrefab, group.transform, false );
					ContextButton button = obj.GetComponent<ContextButton>();
					contextButtons.Add( button );
				}

				if( i < options.Count )
				{
					contextButtons[ i ].SetHUDContextButtonData( options[ i ] );
				}
				else
				{
					contextButtons[ i ].SetHUDContextButtonData( null );
				}
			}
		}
		else
		{
			// Clearing this makes the label refresh the next time any building is selected.
			currentBuilding = null;

			for( int i = 0; i < contextButtons.Count; i++ )
			{
				contextButtons[ i ].SetHUDContextButtonData( null );
			}
		}

		// Alpha snaps between 0 and 1 with no fade, and input is blocked only while the menu is
		// fully shown.
		canvasGroup.alpha = countOfOptions > 0 ? 1 : 0;
		canvasGroup.blocksRaycasts = canvasGroup.alpha >= 1.0f;
	}
}
