/*
 * In-world button placed above a building; when its option is activated, it passes itself to the
 * building's OnHarvestButton. Instance wires a nested MenuAction to the BtnNull child through the
 * in-world menu layer. CreateHarvestButton then sets the icon, resets the fade state, positions
 * the button and binds the building. Releasing starts a 0.1-second fade out, after which
 * IsFinished returns true.
 */
using UnityEngine;
using Jet;

public class HarvestButton : MenuLayerInWorldUI.IInWorldUIElement
{
    /// <summary>
    /// Holds both the button and the building so RunAction can forward the press; a null building
    /// makes the press do nothing.
    /// </summary>
    public class MenuActionHarvestButton : Jet.Menus.MenuAction
    {
        public MenuActionHarvestButton() { }
        public HarvestButton m_Button;
        public Building m_Building = null;

        public override void Initialize()
        {
        }

        public override void RunAction(int playerID, int padID)
        {
			if( m_Building != null )
			{
				m_Building.OnHarvestButton(m_Button);
			}
        }
    }
    MenuActionHarvestButton m_MenuActionHarvestButton;

    SyraDex.SVGEntity m_BtnNull;
    SyraDex.SVGEntity m_Root;
    SyraDex.SVGImage m_Icon;
        

    Vector3 m_Position = new Vector3();
	Building m_Building = null;

    bool m_ToBeReleased = false;
    float m_FadeTimer = 0.0f;
    const float c_FadeTime = 0.1f;
    bool m_Finished = false;
    
    public static HarvestButton CreateHarvestButton( string icon, Vector3 position, Building building, Texture2D image = null)
    {
        HarvestButton harvestButton = MenuLayerInWorldUI.GetInstance().CreateUIElement(typeof(HarvestButton)) as HarvestButton;

        if (image == null)
            harvestButton.SetIcon(icon);
        else
            harvestButton.SetIcon(image);

        harvestButton.Reset();
        harvestButton.SetProperties(position);
        harvestButton.SetBuilding(building);

        return harvestButton;
    }

    public static void ReleaseHarvestButton(HarvestButton btn)
    {
        if (btn != null)
            btn.ReleaseHarvestButton();
    }

    public void SetBuilding(Building building)
    {
        m_MenuActionHarvestButton.m_Building = building;
		m_Building = building;
    }

    /// <summary>
    /// Only the first call starts the fade; later calls leave the running countdown alone until
    /// Reset.
    /// </summary>
    public void ReleaseHarvestButton()
    {
        if (!m_ToBeReleased)
        {
            m_FadeTimer = c_FadeTime;
            m_ToBeReleased = true;
        }
    }

    #region IInWorldUIElement implementation
    public Vector3 GetWorldPos()
    { 
        return m_Position; 
    }

    private void Reset()
    {
        m_Root.SetVisible(true);
        m_ToBeReleased = false;
        m_FadeTimer = 0.0f;
        m_Finished = false;
    }


    public void SetProperties( Vector3 position)
    {
        m_Position = position;
        // Lifts the button 3 units above the given position.
        m_Position.y += 3.0f;
    }
 
    public void Animate(Vector2 svgWorldPos, float scaleMod, float pulse)
    {
        m_Root.SetPos(svgWorldPos);
        m_Root.SetScale(scaleMod);

        if (m_ToBeReleased)
        {
            m_FadeTimer -= Time.deltaTime;
            if (m_FadeTimer <= 0.0f)
                { m_Finished = true; }
        }
        else
        { 
            m_FadeTimer += Time.deltaTime;
            if (m_FadeTimer >= c_FadeTime)
                m_FadeTimer = c_FadeTime;
        }
        // Opacity is the fade timer as a fraction of 0.1 seconds, so 0.05 seconds gives 0.5, and
        // fading in and out each take 0.1 seconds.
        m_Root.SetOpacity(m_FadeTimer / c_FadeTime);

		// Once the building is cleared from this button, it starts its own release fade.
		if(m_Building == null)
		{
            ReleaseHarvestButton();
        }
    }

    public void SetIcon(string path)
    {
        // A null or empty path hides the icon instead of loading a texture.
        if (string.IsNullOrEmpty(path))
        {
            m_Icon.SetVisible(false);
        }
        else
        {
            m_Icon.SetTexture(path);
            m_Icon.SetVisible(true);
        }
    }

    public void SetIcon(Texture2D image)
    { 
        m_Icon.SetTexture(image, "Custom/SpriteShader", false, new Vector2());
        m_Icon.SetVisible(true);
    }
    

    public bool IsFinished()
    {
        return m_Finished;
    }


    public string GetTemplateName()
    {
        return "HarvestButton";
    }

    public void Instance(SyraDex.SVGEntity root)
    {
        m_Root = root;
        m_Icon = root.Find(root, "ButtonIcon", typeof(SyraDex.SVGImage)) as SyraDex.SVGImage;
        m_BtnNull = root.Find(root, "BtnNull", typeof(SyraDex.SVGEntity));

        m_MenuActionHarvestButton = new MenuActionHarvestButton();
        m_MenuActionHarvestButton.m_Button = this;

        Jet.Menus.MenuOption btnOption = new Jet.Menus.MenuOption();
        MenuLayerInWorldUI.GetInstance().AddOption(m_BtnNull, m_MenuActionHarvestButton);
    }

    public void OnRemove()
    {
        if (m_Root != null)
            m_Root.SetVisible(false);

        // Clearing the action's building makes a later press on a removed button do nothing.
        m_MenuActionHarvestButton.m_Building = null;
    }
    #endregion
}
