// Stand-in for UnityEngine.UI's Selectable, Button, Toggle, InputField and Scrollbar (Unity is not in this build): stored values; a click is onClick.Invoke().
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Base of the interactive UI elements.
    /// </summary>
    public class Selectable : UIBehaviour
    {
        bool m_Interactable = true;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }
    }

    /// <summary>
    /// Push button; its listeners run when onClick is invoked.
    /// </summary>
    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
            set { m_OnClick = value; }
        }
    }

    /// <summary>
    /// On/off switch; setting isOn to a new value raises onValueChanged, as in Unity.
    /// </summary>
    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        public ToggleEvent onValueChanged = new ToggleEvent();

        bool m_IsOn;

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value)
                {
                    return;
                }
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    /// <summary>
    /// Editable text field; the text is kept, and onEndEdit carries it to its listeners.
    /// </summary>
    public class InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        public SubmitEvent onEndEdit = new SubmitEvent();

        string m_Text = "";

        public string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }
    }

    /// <summary>
    /// Scroll bar; value is clamped to [0,1] as in Unity.
    /// </summary>
    public class Scrollbar : Selectable
    {
        float m_Value;

        public float value
        {
            get { return m_Value; }
            set { m_Value = Mathf.Clamp01(value); }
        }
    }
}
