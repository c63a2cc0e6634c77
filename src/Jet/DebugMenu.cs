/*
 * Runs an in-game debug menu as a lazily created singleton. Code registers entries with a
 * slash-separated path, a title and a callback, and the menu turns them into a tree of categories
 * the first time it is drawn after any change. Update must be called once per frame to poll F1 and
 * the hidden corner-tap gestures and to keep the FPS average. RenderOnGUI must be called from an
 * OnGUI handler; it draws the optional performance HUD and, while the menu is open, its columns.
 * Opening or closing also toggles MenuRoot's visibility, and ShouldBlockInput lets other code
 * ignore input while the menu is up and briefly after it closes.
 */
using Jet;
using System.Collections.Generic;
using UnityEngine;

namespace Jet
{
    public class DebugMenu : Singleton<DebugMenu>
    {
        /// <summary>
        /// One menu button. The tree builder places it by Path and draws its Title. Setting Path
        /// flags the entry dirty, so the next rebuild moves it.
        /// </summary>
        public class DebugMenuEntry
        {
            public string Title { get { return m_Title; } set { m_Title = value; } }
            public string Path { get { return m_Path; } set { m_Path = value; PathDirty = true; } }
            public DebugMenu.DebugMenuCallback Callback { get { return m_Callback; } set { m_Callback = value; } }
            public DebugMenu.DebugMenuCallbackWithData CallbackWithData { get { return m_CallbackWithData; } set { m_CallbackWithData = value; } }
            internal bool PathDirty { get { return m_PathDirty; } set { m_PathDirty = value; } }

            DebugMenu.DebugMenuCallback m_Callback;
            DebugMenu.DebugMenuCallbackWithData m_CallbackWithData;
            string m_Title = "DebugMenuItem";
            string m_Path = string.Empty;
            /// <summary>
            /// Passed to CallbackWithData when the button is pressed; it is ignored when only
            /// Callback is set.
            /// </summary>
            public object m_CallbackData = null;
            bool m_PathDirty = true;
			bool m_IsHidden = false;
            /// <summary>
            /// Hidden entries stay in their category but are skipped when buttons are drawn. They
            /// still count toward the page total.
            /// </summary>
            public bool IsHidden
			{
				get {
					return m_IsHidden;
				}
				set {
					m_IsHidden = value;
				}
			}
        }

        public delegate void DebugMenuCallback();
        public delegate void DebugMenuCallbackWithData(object o);

        DebugMenuEntry m_DebugMenuEntryPerformanceHUD;
        bool m_PerformanceHUDEnabled = false;
        string m_FPSCounterText = "FPS:";
        float m_FPSFrames = 0;
        float m_FPSCounter = 0;
        Rect m_PerfHUDLabelRect = new Rect();
        int m_PerfHUDFontSize = 10;
        Texture2D m_LabelBGTexure;
        /// <summary>
        /// The tree built from m_DebugMenuItems by RenderOnGUI. Each rebuild replaces it whole,
        /// which also loses the open category and its scroll page.
        /// </summary>
        DebugMenuCategory m_Root;
        bool m_Open = false;
        /// <summary>
        /// Counts down once per Update after the menu closes, so ShouldBlockInput stays true for
        /// five more frames.
        /// </summary>
        int m_InputBlockFrames = 0;

        List<DebugMenuEntry> m_DebugMenuItems = new List<DebugMenuEntry>();
        /// <summary>
        /// Private so that Singleton&lt;DebugMenu&gt; can build it, since that class throws for any
        /// type with a public constructor.
        /// </summary>
        private DebugMenu()
        {
            RefreshSizes();
            // The entry must exist before EnablePerformanceHUD runs, because that method writes
            // its title. The blank title is replaced at once with "Performance HUD:False".
            m_DebugMenuEntryPerformanceHUD = AddDebugMenuItem("PERFORMANCE", " ", TogglePerformanceHUD);
            EnablePerformanceHUD(false);

            // A 1x1 half-transparent grey texture that DrawTexture stretches behind the HUD label.
            // Apply uploads the pixel.
            m_LabelBGTexure = new Texture2D(1, 1, TextureFormat.ARGB4444, false);
            m_LabelBGTexure.SetPixel(0, 0, new Color(0.3f, 0.3f, 0.3f, 0.5f));
            m_LabelBGTexure.Apply();
        }

        /// <summary>
        /// Sizes everything from the current screen size, and only at construction, so later
        /// resolution changes are not picked up. Example at 1920x1080: buttons are 288x64.8, the
        /// back arrow is 115.2 wide, the menu font is Clamp(21.6, 8, 30) = 21 and the HUD font is
        /// Clamp(32.4, 10, 40) = 32.
        /// </summary>
        void RefreshSizes()
        {
            DebugMenuCategory.c_DebugMenuRootX = (float)Screen.width * 0.01f;
            DebugMenuCategory.c_DebugMenuRootY = (float)Screen.height * 0.01f;
            DebugMenuCategory.c_ySpacing = (float)Screen.height * 0.005f;
            DebugMenuCategory.c_xSpacing = (float)Screen.width * 0.005f;
            DebugMenuCategory.m_itemSize = new Vector2(Screen.width * 0.15f, Screen.height * 0.06f);
            DebugMenuCategory.m_backArrowSize = new Vector2(Screen.width * 0.06f, Screen.height * 0.06f);
            
            float x = (float)Screen.width * 0.12f;
            float y = (float)Screen.height * 0.07f;
            // The HUD box is 12% of the width by 7% of the height, pinned to the top-right corner.
            m_PerfHUDLabelRect = new Rect((float)Screen.width - x, 0, x, y);
            m_PerfHUDFontSize = (int)Mathf.Clamp((float)Screen.height * 0.03f, 10, 40);
            DebugMenuCategory.c_FontSize = (int)Mathf.Clamp((float)Screen.height * 0.02f, 8, 30);
        }

        /// <summary>
        /// Lets other on-screen layout shift down by the HUD height while the HUD is visible.
        /// </summary>
        public float GetPerformanceHUDYOffset()
        {
            if (m_PerformanceHUDEnabled)
            {
                return(m_PerfHUDLabelRect.height);
            }
            return(0);
        }

        /// <summary>
        /// An existing entry with the same path and title is replaced, not duplicated. The first
        /// match is removed and the new entry is appended, so it moves to the end of its category.
        /// The break right after Remove keeps the foreach enumerator from being used once the list
        /// has changed.
        /// </summary>
        public DebugMenuEntry AddDebugMenuItem(string path, string title, DebugMenuCallback callback = null)
        {
            DebugMenuEntry entry = new DebugMenuEntry();
            entry.Path = path;
            entry.Title = title;
            entry.Callback = callback;
            //make sure this is unique
            foreach (DebugMenuEntry e in m_DebugMenuItems)
            {
                if (e.Path == path && e.Title == title)
                {
                    Jet.Debug.LogWarning("Duplicate debug menu item found:" + path + title + " REPLACING");
                    m_DebugMenuItems.Remove(e);
                    break;
                }
            }

            m_DebugMenuItems.Add(entry);
            m_Dirty = true;
            return entry;
        }

        /// <summary>
        /// Appends without the path-and-title check that the other overload makes, so equal entries
        /// can coexist. When the button is pressed, CallbackWithData takes precedence over
        /// Callback.
        /// </summary>
        public DebugMenuEntry AddDebugMenuItem(string path, string title, DebugMenuCallbackWithData callback, object callbackData)
        {
            DebugMenuEntry entry = new DebugMenuEntry();
            entry.Path = path;
            entry.Title = title;
            entry.Callback = null;
            entry.CallbackWithData = callback;
            entry.m_CallbackData = callbackData;

            m_DebugMenuItems.Add(entry);
            m_Dirty = true;
            return entry;
        }

        /// <summary>
        /// Flags the tree for rebuild even when the item was never registered.
        /// </summary>
        public void RemoveDebugMenuItem(DebugMenuEntry item)
        {
            m_Dirty = true;
            if (m_DebugMenuItems.Contains(item))
            {
                m_DebugMenuItems.Remove(item);
                m_Dirty = true;
            }
        }

        /// <summary>
        /// True while the menu is open and also during the countdown frames right after it closes.
        /// </summary>
        public bool ShouldBlockInput()
        {
            return m_Open || m_InputBlockFrames > 0;
        }

        public void Update()
        {
            UpdatePerformanceHUD();
            // Releasing F1 toggles the menu. MenuRoot is hidden while the debug menu is open and
            // shown again when it closes.
            bool debugMenuHotkey = Input.GetKeyUp(KeyCode.F1);
            
            if (debugMenuHotkey)
            {
                m_Open = !m_Open;
                if (MenuRoot.Instance() != null)
                    MenuRoot.Instance().SetVisible(!m_Open);
            }

            if (!m_Open)
            {
                // Counts down only while the menu is closed, because the open branch keeps
                // resetting the value to 5.
                if (m_InputBlockFrames > 0) m_InputBlockFrames--;
                // Each counted tap re-arms the timer. If the timer runs past zero before the next
                // tap, the count starts over, so taps must come within 1.5 s (easy mode) or 1 s
                // (difficult mode) of each other.
                m_DebugTapTimer -= UnityEngine.Time.deltaTime;
                if (m_DebugTapTimer < 0 && m_DebugMenuTaps > 0)
                    m_DebugMenuTaps = 0;
                if(m_AllowSecretTaps)
                {
	                // Difficult mode needs two touches in the left 15% of the screen, one in the
	                // top 15% and one in the bottom 15% (touch y grows upward). The top one must
	                // be pressed five times while the bottom one stays held.
	                if (m_DifficultMode)
	                {
	                    //Multi touch is required for difficult debug menu opening
	                    bool tappingBottomRight = false;
	                    bool tappingTopLeft = false;
	                    //find number of fingers
	                    foreach (Touch t in Input.touches)
	                    {
	                        if (t.phase == TouchPhase.Began || t.phase == TouchPhase.Stationary || t.phase == TouchPhase.Moved)
	                        {
	                            Vector2 pos = t.position;
	                            if (pos.x < Screen.width * 0.15f && pos.y > Screen.height * 0.85f)
	                                tappingBottomRight = true;
	                            if (pos.x < Screen.width * 0.15f && pos.y < Screen.height * 0.15f)
	                                tappingTopLeft = true;
	                        }
	                    }
	                    
	                    // m_DebugTapDown makes this edge-triggered: a held pair counts once, and
	                    // counts again only after the top touch lifts.
	                    if (tappingBottomRight && tappingTopLeft && !m_DebugTapDown)
	                    {
	                        m_DebugTapTimer = 1.0f;
	                        m_DebugMenuTaps++;
	                        m_DebugTapDown = true;
	                    }
	                    
	                    if (!tappingBottomRight)
	                        m_DebugTapDown = false;
	                    if (!tappingTopLeft)
	                    {
	                        m_DebugMenuTaps = 0;//if you let go of the top left, reset immediately
	                        m_DebugTapDown = false;
	                    }
	                    
	                    if (m_DebugMenuTaps >= 5)
	                    {
	                        Open();
	                        m_DebugMenuTaps = 0;
	                    }
	                }
	                else
	                {
	                    // Easy mode counts mouse or primary-touch presses that start in the
	                    // top-right corner, with x and y both above 85% (mouse y grows upward).
	                    // Three presses within the timer window open the menu. Presses elsewhere
	                    // still set m_DebugTapDown until release but add nothing to the count.
	                    if (Input.GetMouseButtonDown(0) && !m_DebugTapDown)
	                    {
	                        m_DebugTapDown = true;
	                        Vector2 pos = Input.mousePosition;
	                        if (pos.x > Screen.width * 0.85f && pos.y > Screen.height * 0.85f)
	                        {
								m_DebugTapTimer = 1.5f;
								m_DebugMenuTaps++;
	                        }
	                    }
	                    if (Input.GetMouseButtonUp(0))
	                    {
	                        m_DebugTapDown = false;
	                    }
	                    
	                    if (m_DebugMenuTaps >= 3)
	                    {
	                        Open();
	                        m_DebugMenuTaps = 0;
	                    }
	                }
                }
            }
            else
            {
                // While the menu is open, the block counter stays full and any partial gesture is
                // cleared, so the count starts from zero after closing.
                m_InputBlockFrames = 5;
                m_DebugTapTimer = 0;
                m_DebugMenuTaps = 0;
            }
        }

        bool m_Dirty = true;
        bool m_DifficultMode = false;
        int m_DebugMenuTaps = 0;
        bool m_DebugTapDown = false;
        float m_DebugTapTimer = 1.0f;
        bool m_AllowSecretTaps = true;
        /// <summary>
        /// Draws the HUD on every call. While the menu is open, it rebuilds the category tree if an
        /// entry was added, removed or given a new path, then draws the tree.
        /// </summary>
        public void RenderOnGUI()
        {

            RenderPerformanceHUD();
            if (m_Open)
            {
                //make sure we have no content tagged as dirty
                if (!m_Dirty)
                {
                    // An entry's Path setter flags only that entry, so the list is scanned to
                    // catch path edits made after registration.
                    for (int x = 0; x < m_DebugMenuItems.Count; x++)
                    {
                        if (m_DebugMenuItems[x].PathDirty) { m_Dirty = true; break; }
                    }
                }

                if (m_Dirty || m_Root == null)
                {
                    m_Root = new DebugMenuCategory();
                    for (int x = 0; x < m_DebugMenuItems.Count; x++)
                    {
                        DebugMenuEntry entry = m_DebugMenuItems[x];
                        // Clearing each entry's flag here stops the scan above from forcing
                        // another rebuild on the next frame.
                        entry.PathDirty = false;
                        m_Dirty = false;
                        AddEntryToRoot(entry);
                    }
                }
                m_Root.Render();
            }
        }

        public void Close()
        {
            m_Open = false;
            if (MenuRoot.Instance() != null)
                MenuRoot.Instance().SetVisible(!m_Open);
        }

        public void Open()
        {
            m_Open = true;
            if (MenuRoot.Instance() != null)
                MenuRoot.Instance().SetVisible(!m_Open);
        }
        
        public bool IsOpen()
        {
            return m_Open;
        }

        /// <summary>
        /// An empty path puts the entry straight into the root. "A/B" walks or creates A and then B
        /// under it. A plain name creates or reuses one child. Segments must match category names
        /// exactly, so "A//B" makes a category with an empty name between A and B.
        /// </summary>
        private void AddEntryToRoot(DebugMenuEntry entry)
        {
            DebugMenuCategory entryRoot = null;
            //is it a root ?
            if (entry.Path.Length <= 0)
            {
                entryRoot = m_Root;
            }
            else if (entry.Path.Contains("/"))
            {
                //strip out the path and look for child nodes as we go
                string[] categories = entry.Path.Split(new char[] { '/' });
                DebugMenuCategory root = m_Root;
                for (int i = 0; i < categories.Length; i++)
                {
                    root = GetChildCategory(root, categories[i]);
                }
                entryRoot = root;
            }
            else
            {
                entryRoot = GetChildCategory(m_Root, entry.Path);
            }

            if (entryRoot != null)
            {
                entryRoot.m_Items.Add(entry);
            }
        }

        /// <summary>
        /// Linear search by exact name. Because missing categories are created here, categories
        /// appear in the order their first entry was registered.
        /// </summary>
        private DebugMenuCategory GetChildCategory(DebugMenuCategory root, string childName)
        {
            //see if we already have a child 
            for (int i = 0; i < root.m_ChildCategories.Count; i++)
            {
                if (root.m_ChildCategories[i].m_Name == childName)
                {
                    return root.m_ChildCategories[i];
                }
            }

            //otherwise create one
            DebugMenuCategory newChildCat = new DebugMenuCategory();
            newChildCat.m_Name = childName;
            root.m_ChildCategories.Add(newChildCat);

            return newChildCat;
        }


        /// <summary>
        /// Also rewrites the menu entry's title so its button shows the current state.
        /// </summary>
        public void EnablePerformanceHUD(bool enable)
        {
            m_PerformanceHUDEnabled = enable;
            m_DebugMenuEntryPerformanceHUD.Title = "Performance HUD:" + m_PerformanceHUDEnabled.ToString();
        }


        public void TogglePerformanceHUD()
        {
            EnablePerformanceHUD(!m_PerformanceHUDEnabled);
        }


        /// <summary>
        /// Frames are counted only while the HUD is on, and each average covers 16 frames. Example:
        /// 16 frames over 0.8 s give 0.05 s per frame, shown as FPS:20 and MS:50.
        /// </summary>
        private void UpdatePerformanceHUD()
        {
            if (m_PerformanceHUDEnabled)
            {
                m_FPSCounter += UnityEngine.Time.deltaTime;
                m_FPSFrames++;
                if (m_FPSFrames > 15)
                {
                    float ms = m_FPSCounter / m_FPSFrames;
                    float fps = 1.0f / ms;
                    m_FPSCounterText = "FPS:" + fps.ToString("###.#") + "\nMS:" + (ms * 1000).ToString("###.#");
                    m_FPSFrames = 0;
                    m_FPSCounter = 0;
                }
            }
        }

        private void RenderPerformanceHUD()
        {
            if (m_PerformanceHUDEnabled)
            {
                // Sets alignment and font size on the shared GUI.skin label style, so labels drawn
                // later in the same pass inherit them.
                UnityEngine.GUI.skin.label.alignment = TextAnchor.UpperRight;
                UnityEngine.GUI.skin.label.fontSize = m_PerfHUDFontSize;
                GUI.DrawTexture(m_PerfHUDLabelRect, m_LabelBGTexure);
                UnityEngine.GUI.Label(m_PerfHUDLabelRect, m_FPSCounterText);
            }
        }

        public int GetOverlayFontSize()
        {
            return m_PerfHUDFontSize;
        }


        /// <summary>
        /// Turns the hidden corner-tap gesture on or off; F1 and Open still work either way.
        /// </summary>
        public void AllowSecretTaps(bool allow)
        {
            m_AllowSecretTaps = allow;
        }

        //--------------------------------------------------
        // The debug menu container
        //--------------------------------------------------
        private class DebugMenuCategory
        {
            public DebugMenuCategory()
            {
            }

            /// <summary>
            /// Layout values shared by every category. RefreshSizes overwrites them when the
            /// DebugMenu is constructed.
            /// </summary>
            public static float c_DebugMenuRootX = 20;
            public static float c_DebugMenuRootY = 20;
            public static float c_ySpacing = 5;
            public static float c_xSpacing = 5;
            public static Vector2 m_itemSize = new Vector2(180, 50);
            public static Vector2 m_backArrowSize = new Vector2(100, 50);
            public static int c_FontSize = 15;
            /// <summary>
            /// Buttons per column page, counting child categories and entries together.
            /// </summary>
            public static int m_ItemsPerPage = 10;

            public int m_ScrollPage = 0;
            public string m_Name = "Root";
            public List<DebugMenuCategory> m_ChildCategories = new List<DebugMenuCategory>();
            public List<DebugMenuEntry> m_Items = new List<DebugMenuEntry>();
            /// <summary>
            /// Index into m_ChildCategories of the expanded child, or -1 when none is expanded. The
            /// expanded child is drawn as the next column to the right.
            /// </summary>
            public int m_OpenChildCategoryIndex = -1;

            /// <summary>
            /// Draws one column, then recursively draws its open child in the next column. Every
            /// button press returns at once, because the press can change what the rest of this
            /// pass would draw.
            /// </summary>
            public void Render(int tier = 0, DebugMenuCategory parent = null, float childYOffset = 0)
            {
                float yPos = c_DebugMenuRootY;

                if (childYOffset > 0) yPos = childYOffset;

                float xPos = c_DebugMenuRootX;
                // A column's x skips one item width for each earlier tier, plus one back-arrow
                // width for each earlier child column. With the initial values (x 20, items 180,
                // arrow 100, spacing 5), tier 1 starts at 205 and tier 2 at 20 + 105 + 370 = 495,
                // which is where tier 1's items end after its own arrow.
                if (tier > 1) xPos += (m_backArrowSize.x + c_xSpacing) * (tier - 1);
                xPos += (m_itemSize.x + c_xSpacing) * tier;

                UnityEngine.GUI.skin.button.fontSize = DebugMenuCategory.c_FontSize;
                UnityEngine.GUI.skin.button.wordWrap = true;
                UnityEngine.GUI.backgroundColor = Color.red;
                if (parent != null)
                {
                    if (UnityEngine.GUI.Button(new Rect(new Vector2(xPos, yPos), m_backArrowSize), "<<<"))
                    {
                        parent.m_OpenChildCategoryIndex = -1;
                        return; //since the entire contents may have changed..we can't try and render anything
                    }
                    xPos += m_backArrowSize.x + c_xSpacing;
                    // A child column puts its back arrow level with the parent's button that
                    // opened it (childYOffset), then starts its own buttons back at the top.
                    yPos = c_DebugMenuRootY;
                }
                else
                {
                    if (UnityEngine.GUI.Button(new Rect(new Vector2(xPos, yPos), m_itemSize), "CLOSE"))
                    {
                        Singleton<DebugMenu>.Instance().Close();
                        return; //since the entire contents may have changed..we can't try and render anything
                    }
                    // The root column draws CLOSE first, so its items begin one row down.
                    yPos += c_ySpacing + m_itemSize.y;
                }

                //make sure the page is a viable page
                int totalItems = m_ChildCategories.Count + m_Items.Count;
                // Example: 3 categories and 15 entries make 18 items, which gives CeilToInt(1.8) =
                // 2 pages.
                int numPages = Mathf.CeilToInt((float)totalItems / (float)m_ItemsPerPage);
                if (numPages <= 1) m_ScrollPage = 0;

                int itemStart = 0;
                int itemsLeft = m_ItemsPerPage;

                if (m_ScrollPage > 0)
                {
                    itemStart += (m_ScrollPage * m_ItemsPerPage);
                }

                //does this category have any children ?
                int actualItems = m_ChildCategories.Count;
                // Categories fill the pages before entries. itemStart drops by one for each
                // category drawn, then by the number of categories not drawn, which leaves the
                // entry index where this page starts. Example with 3 categories, 15 entries and 10
                // per page: page 0 draws the 3 categories and entries 0-6; page 1 skips the
                // categories, starts at entry 10 - 3 = 7 and draws entries 7-14.
                for (int i = itemStart; i < m_ChildCategories.Count; i++)
                {
                    if (itemsLeft <= 0) break;
                    // Records the y of the open category's button for its child column, but only
                    // when that button is on this page.
                    if (i == m_OpenChildCategoryIndex) childYOffset = yPos;
                    GUI.backgroundColor = Color.green;
                    if (UnityEngine.GUI.Button(new Rect(new Vector2(xPos, yPos), m_itemSize), m_ChildCategories[i].m_Name))
                    {
                        m_OpenChildCategoryIndex = i;
                        return; //since the entire contents may have changed..we can't try and render anything
                    }
                    yPos += c_ySpacing + m_itemSize.y;
                    itemsLeft--;
                    itemStart--;
                    actualItems--;
                }

                itemStart -= actualItems;
                if (itemStart < 0) itemStart = 0;

                for (int i = itemStart; i < m_Items.Count; i++)
                {
                    if (itemsLeft <= 0) break;
					if (m_Items[i].IsHidden) continue;
                    GUI.backgroundColor = Color.blue;
                    if (UnityEngine.GUI.Button(new Rect(new Vector2(xPos, yPos), m_itemSize), m_Items[i].Title))
                    {
                        if (m_Items[i].CallbackWithData != null)
                        {
                            m_Items[i].CallbackWithData(m_Items[i].m_CallbackData);
                        }
                        else if (m_Items[i].Callback != null)
                        {
                            m_Items[i].Callback();
                        }
                        return; //since the entire contents may have changed..we can't try and render anything
                    }
                    yPos += c_ySpacing + m_itemSize.y;
                    itemsLeft--;
                }

                if (numPages > 1)
                {
                    // Empty rows are padded so the page button sits in the same place on every
                    // page.
                    while (itemsLeft > 0)
                    {
                        yPos += c_ySpacing + m_itemSize.y;
                        itemsLeft--;
                    }

                    GUI.backgroundColor = Color.gray;
                    if (UnityEngine.GUI.Button(new Rect(new Vector2(xPos, yPos), m_itemSize), "PAGE:" + (m_ScrollPage + 1) + "/" + numPages))
                    {
                        // The page button cycles through the pages, wrapping from the last page
                        // back to the first.
                        m_ScrollPage++;
                        if (m_ScrollPage >= numPages) m_ScrollPage = 0;
                    }
                    yPos += c_ySpacing + m_itemSize.y;
                }

                //now thet those are done, if anything is open. render it
                if (m_OpenChildCategoryIndex >= 0 && m_OpenChildCategoryIndex < m_ChildCategories.Count)
                    m_ChildCategories[m_OpenChildCategoryIndex].Render(tier + 1, this, childYOffset);
            }

        }

    }
}
