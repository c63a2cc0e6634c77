/*
 * Drives SVG-based HUD widgets: a character list entry showing a person's name, skill level and
 * availability, two in-world popups that rise from a world position and fade out, and a context
 * button that fades in and out and flashes when its icon changes. The popups implement
 * MenuLayerInWorldUI.IInWorldUIElement. Their static Create method gets one from CreateUIElement
 * and calls Trigger, and Animate then runs each frame until IsFinished. Trigger uses m_Root and
 * m_Label directly, so Instance must have found those children before it runs.
 */
using UnityEngine;
using Jet.Menus;
using System;

public class CharacterMenuItem
{
    public SyraDex.SVGText m_CharacterName;
    public SyraDex.SVGText m_CharacterLevel;
    public SyraDex.SVGText m_StatusText;
    public SyraDex.SVGImage m_CharacterSkillIcon;

    public SyraDex.SVGImage m_Image;

    public SyraDex.SVGEntity m_Root;
    public SyraDex.SVGEntity m_ContentRoot;

    /// <summary>
    /// Looks up the child elements by name under root and blanks the texts. This must run before
    /// Refresh, which uses these fields without null checks.
    /// </summary>
    public void Init(SyraDex.SVGEntity root)
    {
        m_Root = root;
        m_Image = root.Find(root, "Icon", typeof(SyraDex.SVGImage)) as SyraDex.SVGImage;
        m_CharacterSkillIcon = root.Find(root, "CharacterSkillIcon", typeof(SyraDex.SVGImage)) as SyraDex.SVGImage;
        m_CharacterName = root.Find(root, "CharacterName", typeof(SyraDex.SVGText)) as SyraDex.SVGText;
        m_CharacterLevel = root.Find(root, "CharacterLevel", typeof(SyraDex.SVGText)) as SyraDex.SVGText;
        m_StatusText = root.Find(root, "StatusText", typeof(SyraDex.SVGText)) as SyraDex.SVGText;
        m_ContentRoot = root.Find(root, "Content", typeof(SyraDex.SVGEntity));

        m_CharacterName.SetText(string.Empty);
        m_CharacterLevel.SetText("0");
        m_StatusText.SetText(string.Empty);
    }

    /// <summary>
    /// A null person hides the whole entry. Otherwise a low skill is checked before being
    /// allocated, so level 2 against a minimum of 3 shows NotEnoughSkill even for a busy person.
    /// Both of these cases dim the icon to half opacity. Only a free person with enough skill gets
    /// full opacity and an empty status tag.
    /// </summary>
    public void Refresh(Person person, string skillToShow, int minimumSkill)
    {
        if (person == null)
        {
            m_Root.SetVisible(false);
            return;
        }
        m_Root.SetVisible(true);
        m_CharacterName.SetText(person.Name);
        if (person.GetSkillLevel(skillToShow) < minimumSkill)
        {
            m_StatusText.SetTextTag("NotEnoughSkill");
            m_Image.SetOpacity(0.5f);
        }
        else if (person.IsAllocated())
        {            
            m_StatusText.SetTextTag("PersonBusy");
            m_Image.SetOpacity(0.5f);
        }
        else
        {          
            m_Image.SetOpacity(1.0f);
            m_StatusText.SetTextTag(string.Empty);
        }       

        // With no skill named, the skill icon and level number are hidden. Otherwise the icon
        // comes from SkillDatabase and the level is written as plain digits.
        if (String.IsNullOrEmpty(skillToShow))
        {
            m_CharacterSkillIcon.SetVisible(false);
            m_CharacterLevel.SetVisible(false);
            
        }
        else
        {
            m_CharacterSkillIcon.SetVisible(true);
            m_CharacterLevel.SetVisible(true);
            SkillDatabase.Instance().SetIcon(m_CharacterSkillIcon, skillToShow);
            m_CharacterLevel.SetText(person.GetSkillLevel(skillToShow).ToString());
        }


 
    }
}


/// <summary>
/// Popup that shows a resource icon and a count, rising from a world position and fading out over
/// its last second.
/// </summary>
public class FloatAwayResource : MenuLayerInWorldUI.IInWorldUIElement
{
    /// <summary>
    /// Lifetime in seconds that Trigger gives to m_TimeLeft. Animate also uses it as the upward
    /// speed in world units per second.
    /// </summary>
    const float c_FloatAwayTime = 3.0f;

    SyraDex.SVGEntity m_Root;
    SyraDex.SVGText m_Label;
    SyraDex.SVGImage m_Icon;
    SyraDex.SVGImage m_Burst;
    Vector3 m_Position = new Vector3();
    float m_TimeLeft = 1.0f;


    public static void CreateFloatAwayResource(string resource, int amount, Vector3 position)
    {
        FloatAwayResource floatAwayResource = MenuLayerInWorldUI.GetInstance().CreateUIElement(typeof(FloatAwayResource)) as FloatAwayResource;
        if ( floatAwayResource != null )
            floatAwayResource.Trigger(resource, amount, position);
    }

    void Trigger(string resource, int amount, Vector3 position)
    {
        m_Root.SetVisible(true);
        // An amount of 5 shows as X5, and the icon texture is loaded from the Items folder using
        // the resource name.
        m_Label.SetText(string.Format( "X{0}",amount));
        m_Icon.SetTexture(PlatformUtils.LoadTexture("Items/" + resource, true), "Custom/SpriteShader", false, new Vector2());
        m_Icon.SetVisible(true);
        m_Position = position;
        m_TimeLeft = c_FloatAwayTime;

        m_Root.SetOpacity(0);
    }

    #region IInWorldUIElement implementation
    public Vector3 GetWorldPos()
    {
        return m_Position;
    }


    public void Animate( Vector2 svgWorldPos , float scaleMod, float pulse )
    {
        // Rises 3 world units per second while the burst image turns 50 degrees per second about
        // z.
        m_Position.y += Time.deltaTime * c_FloatAwayTime;
        m_TimeLeft -= Time.deltaTime;
        m_Root.SetPos(svgWorldPos);
        m_Root.SetScale(scaleMod);

        Quaternion rot = m_Burst.GetRot();
        Vector3 eular = m_Burst.GetRot().eulerAngles;
        eular.z +=  Time.deltaTime * 50.0f;
        m_Burst.SetRot(Quaternion.Euler(eular));

        // Opacity stays 1 while more than a second is left, then equals the time left. From 3
        // seconds, the popup is solid for 2 seconds and fades linearly to 0 over the last one.
        if (m_TimeLeft > 1.0f)
            m_Root.SetOpacity(1.0f);
        else
            m_Root.SetOpacity(m_TimeLeft);
    }

    public bool IsFinished()
    {
        return m_TimeLeft < 0;
    }


    public string GetTemplateName()
    {
        return "FloatAwayResource";
    }

    public void Instance(SyraDex.SVGEntity root)
    {
        m_Root = root;
        m_Label = root.Find(root, "FloatAwayLabel", typeof(SyraDex.SVGText)) as SyraDex.SVGText;
        m_Icon = root.Find(root, "Icon", typeof(SyraDex.SVGImage)) as SyraDex.SVGImage;
        m_Burst = root.Find(root, "Burst", typeof(SyraDex.SVGImage)) as SyraDex.SVGImage;
    }

    public void OnRemove()
    {
        if(m_Root != null)
            m_Root.SetVisible(false);
    }
  
    #endregion
}

/// <summary>
/// Same lifetime and fade as FloatAwayResource, but for one line of text, and only the label's
/// opacity changes, not the root's.
/// </summary>
public class FloatAwayText : MenuLayerInWorldUI.IInWorldUIElement
{
    const float c_FloatAwayTime = 3.0f;

    SyraDex.SVGEntity m_Root;
    SyraDex.SVGText m_Label;
    Vector3 m_Position = new Vector3();
    float m_TimeLeft = 1.0f;

    public static void CreateFloatAwayText(string text, Vector3 position)
    {
        FloatAwayText floatAwayText = MenuLayerInWorldUI.GetInstance().CreateUIElement(typeof(FloatAwayText)) as FloatAwayText;
        if (floatAwayText != null)
            floatAwayText.Trigger(text, position);
    }

    void Trigger(string text, Vector3 position)
    {
        m_Root.SetVisible(true);

        // If the default dictionary returns a non-empty phrase for the text, the text is passed as
        // a text tag; otherwise it is set as literal text.
        var foundText = SyraDex.DictionaryManager.GetPhraseFromDefultDictionary(text);
        if(String.IsNullOrEmpty(foundText) == false)
        {
            m_Label.SetTextTag(text);
        }
        else
        {
            m_Label.SetText(text);
        }

        m_Position = position;
        m_TimeLeft = c_FloatAwayTime;
        m_Label.SetOpacity(0);
    }

    #region IInWorldUIElement implementation
    public Vector3 GetWorldPos()
    { 
        return m_Position;
    }


    public void Animate(Vector2 svgWorldPos, float scaleMod, float pulse)
    { 
        // Rises by the frame time plus 0.01 each frame, so at 60 frames per second it climbs about
        // 1.6 units per second.
        m_Position.y += Time.deltaTime + 0.01f;
        m_TimeLeft -= Time.deltaTime;
        m_Root.SetPos(svgWorldPos);
        m_Root.SetScale(scaleMod);

        if (m_TimeLeft > 1.0f)
            m_Label.SetOpacity(1.0f);
        else
            m_Label.SetOpacity(m_TimeLeft);
    }

    public bool IsFinished()
    {
        return m_TimeLeft < 0;
    }


    public string GetTemplateName()
    {
        return "FloatAwayText";
    }

    public void Instance(SyraDex.SVGEntity root)
    {
        m_Root = root;
        m_Label = root.Find(root, "FloatAwayLabel", typeof(SyraDex.SVGText)) as SyraDex.SVGText;
    }

    public void OnRemove()
    {
        if (m_Root != null)
            m_Root.SetVisible(false);
    }
    #endregion
}

public class HUDContextButtonData
{
    public HUDContextButtonData(string icon, string label, string id)
    {
        m_Icon = icon;
        m_Label = label;
        m_ID = id;
    }
    public string m_Icon = string.Empty;
    public string m_Label = string.Empty;
    public string m_ID = string.Empty;
}
/// <summary>
/// Context button that fades in when given data and out when the data is cleared. It also shrinks
/// to 0.9 scale while focused.
/// </summary>
public class HUDContextButton
{
    float m_Fade = 0.0f;
    float m_FlashFade = 0.0f;
    /// <summary>
    /// Fade rate per second, so a full fade in or out takes 0.2 seconds.
    /// </summary>
    const float m_FadeSpeed = 5.0f;
    HUDContextButtonData m_HUDContextButtonData = null;

   SyraDex.SVGEntity m_Root;
   SyraDex.SVGText m_Label;
    SyraDex.SVGImage m_Icon;
    SyraDex.SVGEntity m_Flash;
    public HUDContextButton(SyraDex.SVGEntity root)
    {
        m_Root = root;
        m_Label = root.Find(root, "Label", typeof(SyraDex.SVGText)) as SyraDex.SVGText;
        m_Icon = root.Find(root, "Icon", typeof(SyraDex.SVGImage)) as SyraDex.SVGImage;
        m_Flash = root.Find(root, "Flash", typeof(SyraDex.SVGEntity));
        Reset();
    }   
    public void Reset()
    {                 
        m_HUDContextButtonData = null;
        m_Fade = 0.0f;
        m_FlashFade = 0.0f;
        m_Root.SetVisible(false);    
    }    
    public void SetHUDContextButtonData(HUDContextButtonData data)
    {
        if( data != null )
        {
            // The flash and texture load happen only for the first data or a changed icon; new
            // data with the same icon just updates the label tag. Passing null keeps the shown
            // icon and label while Animate fades the button out.
            if(m_HUDContextButtonData == null || data.m_Icon != m_HUDContextButtonData.m_Icon)
            {
                m_FlashFade = 1.0f;
                m_Flash.SetOpacity(1.0f);
                m_Icon.SetTexture(data.m_Icon);
             }
            m_Label.SetTextTag(data.m_Label);
        }
        m_HUDContextButtonData = data;
    }
    public void Animate(bool hasFocus)
    {
        {
            // With no data the button fades out and is hidden once the fade reaches 0. With data
            // it becomes visible at once and fades up to 1.
            if( m_HUDContextButtonData == null )
            { 
                m_Fade -= Time.deltaTime * m_FadeSpeed;
                if(m_Fade <= 0.0f )
                { 
                    m_Fade = 0.0f;
                    m_Root.SetVisible(false);
                }
            }
            else
            { 
                m_Root.SetVisible(true);
                m_Fade += Time.deltaTime * m_FadeSpeed;
                if( m_Fade >= 1.0f)
                    m_Fade = 1.0f;
            }
        }
        float scale = 1.0f;
        if(hasFocus)
        {
            scale = 0.9f;
            // Focus keeps the flash at 0.1 or more before the decay below, which at 25 per second
            // takes a full flash of 1 to 0 in 0.04 seconds.
            m_FlashFade = Mathf.Max(m_FlashFade , 0.1f);
        }
        if(m_FlashFade > 0.0f)
        { 
            m_FlashFade -= Time.deltaTime * 25.0f;
            m_Flash.SetOpacity(m_FlashFade);
        }
        m_Root.SetScale(scale);
        m_Root.SetOpacity(m_Fade);
    }

    public bool HitTest(Vector2 svgpos)
    { 
        return  m_Root.HitTest(svgpos);
    }
    public string GetID()
    { 
        if( m_HUDContextButtonData != null)
        { 
            return m_HUDContextButtonData.m_ID;
        }
        return string.Empty;
    }
}
