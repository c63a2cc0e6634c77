/*
 * QueuePopup and ForceShowPopup store a PopupData in static fields and ask MenuRoot to queue or
 * show the single "MenuLayerGenericPopup" layer. EnterPage chooses which data to show, and
 * UpdatePopup copies it into the SVG title, message, exit button and button layout. While focused,
 * Process runs the data's optional update callback and redraws every frame. It then maps button
 * events to the matching option callback, then removes the popup. The number of option labels
 * alone picks the button layout.
 */
#pragma warning disable 0649

using Jet;
using Jet.Menus;
using SyraDex;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Popup with a title, a message and zero to three option buttons, driven by the static PopupData
/// of the request shown; queued requests keep their own data until their turn.
/// </summary>
public class MenuLayerGenericPopup : MenuLayerMessageBox
{
    public class PopupItem
    {
        public RewardType type;
        public string id;
        public int amount;
    }

    public class PopupData
    {
        /// <summary>
        /// Each callback receives the PopupData it was registered on.
        /// </summary>
        public delegate void GenericPopupCallback(PopupData data);

        public Building m_Building = null;

        public string m_ResourceID = string.Empty;
        public string m_Title = string.Empty;
        public string m_Message = string.Empty;

        public bool m_ShowBackgroundGradient = true;

        /// <summary>
        /// Applied in UpdatePopup on every redraw, so changes made by the update callback take
        /// effect.
        /// </summary>
        public int m_MessageFontSize = 60;
        public int m_TitleFontSize = 80;

        /// <summary>
        /// These three lists are appended together by AddOption, so index i in each describes
        /// button i.
        /// </summary>
        public List<GenericPopupCallback> m_OptionCallbacks = new List<GenericPopupCallback>();
        public List<string> m_OptionLabels = new List<string>();
        public List<string> m_OptionBackgrounds = new List<string>();
        public List<PopupItem> m_Items = new List<PopupItem>();

        /// <summary>
        /// Drives the visibility of the Exit_Null element.
        /// </summary>
        public bool m_HasDimissButton = false;

        /// <summary>
        /// Called every focused frame before a redraw, so it can change text, options or
        /// m_ForceClosed live.
        /// </summary>
        public GenericPopupCallback m_UpdateCallback = null;
        /// <summary>
        /// When set, the next UpdatePopup removes the popup instead of drawing it.
        /// </summary>
        public bool m_ForceClosed = false;

        public void AddItem(RewardType type, string id, int amount)
        {
            var item = new PopupItem() { type = type, id = id, amount = amount };
            m_Items.Add(item);
        }

        /// <summary>
        /// The label is looked up in the dictionary and used literally when no phrase is found. A
        /// null callback is allowed; pressing that button then only closes the popup.
        /// </summary>
        public void AddOption(string label, GenericPopupCallback callback = null, string backgroundImg = "SVG/PNG/Lozenge_Button.png")
        {
            string phrase = DictionaryManager.Instance().GetDictionary().GetPhrase(label);
            if (phrase != null)
            {
                m_OptionLabels.Add(phrase);
            }
            else
            {
                m_OptionLabels.Add(label);
            }

            m_OptionCallbacks.Add(callback);
            m_OptionBackgrounds.Add(backgroundImg);
        }
    }

    /// <summary>
    /// The values 0..3 match the option count, which UpdatePopup casts directly to this enum.
    /// </summary>
    private enum Layout
    {
        eZeroButtons,
        eOneButtons,
        eTwoButtons,
        eThreeButtons,
    }

    /// <summary>
    /// Button events start above eExit, so button one is 10001, two is 10002 and three is 10003.
    /// </summary>
    private enum MenuAction
    {
        eExit = 10000,
        eButtonOne = eExit + 1,
        eButtonTwo = eButtonOne + 1,
        eButtonThree = eButtonTwo + 1,
    }

    /// <summary>
    /// Static, so a later ForceShowPopup replaces the data of any popup already shown; data given
    /// to QueuePopup waits in a queue until its popup is entered.
    /// </summary>
    private static PopupData m_PopupData = null;
    private static Queue<PopupData> m_QueuedPopupData = new Queue<PopupData>();
    /// <summary>
    /// Set by ForceShowPopup so the next EnterPage keeps the forced data instead of dequeuing.
    /// </summary>
    private static bool m_ForceShowPending = false;

    private SVGEntity m_LayoutOneButtons = null;
    private SVGEntity m_LayoutTwoButtons = null;
    private SVGEntity m_LayoutThreeButtons = null;
    private SVGEntity m_ExitButton = null;

    private SVGText m_Title = null;
    private SVGText m_Message = null;

    private SVGEntity m_creditsGradient = null;

    private Layout m_CurrentLayout = Layout.eOneButtons;

    private SVGText[] m_OneButtonsText = new SVGText[1];
    private SVGText[] m_TwoButtonsText = new SVGText[2];
    private SVGText[] m_ThreeButtonsText = new SVGText[3];

    private SVGImage[] m_OneButtonsBG = new SVGImage[1];
    private SVGImage[] m_TwoButtonsBG = new SVGImage[2];
    private SVGImage[] m_ThreeButtonsBG = new SVGImage[3];

    /// <summary>
    /// Elements are looked up here in Instance, and each button's text is auto-sized to the bounds
    /// of its button entity.
    /// </summary>
    public override bool Instance()
    {
        bool Success = base.Instance();

        m_LayoutOneButtons = GetSVGResource().Find("Buttons_1");
        m_LayoutTwoButtons = GetSVGResource().Find("Buttons_2");
        m_LayoutThreeButtons = GetSVGResource().Find("Buttons_3");
        m_ExitButton = GetSVGResource().Find("Exit_Null");

        m_Title = GetSVGResource().FindText("Var:Title");
        m_Message = GetSVGResource().FindText("Var:Message");

        m_creditsGradient = GetSVGResource().Find("creditsGradient");

        m_OneButtonsText[0] = GetSVGResource().FindText("Buttons_1.1_Text");
        SetAutoFontSize(m_OneButtonsText[0], GetSVGResource().Find("Button"));

        m_TwoButtonsText[0] = GetSVGResource().FindText("Buttons_2.1_Text");
        m_TwoButtonsText[1] = GetSVGResource().FindText("Buttons_2.2_Text");
        SetAutoFontSize(m_TwoButtonsText[0], GetSVGResource().Find("Button01_001"));
        SetAutoFontSize(m_TwoButtonsText[1], GetSVGResource().Find("Button01_002"));

        m_ThreeButtonsText[0] = GetSVGResource().FindText("Buttons_3.1_Text");
        m_ThreeButtonsText[1] = GetSVGResource().FindText("Buttons_3.2_Text");
        m_ThreeButtonsText[2] = GetSVGResource().FindText("Buttons_3.3_Text");
        SetAutoFontSize(m_ThreeButtonsText[0], GetSVGResource().Find("Button01_003"));
        SetAutoFontSize(m_ThreeButtonsText[1], GetSVGResource().Find("Button01_004"));
        SetAutoFontSize(m_ThreeButtonsText[2], GetSVGResource().Find("Button01_005"));

        // The background images share names with the entities used for sizing above.
        m_OneButtonsBG[0] = GetSVGResource().FindImage("Button");
        m_TwoButtonsBG[0] = GetSVGResource().FindImage("Button01_001");
        m_TwoButtonsBG[1] = GetSVGResource().FindImage("Button01_002");
        m_ThreeButtonsBG[0] = GetSVGResource().FindImage("Button01_003");
        m_ThreeButtonsBG[1] = GetSVGResource().FindImage("Button01_004");
        m_ThreeButtonsBG[2] = GetSVGResource().FindImage("Button01_005");

        return Success;
    }

    /// <summary>
    /// Example: a 200 by 80 button with the default scale gives 170 by 68 extents, passed with 1
    /// and 50 to the text's SetAutoFontSize.
    /// </summary>
    private void SetAutoFontSize(SVGText textBox, SVGEntity button, float boundsScale = 0.85f)
    {
        Vector2 minBound;
        Vector2 maxBound;

        button.GetBounds(out minBound, out maxBound);

        Vector2 extents = maxBound - minBound;
        extents *= boundsScale;

        textBox.SetAutoFontSize(extents, 1f, 50f);
        textBox.Touch();
    }

    public override void EnterPage()
    {
        base.EnterPage();

        // Forced data wins and queued entries stay queued. With neither a force nor a queued
        // entry, the last shown data is reused.
        if (m_ForceShowPending)
        {
            m_ForceShowPending = false;
        }
        else if (m_QueuedPopupData.Count > 0)
        {
            m_PopupData = m_QueuedPopupData.Dequeue();
        }

        // May close the popup at once if the chosen data is already force closed.
        UpdatePopup();
    }

    public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
    {
        if (!base.ExitPage(action))
        {
            return false;
        }
        return true;
    }

    public override void Process()
    {
        base.Process();

        if (!HasFocus())
            return;

        CameraController.GetInstance().SetMenusHasTouch();

        // The callback runs before the redraw, so its edits show in the same frame.
        if (m_PopupData.m_UpdateCallback != null)
        {
            m_PopupData.m_UpdateCallback(m_PopupData);
            UpdatePopup();
        }

        int EventID = MenuRoot.Instance().GetMenuVars().MenuEvent;
        // Events outside MenuAction are left untouched for other handlers.
        switch ((MenuAction)EventID)
        {
            case MenuAction.eExit:
                {
                    MenuRoot.Instance().RemovePopup("MenuLayerGenericPopup");
                    MenuRoot.Instance().GetMenuVars().MenuEvent = EVENT_NONE;
                    break;
                }
            case MenuAction.eButtonOne:
                {
                    // The option's callback runs before the popup is removed and the event is
                    // cleared.
                    FireOptionCallback(0);
                    MenuRoot.Instance().RemovePopup("MenuLayerGenericPopup");
                    MenuRoot.Instance().GetMenuVars().MenuEvent = EVENT_NONE;
                    break;
                }
            case MenuAction.eButtonTwo:
                {
                    FireOptionCallback(1);
                    MenuRoot.Instance().RemovePopup("MenuLayerGenericPopup");
                    MenuRoot.Instance().GetMenuVars().MenuEvent = EVENT_NONE;
                    break;
                }
            case MenuAction.eButtonThree:
                {
                    FireOptionCallback(2);
                    MenuRoot.Instance().RemovePopup("MenuLayerGenericPopup");
                    MenuRoot.Instance().GetMenuVars().MenuEvent = EVENT_NONE;
                    break;
                }
        }
    }

    private void FireOptionCallback(int index)
    {
        // An index past the options or a null callback does nothing.
        if (m_PopupData.m_OptionCallbacks.Count > index && m_PopupData.m_OptionCallbacks[index] != null)
        {
            m_PopupData.m_OptionCallbacks[index].Invoke(m_PopupData);
        }
    }

    private void UpdatePopup()
    {
        if (m_PopupData.m_ForceClosed)
        {
            MenuRoot.Instance().RemovePopup("MenuLayerGenericPopup");
            return;
        }

        m_creditsGradient.SetVisible(m_PopupData.m_ShowBackgroundGradient);

        // Example: two AddOption calls give count 2, so eTwoButtons and only Buttons_2 is shown.
        // With zero options no button group is visible.
        m_CurrentLayout = (Layout)m_PopupData.m_OptionLabels.Count;
        m_LayoutOneButtons.SetVisible(m_CurrentLayout == Layout.eOneButtons);
        m_LayoutTwoButtons.SetVisible(m_CurrentLayout == Layout.eTwoButtons);
        m_LayoutThreeButtons.SetVisible(m_CurrentLayout == Layout.eThreeButtons);

        // Grab the title from the dictionary if it exists, otherwise label it literally.
        string titlePhrase = DictionaryManager.Instance().GetDictionary().GetPhrase(m_PopupData.m_Title);
        string messagePhrase = DictionaryManager.Instance().GetDictionary().GetPhrase(m_PopupData.m_Message);

        if (titlePhrase != null)
        {
            m_Title.SetText(titlePhrase);
        }
        else
        {
            m_Title.SetText(m_PopupData.m_Title);
        }

        if (messagePhrase != null)
        {
            m_Message.SetText(messagePhrase);
        }
        else
        {
            m_Message.SetText(m_PopupData.m_Message);
        }

        m_Message.SetFontSize(m_PopupData.m_MessageFontSize);
        m_Title.SetFontSize(m_PopupData.m_TitleFontSize);

        m_ExitButton.SetVisible(m_PopupData.m_HasDimissButton);

        // Only the visible layout's labels and backgrounds are rewritten; hidden layouts keep
        // older text.
        switch (m_CurrentLayout)
        {
            case Layout.eZeroButtons:
                break;
            case Layout.eOneButtons:
                {
                    m_OneButtonsText[0].SetText(m_PopupData.m_OptionLabels[0]);
                    m_OneButtonsBG[0].SetTexture(m_PopupData.m_OptionBackgrounds[0], false);
                    break;
                }
            case Layout.eTwoButtons:
                {
                    m_TwoButtonsText[0].SetText(m_PopupData.m_OptionLabels[0]);
                    m_TwoButtonsText[1].SetText(m_PopupData.m_OptionLabels[1]);
                    m_TwoButtonsBG[0].SetTexture(m_PopupData.m_OptionBackgrounds[0], false);
                    m_TwoButtonsBG[1].SetTexture(m_PopupData.m_OptionBackgrounds[1], false);
                    break;
                }
            case Layout.eThreeButtons:
                {
                    m_ThreeButtonsText[0].SetText(m_PopupData.m_OptionLabels[0]);
                    m_ThreeButtonsText[1].SetText(m_PopupData.m_OptionLabels[1]);
                    m_ThreeButtonsText[2].SetText(m_PopupData.m_OptionLabels[2]);
                    m_ThreeButtonsBG[0].SetTexture(m_PopupData.m_OptionBackgrounds[0], false);
                    m_ThreeButtonsBG[1].SetTexture(m_PopupData.m_OptionBackgrounds[1], false);
                    m_ThreeButtonsBG[2].SetTexture(m_PopupData.m_OptionBackgrounds[2], false);
                    break;
                }
        }
    }

    /// <summary>
    /// Each call enqueues one data item and one layer request, which EnterPage pairs by dequeuing
    /// once per entry. The assert checks for fewer than four options.
    /// </summary>
    public static void QueuePopup(PopupData data)
    {
        Jet.Debug.Assert(data.m_OptionLabels.Count < 4, "Too many options added");
        m_QueuedPopupData.Enqueue(data);

        MenuRoot.Instance().QueuePopup("MenuLayerGenericPopup");
    }

    /// <summary>
    /// Replaces the shown data immediately, even for a popup already open, and sets the pending
    /// flag so the next EnterPage does not dequeue over it.
    /// </summary>
    public static void ForceShowPopup(PopupData data)
    {
        Jet.Debug.Assert(data.m_OptionLabels.Count < 4, "Too many options added");
        m_PopupData = data;
        m_ForceShowPending = true;

        MenuRoot.Instance().ShowPopup("MenuLayerGenericPopup");
    }
}
