/*
 * In-world health bar whose fill is cropped horizontally to the current share of maximum health,
 * with a warning icon that can be shown or hidden. It fades in over 0.1 seconds after Reset and
 * out over 0.1 seconds after release, and then IsFinished returns true. Its position comes only
 * from SetHealthBar.
 */
using UnityEngine;
using Jet;

public class HealthBar : MenuLayerInWorldUI.IInWorldUIElement
{
    SyraDex.SVGEntity m_Root;
    SyraDex.SVGImage m_Icon;
    SyraDex.SVGPanel m_BarFill;

    Vector3 m_Position = new Vector3();

    bool m_ToBeReleased = false;
    float m_FadeTimer = 0.0f;
    const float c_FadeTime = 0.1f;
    bool m_Finished = false;
    int m_TimerValue = -1;
    int m_TimerRange = -1;
    float m_BaseOpacity = 1.0f;

    public static HealthBar CreateHealthBar(Vector3 position)
    {
        HealthBar healthBar = MenuLayerInWorldUI.GetInstance().CreateUIElement(typeof(HealthBar)) as HealthBar;

        healthBar.Reset();

        return healthBar;
    }

    public static void ReleaseHealthBar(HealthBar bar)
    {
        if (bar != null)
            bar.ReleaseHealthBar();
    }

    public void ReleaseHealthBar()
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

        m_TimerValue = -1;
        m_TimerRange = -1;
        m_ToBeReleased = false;
        m_FadeTimer = 0.0f;
        m_Finished = false;
    }

    public void DisplayWarning(bool value)
    {
        m_Icon.SetVisible(value);
    }

    public void SetHealthBar(Vector3 position, int currentHP, int maxHP, Color color)
    {
        m_Position = position;
        // Places the bar 1.5 units below the given position.
        m_Position.y -= 1.5f;

        // For example, 30 of 120 HP gives 0.25, then 25, then a crop of 0.25. With float division,
        // a maxHP of 0 gives infinity or NaN rather than an exception.
        float percent = (float)currentHP / (float)maxHP;
        float value = percent * 100.0f;

        // m_TimerRange stays -1 in this class, so this condition always holds and the crop and
        // colour are applied on every call.
        if ( value != m_TimerValue || m_TimerRange != 100 )
        {
            float cropValue = value / 100.0f;
            m_BarFill.SetHorizontalFillCrop(cropValue);
            m_BarFill.SetColour(color);
        }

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
        // m_BaseOpacity scales the fade; it stays 1 here, so the bar reaches full opacity.
        m_Root.SetOpacity(m_BaseOpacity * (m_FadeTimer / c_FadeTime));
    }

    public bool IsFinished()
    {
        return m_Finished;
    }


    public string GetTemplateName()
    {
        return "HealthBar";
    }

    public void Instance(SyraDex.SVGEntity root)
    {
        m_Root = root;
        m_BarFill = root.Find(root, "Fill", typeof(SyraDex.SVGPanel)) as SyraDex.SVGPanel;
        m_Icon = root.Find(root, "Icon", typeof(SyraDex.SVGImage)) as SyraDex.SVGImage;
    }

    public void OnRemove()
    {
        if( m_Root != null )
            m_Root.SetVisible(false);

        m_TimerValue = -1;
    }
    #endregion
}
