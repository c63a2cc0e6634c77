/*
 * Shows a scrollable list of placeable objects for one category, read from the object database's
 * build-menu JSON, and lets the player drag an entry out of the menu to spawn it on the terrain.
 * While the page has focus, each Process call first handles tab and cancel events, then reports
 * the area the menu covers to the camera controller, then runs the drag logic. A touch on a
 * visible, unlocked slot selects it. A drag in one bearing band locks the scroller, and when the
 * touch then leaves the menu background the building is spawned and the HUD is started. A drag in
 * any other direction drops the selection so the panel can scroll. The scroll panel reuses a few
 * slots, and GetVirtualIndex maps a slot to its entry in the static category list.
 */
#pragma warning disable 0649

using Jet;
using Jet.Menus;
using SyraDex;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using UnityEngine;

public class MenuLayerBuildMenu : MenuLayerIslandBase
{
    private const int EVENT_BUILDINGS = 202;
    private const int EVENT_FOLIAGE = 203;
    /// <summary>
    /// Compared against the squared drag length, so the touch must move about 70.7 units (the
    /// square root of 5000) from where it started before a direction is chosen.
    /// </summary>
    private const float BUILD_MENU_DELTA_THRESHOLD = 5000f;

    /// <summary>
    /// Item ids for the current tab, one string per JSON array element, indexed by the scroll
    /// panel's virtual index. It is static, so GetCurrentCategoryData callers see each refill done
    /// by SetCategory.
    /// </summary>
    private static List<string> m_CurrentCategoryData = new List<string>();
    /// <summary>
    /// Reloaded on every EnterPage; SetCategory indexes into it, so it must be loaded first.
    /// </summary>
    private static JToken m_JData = null;

    private SVGEntity m_BuildMenuBackground;
    private SVGEntity m_BuildMenuInputMarker;
    private MenuScrollPanel m_ScrollPanel;
    /// <summary>
    /// True once a drag has been accepted as pulling an item out. It disables scroll panel
    /// processing and is required before a spawn can happen.
    /// </summary>
    private bool m_LockScroller = false;
    private List<MenuOptionBuildMenuItem> m_Items = new List<MenuOptionBuildMenuItem>();
    private string m_LastTab = "Buildings";
    private Vector2 m_SelectedFromPosition = Vector3.zero;
    /// <summary>
    /// Index into m_Items (a visible slot), not into the category data; -1 means nothing is
    /// selected.
    /// </summary>
    private int m_SelectedItem = -1;
    private ItemDetails m_SelectItemDetails = new ItemDetails();

    public override bool Instance()
    {
        bool Success = base.Instance();
        // The most recently instanced layer is the one GetInstance returns.
        s_Instance = this;
        return Success;
    }

    public override bool Initialize()
    {
        m_BuildMenuInputMarker = GetSVGResource().Find("BuildMenuInputMarker");
        m_BuildMenuBackground = GetSVGResource().Find("BuildMenuBackground");
        m_ScrollPanel = FindScrollPanel("Objects_Scroll_NULL");
        // These are the panel's reusable slots; there may be fewer of them than category entries.
        m_Items = m_ScrollPanel.GetMenuOptions<MenuOptionBuildMenuItem>();

        SetShouldFlushText(true);

        m_SelectItemDetails.m_Root = GetSVGResource().Find("ItemSelect_NULL");
        m_SelectItemDetails.m_Thumbnail = GetSVGResource().FindImage("ItemThumbnail");

        return base.Initialize();
    }

    public override void EnterPage()
    {
        base.EnterPage();
        m_JData = ObjectDatabase.Instance().BuildMenuData();
        // Reopens the tab shown last time and scrolls back to the start.
        SetCategory(m_LastTab, true);
        WorldObjectManager.Instance().CancelCurrentSelection();
    }

    public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
    {
        // Clears the open-menu area before the base exit runs, even if that exit then fails.
        CameraController.GetInstance().SetOpenMenuArea(0, 0, false);
        if (!base.ExitPage(action))
        {
            return false;
        }
        return true;
    }

    public override bool Animate()
    {
        bool Animating = base.Animate();
        return Animating;
    }

    public override void Process()
    {
        base.Process();

        if (!HasFocus())
            return;

        HandleMenuEvents();

        // The marker's x is scaled by the screen width and passed as the second value, with the
        // first fixed at zero, and the area is flagged as open.
        Vector2 v = SVGSpaceToScreenSpace(m_BuildMenuInputMarker.GetWorldPosition());

        float xPixels = 0f;
        float yPixels = v.x * Screen.width;
        CameraController.GetInstance().SetOpenMenuArea(xPixels, yPixels, true);

        ProcessDragInput();
    }

    private void ProcessDragInput()
    {
        TouchData[] touches = CameraController.GetInstance().GetTouchData();
        int touchCount = CameraController.GetInstance().GetNumTouches();

        // Selection only starts, spawns or drops while the layer is idle; the follow-up block
        // below runs in every animation state.
        if (GetAnimState() == AnimState.eAnim_Idle)
        {
            // A new selection needs exactly one touch that began this frame and no current
            // selection.
            if (!IsItemSelected() && touchCount == 1 && touches[0].touchThisFrame)
            {
                bool foundValidHit = false;
                for (int i = 0; i < m_Items.Count; i++)
                {
                    if (m_Items[i].m_Root.IsVisible() && !m_Items[i].IsLocked() &&
                        m_Items[i].m_Image.HitTest(GetSVGPos(0)) && !foundValidHit)
                    {
                        m_SelectedItem = i;
                        // Converts the slot index to the entry's position in the category list so
                        // the right id goes to the details panel.
                        int vIndex = m_ScrollPanel.GetVirtualIndex(m_SelectedItem);
                        m_Items[i].SetRender(m_SelectItemDetails.m_Thumbnail);
                        m_SelectItemDetails.SetItem(m_CurrentCategoryData[vIndex].ToString());
                        // Start point used to measure the drag length and bearing below.
                        m_SelectedFromPosition = GetSVGPos(0);
                    }
                }
            }
            else if (IsItemSelected() && touchCount == 1)
            {
                Vector2 pos = GetSVGPos(0);

                // Spawning needs both the scroller lock and a touch outside the menu background,
                // so an item dropped back on the menu spawns nothing.
                if (!m_BuildMenuBackground.HitTest(pos) && m_LockScroller)
                {
                    int vIndex = m_ScrollPanel.GetVirtualIndex(m_SelectedItem);

                    WorldObjectManager.Instance().SpawnBuilding(m_CurrentCategoryData[vIndex].ToString(),
                        WorldUtils.GetTerrainPosUnderTouch(pos));

                    // Hide starts the fade-out; ReleaseSelectedItem also unlocks the scroller
                    // before the HUD is started on both MenuRoot and MenuSystem.
                    m_SelectItemDetails.Hide();
                    ReleaseSelectedItem();

                    MenuRoot.Instance().StartMenu("HUD", false);
                    MenuSystem.Instance().StartMenu("HUD", false);
                }
            }
            else if (IsItemSelected())
            {
                // Reached with a selection when the touch count is not one (lifted or
                // multi-touch), which drops it.
                ReleaseSelectedItem();
                m_SelectItemDetails.Hide();
            }
        }

        if (IsItemSelected())
        {
            m_SelectItemDetails.m_Root.SetPosition(GetSVGPos(0));
            // Zeroing the velocity keeps the list from drifting while an item is held.
            m_ScrollPanel.SetVelocity(Vector3.zero);

            if (!m_LockScroller)
            {
                Vector2 delta = GetSVGPos(0) - m_SelectedFromPosition;
                float lengthSQ = delta.sqrMagnitude;

                // Example: a delta of (50, 60) gives 2500 + 3600 = 6100, which is at least 5000,
                // so the bearing is tested. A bearing strictly between 40 and 150 degrees locks
                // the scroller; any other bearing releases the item.
                if (lengthSQ >= BUILD_MENU_DELTA_THRESHOLD)
                {
                    float bearing = MathUtils.GetBearing(delta) * Mathf.Rad2Deg;

                    if (bearing < 150 && bearing > 40)
                    {
                        m_LockScroller = true;
                    }
                    else
                    {
                        ReleaseSelectedItem();
                    }
                }
            }
        }
        // Runs every frame so the details panel fades in or out even when nothing is selected.
        m_SelectItemDetails.Update(IsItemSelected());
        m_ScrollPanel.SetProcessEnabled(!m_LockScroller);
    }

    public bool IsItemSelected()
    {
        return m_SelectedItem >= 0;
    }

    /// <summary>
    /// Does not hide the details panel; the next Update(false) call starts its fade-out.
    /// </summary>
    private void ReleaseSelectedItem()
    {
        m_SelectedItem = -1;
        m_LockScroller = false;
    }

    private void HandleMenuEvents()
    {
        // Each handled event is reset to EVENT_NONE so it acts only once.
        switch (MenuRoot.Instance().GetMenuVars().MenuEvent)
        {
            case EVENT_CANCEL:
                {
                    MenuRoot.Instance().GetMenuVars().MenuEvent = EVENT_NONE;
                    MenuRoot.Instance().StartMenu("HUD", false);
                    MenuSystem.Instance().StartMenu("HUD", false);
                    break;
                }
            case EVENT_BUILDINGS:
                {
                    MenuRoot.Instance().GetMenuVars().MenuEvent = EVENT_NONE;
                    SetCategory("Buildings", true);
                    break;
                }
            case EVENT_FOLIAGE:
                {
                    MenuRoot.Instance().GetMenuVars().MenuEvent = EVENT_NONE;
                    SetCategory("Foliage", true);
                    break;
                }
        }
    }

    /// <summary>
    /// A missing or non-array category leaves the list empty, so the panel's virtual size becomes
    /// 0. The tab name is stored even then and reused on the next EnterPage.
    /// </summary>
    public void SetCategory(string categoryName, bool resetPosition)
    {
        m_LastTab = categoryName;
        m_CurrentCategoryData.Clear();
        JArray items = m_JData[categoryName] as JArray;

        if (items != null)
        {
            for (int i = 0; i < items.Count; i++)
            {
                m_CurrentCategoryData.Add(items[i].ToString());
            }
        }

        // The size is set before Reset and RefreshItems so the panel lays out the new count.
        m_ScrollPanel.SetVirtualSize(m_CurrentCategoryData.Count);

        if (resetPosition)
        {
            m_ScrollPanel.Reset();
        }

        m_ScrollPanel.RefreshItems();
    }

    public override void Render(float Delta)
    {
        base.Render(Delta);
    }

    public List<string> GetCurrentCategoryData()
    {
        return m_CurrentCategoryData;
    }

    private class ItemDetails
    {
        public SVGEntity m_Root = null;
        public SVGImage m_Thumbnail = null;
        public string m_CurrentItemID = string.Empty;

        /// <summary>
        /// Seconds of continuous selection; reset to zero on the first frame without one.
        /// </summary>
        private float m_SelectedFor = 0f;
        private float m_Fade = 0f;
        private bool m_ShouldHide = true;

        /// <summary>
        /// Fades in at 4 per second and out at 3 per second, clamped to 0..1: about 0.25 s to
        /// appear and 0.33 s to vanish. It only turns the elements visible; hiding is done by
        /// opacity. A Hide call lasts only until the next Update, which resets the flag from
        /// isSelected.
        /// </summary>
        public void Update(bool isSelected)
        {
            if (isSelected)
            {
                m_SelectedFor += Time.deltaTime;
                m_Root.SetVisible(true);
                m_Thumbnail.SetVisible(true);
                m_ShouldHide = false;
            }
            else
            {
                m_SelectedFor = 0.0f;
                m_ShouldHide = true;
            }

            if (m_ShouldHide)
            {
                // Example: fade 1.0 with a 0.1 s frame becomes 0.7.
                SetFade(m_Fade - (Time.deltaTime * 3.0f));
            }
            else
            {
                SetFade(m_Fade + (Time.deltaTime * 4.0f));
            }
        }

        public void SetItem(string id)
        {
            m_CurrentItemID = id;
        }

        public void Hide()
        {
            m_ShouldHide = true;
        }

        public void SetFade(float fade)
        {
            m_Fade = (Mathf.Clamp(fade, 0.0f, 1.0f));
            m_Root.SetOpacity(m_Fade);
            m_Thumbnail.SetOpacity(m_Fade);
        }

        public float GetSelectedForTime()
        {
            return m_SelectedFor;
        }
    }

    private static MenuLayerBuildMenu s_Instance = null;

    /// <summary>
    /// Null until Instance has run on a build menu layer.
    /// </summary>
    public static MenuLayerBuildMenu GetInstance()
    {
        return s_Instance;
    }
}
