/*
 * Plays the eventName sound whenever this object's Button is clicked or its Toggle changes value.
 * Either component, or both, may be present, and each one found gets a listener.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonSound : MonoBehaviour {

    public string eventName = "GUI_Select";

	void Awake () {
        Button b = GetComponent<Button>();

        if(b)
        {
            b.onClick.AddListener(OnClick);
        }

        Toggle t = GetComponent<Toggle>();
        if(t)
        {
            t.onValueChanged.AddListener(OnValueChanged);
        }
	}
	
	void OnClick ()
    {
        AudioManager.Instance().PlaySFX(eventName, 1f, false);
	}

    void OnValueChanged (bool value)
    {
        AudioManager.Instance().PlaySFX(eventName, 1f, false);
    }
}
