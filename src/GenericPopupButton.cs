using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds one option of a popup: its index and the shared popup data, from which it takes its label
/// and, on click, its callback.
/// </summary>
public class GenericPopupButton : MonoBehaviour
{
	public Text label;
    public Image icon;
    
	private MenuLayerGenericPopup.PopupData popupData;
	private int index;

	public void Init(int index, MenuLayerGenericPopup.PopupData data)
	{
		this.index = index;
		this.popupData = data;

		var text = data.m_OptionLabels[index];

		if (label)
			label.text = (!String.IsNullOrEmpty(text)) ? text : String.Empty;
		
	}

	public void OnClick()
	{
		// Options added with a null callback, such as the bankrupt prompt's "No", do nothing here
		// beyond any close listener on the button.
		if (popupData.m_OptionCallbacks[index] != null)
			popupData.m_OptionCallbacks[index](popupData);
	}
}
