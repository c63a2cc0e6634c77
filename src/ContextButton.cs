/*
 * Shows one context action for the selected building, with a translated label and an icon loaded
 * from Resources, and passes clicks to that building with the action's ID. Passing null data hides
 * the button.
 */
using UnityEngine;
using UnityEngine.UI;

public class ContextButton : MonoBehaviour
{
	public Text				label;
	public Image			icon;

	private HUDContextButtonData	contextButtonData;

	public void SetHUDContextButtonData( HUDContextButtonData data )
	{
		if( data != null )
		{
			// Reloads the sprite only on first use or when the icon path changes.
			if( contextButtonData == null || data.m_Icon != contextButtonData.m_Icon )
			{
				icon.sprite = SetSprite( data.m_Icon );
				icon.enabled = true;
			}

			string translate = SyraDex.DictionaryManager.GetPhraseFromDefultDictionary( data.m_Label );
			// Falls back to the raw label when the dictionary has no phrase for it.
			label.text = !string.IsNullOrEmpty( translate ) ? translate : data.m_Label;
		}

		contextButtonData = data;
		gameObject.SetActive( contextButtonData != null );
	}

	Sprite SetSprite( string path )
	{
		if( !string.IsNullOrEmpty( path ) )
		{
			return Resources.Load<Sprite>( path );
		}
		return null;
	}

	public void Click()
	{
		if( Jet.Singleton<WorldObjectManager>.Instance().GetSelectedBuilding() != null )
		{
			string id = contextButtonData != null ? contextButtonData.m_ID : string.Empty;
			Building building = Jet.Singleton<WorldObjectManager>.Instance().GetSelectedBuilding();
			building.OnContextButtonPressed( id );
		}
	}
}
