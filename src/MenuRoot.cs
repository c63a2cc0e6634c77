using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using System.Xml;
using UnityEngine;
using Jet.Menus;
using SyraDex;

/// <summary>
/// Root of the SVG menus (an object of the main scene). It loads menu lists (Resources XML, see
/// below), makes each layer by its class name with its SVG document, and runs the layers that are
/// on every frame: Process and Animate in Update, LateProcess and Render in LateUpdate. A layer is
/// on when it is always on, when it belongs to the current menu (StartMenu), or when it is the
/// popup shown. A tap (press and release) on a touchable option of a layer that has focus posts
/// the option's event to GetMenuVars().MenuEvent, where the layers read it on the next frame; an
/// event no layer took that frame is dropped. A held press consumes the input (InputManager), so
/// the world camera leaves it alone.
///
/// Menu list format (a MenuList element):
///   &lt;Layer name="HUD" class="MenuLayerHUD" svg="UI/SVG/HUD" popup="false" always="false"
///          menus="HUD BuildMenu" depth="0"&gt;
///     &lt;Button name="OpenBuildMenuButton" event="21"/&gt;
///     &lt;ScrollPanel name="Levels" option="MenuOptionLevelSelect" axis="y" spacing="150"&gt;
///       &lt;Slot name="Level0" event="1010"/&gt;
///     &lt;/ScrollPanel&gt;
///   &lt;/Layer&gt;
///   &lt;TexturePage file="TexturePages/Menu"/&gt;   (boot list only; loaded by SecondStageInit)
/// name: the layer's name (a menu of that name shows it; a popup is shown by it). class: a
/// MenuLayer subclass. svg: its document (Resources path). popup: shown only through ShowPopup
/// and QueuePopup. always: on from the moment its list is loaded. menus: the menus it shows in
/// (default: its own name). depth: order, higher on top (touches go to the top first). Button and
/// Slot name a node of the document and the event a tap on it posts (0 or none: not touchable);
/// a ScrollPanel names its node, the MenuOption class of its slots, its scroll axis (x or y) and
/// the SVG units one slot scrolls by.
/// </summary>
public class MenuRoot : MonoBehaviour
{
	/// <summary>
	/// The variables the layers share.
	/// </summary>
	public class MenuVars
	{
		/// <summary>
		/// The last event posted by a tap; MenuLayer.EVENT_NONE (0) when there is none.
		/// </summary>
		public int MenuEvent = MenuLayer.EVENT_NONE;
	}

	static MenuRoot s_Instance = null;

	MenuVars m_MenuVars = new MenuVars();

	/// <summary>
	/// Every layer made, by depth (lowest first).
	/// </summary>
	List<MenuLayer> m_Layers = new List<MenuLayer>();
	/// <summary>
	/// Entries of the list being loaded that are not made yet, and the layers made from it that
	/// wait for Initialize.
	/// </summary>
	List<XmlElement> m_PendingEntries = new List<XmlElement>();
	List<MenuLayer> m_NewLayers = new List<MenuLayer>();

	string m_CurrentMenu = string.Empty;
	/// <summary>
	/// Null unless a menu change is under way.
	/// </summary>
	string m_NextMenu = null;
	List<string> m_MenuHistory = new List<string>();

	MenuLayer m_ShownPopup = null;
	List<string> m_PopupQueue = new List<string>();

	/// <summary>
	/// The layer whose option is pressed.
	/// </summary>
	MenuLayer m_PressedLayer = null;

	bool m_Visible = true;

	TexturePageLoader m_TexturePages;
	DRABETROSpriteRenderer m_SpriteRenderer;

	/// <summary>
	/// Null until the main scene's MenuRoot has woken.
	/// </summary>
	public static MenuRoot Instance()
	{
		return s_Instance;
	}

	void Awake()
	{
		s_Instance = this;
		m_TexturePages = gameObject.AddComponent<TexturePageLoader>();
		m_SpriteRenderer = gameObject.AddComponent<MenuSpriteRenderer>();
	}

	/// <summary>
	/// First step of the boot: creates the text managers (the dictionary loads in English until
	/// the profile picks a language), hands the texture pages to the SVG documents, and loads the
	/// boot list at once, so its layers (the load screen) are up when this returns.
	/// </summary>
	public void BootStrapInit(string menuListPath)
	{
		SyraDexStartup.CreateManagers();
		SVGResource.SetTexturePages(m_TexturePages);
		LoadAdditiveMenuList(menuListPath, false);
	}

	/// <summary>
	/// After the boot: loads the texture pages the boot list names, which the full menus use.
	/// </summary>
	public void SecondStageInit()
	{
		m_TexturePages.LoadTexturePages();
	}

	/// <summary>
	/// Adds the layers of a menu list: all at once, or with async one per frame, in which case
	/// PollAdditiveMenuListLoad tells when the list is done. The layers of the list get Initialize
	/// once they are all made; those always on are then entered.
	/// </summary>
	public void LoadAdditiveMenuList(string menuListPath, bool async)
	{
		TextAsset asset = Resources.Load(Path.ChangeExtension(menuListPath, null)) as TextAsset;
		if (asset == null)
		{
			Jet.Debug.LogError("MenuRoot: missing menu list " + menuListPath);
			return;
		}
		XmlDocument document = new XmlDocument();
		document.LoadXml(asset.text);
		foreach (XmlNode node in document.DocumentElement.ChildNodes)
		{
			XmlElement element = node as XmlElement;
			if (element == null)
			{
				continue;
			}
			if (element.Name == "Layer")
			{
				m_PendingEntries.Add(element);
			}
			else if (element.Name == "TexturePage")
			{
				m_TexturePages.m_TexturePageFiles.Add(element.GetAttribute("file"));
			}
		}
		if (!async)
		{
			while (m_PendingEntries.Count > 0)
			{
				MakeNextLayer();
			}
		}
	}

	/// <summary>
	/// True once the lists asked for are loaded.
	/// </summary>
	public bool PollAdditiveMenuListLoad()
	{
		return m_PendingEntries.Count == 0;
	}

	void MakeNextLayer()
	{
		XmlElement entry = m_PendingEntries[0];
		m_PendingEntries.RemoveAt(0);
		MenuLayer layer = MakeLayer(entry);
		if (layer != null)
		{
			m_NewLayers.Add(layer);
		}
		if (m_PendingEntries.Count > 0)
		{
			return;
		}

		List<MenuLayer> made = new List<MenuLayer>(m_NewLayers);
		m_NewLayers.Clear();
		foreach (MenuLayer newLayer in made)
		{
			newLayer.Initialize();
		}
		foreach (MenuLayer newLayer in made)
		{
			if (newLayer.m_AlwaysOn)
			{
				newLayer.m_Active = true;
				newLayer.EnterPage();
			}
		}
	}

	/// <summary>
	/// Null, with an error logged, when the class or the document is missing.
	/// </summary>
	MenuLayer MakeLayer(XmlElement entry)
	{
		string name = entry.GetAttribute("name");
		Type type = FindType(entry.GetAttribute("class"));
		if (type == null || !typeof(MenuLayer).IsAssignableFrom(type))
		{
			Jet.Debug.LogError("MenuRoot: no layer class " + entry.GetAttribute("class") + " for " + name);
			return null;
		}
		SVGResource svg = new SVGResource();
		if (!svg.Load(entry.GetAttribute("svg")))
		{
			return null;
		}

		MenuLayer layer = (MenuLayer)Activator.CreateInstance(type);
		layer.m_Name = name;
		layer.m_SVGResource = svg;
		layer.m_IsPopup = entry.GetAttribute("popup") == "true";
		layer.m_AlwaysOn = entry.GetAttribute("always") == "true";
		string menus = entry.GetAttribute("menus");
		layer.m_Menus.AddRange(menus.Length > 0 ? menus.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries) : new string[] { name });
		int.TryParse(entry.GetAttribute("depth"), out layer.m_Depth);

		foreach (XmlNode node in entry.ChildNodes)
		{
			XmlElement element = node as XmlElement;
			if (element == null)
			{
				continue;
			}
			if (element.Name == "Button")
			{
				MenuOption button = new MenuOption();
				button.SetMenuData(layer, svg, element);
				layer.m_Options.Add(button);
			}
			else if (element.Name == "ScrollPanel")
			{
				layer.m_ScrollPanels.Add(MakeScrollPanel(layer, svg, element));
			}
		}

		layer.Instance();

		int index = 0;
		while (index < m_Layers.Count && m_Layers[index].m_Depth <= layer.m_Depth)
		{
			index++;
		}
		m_Layers.Insert(index, layer);
		return layer;
	}

	MenuScrollPanel MakeScrollPanel(MenuLayer layer, SVGResource svg, XmlElement element)
	{
		string name = element.GetAttribute("name");
		float spacing = 0.0f;
		float.TryParse(element.GetAttribute("spacing"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out spacing);
		MenuScrollPanel panel = new MenuScrollPanel(name, layer, svg.Find(name), element.GetAttribute("axis") == "x", spacing);

		Type optionType = FindType(element.GetAttribute("option"));
		if (optionType == null || !typeof(MenuOption).IsAssignableFrom(optionType))
		{
			Jet.Debug.LogError("MenuRoot: no option class " + element.GetAttribute("option") + " for " + name + " of " + layer.GetName());
			return panel;
		}
		foreach (XmlNode node in element.ChildNodes)
		{
			XmlElement slot = node as XmlElement;
			if (slot != null && slot.Name == "Slot")
			{
				MenuOption option = (MenuOption)Activator.CreateInstance(optionType);
				option.SetMenuData(layer, svg, slot);
				panel.GetSlots().Add(option);
				layer.m_Options.Add(option);
			}
		}
		return panel;
	}

	/// <summary>
	/// A class by its full name, from any assembly loaded beside the game's.
	/// </summary>
	static Type FindType(string name)
	{
		foreach (Assembly assembly in AssemblyLoadContext.GetLoadContext(typeof(MenuRoot).Assembly).Assemblies)
		{
			Type type = assembly.GetType(name);
			if (type != null)
			{
				return type;
			}
		}
		return null;
	}

	/// <summary>
	/// Switches to the menu of that name on the coming frames: the layers of the current menu get
	/// ExitPage until each returns true, then those of the new one EnterPage. clearHistory forgets
	/// the menus passed through, otherwise the current one is added to them.
	/// </summary>
	public void StartMenu(string menuName, bool clearHistory)
	{
		if (clearHistory)
		{
			m_MenuHistory.Clear();
		}
		else if (m_CurrentMenu.Length > 0)
		{
			m_MenuHistory.Add(m_CurrentMenu);
		}

		bool found = false;
		foreach (MenuLayer layer in m_Layers)
		{
			if (InMenu(layer, m_CurrentMenu) && layer.m_Active)
			{
				layer.m_Exiting = true;
			}
			found |= InMenu(layer, menuName);
		}
		if (!found)
		{
			Jet.Debug.LogError("MenuRoot: no menu " + menuName);
		}
		m_NextMenu = menuName;
	}

	static bool InMenu(MenuLayer layer, string menuName)
	{
		return !layer.m_IsPopup && !layer.m_AlwaysOn && layer.m_Menus.Contains(menuName);
	}

	/// <summary>
	/// True from StartMenu until the new menu is entered.
	/// </summary>
	public bool IsChangingMenu()
	{
		return m_NextMenu != null;
	}

	/// <summary>
	/// Empty before the first menu starts.
	/// </summary>
	public string GetCurrentMenuName()
	{
		return m_CurrentMenu;
	}

	void StepMenuChange()
	{
		if (m_NextMenu == null)
		{
			return;
		}
		bool exited = true;
		foreach (MenuLayer layer in m_Layers.ToArray())
		{
			if (layer.m_Active && layer.m_Exiting)
			{
				if (layer.ExitPage(eMenuAction.eAction_Select))
				{
					layer.m_Active = false;
					layer.m_Exiting = false;
				}
				else
				{
					exited = false;
				}
			}
		}
		if (!exited)
		{
			return;
		}

		m_CurrentMenu = m_NextMenu;
		m_NextMenu = null;
		foreach (MenuLayer layer in m_Layers.ToArray())
		{
			if (InMenu(layer, m_CurrentMenu))
			{
				layer.m_Active = true;
				layer.EnterPage();
			}
		}
	}

	/// <summary>
	/// Shows the popup after those queued before it, once no popup is shown.
	/// </summary>
	public void QueuePopup(string popupName)
	{
		m_PopupQueue.Add(popupName);
	}

	/// <summary>
	/// Shows the popup at once, in place of any popup shown.
	/// </summary>
	public void ShowPopup(string popupName)
	{
		MenuLayer popup = null;
		foreach (MenuLayer layer in m_Layers)
		{
			if (layer.m_IsPopup && layer.m_Name == popupName)
			{
				popup = layer;
			}
		}
		if (popup == null)
		{
			Jet.Debug.LogError("MenuRoot: no popup " + popupName);
			return;
		}
		if (m_ShownPopup != null)
		{
			RemovePopup(m_ShownPopup.m_Name);
		}
		m_ShownPopup = popup;
		popup.m_Active = true;
		popup.EnterPage();
	}

	/// <summary>
	/// Takes the popup down if it is the one shown; the next queued one shows on the next frame.
	/// </summary>
	public void RemovePopup(string popupName)
	{
		if (m_ShownPopup == null || m_ShownPopup.m_Name != popupName)
		{
			return;
		}
		MenuLayer popup = m_ShownPopup;
		m_ShownPopup = null;
		popup.ExitPage(eMenuAction.eAction_Select);
		popup.m_Active = false;
	}

	public bool IsPopupShown()
	{
		return m_ShownPopup != null;
	}

	public bool IsPopupQueued()
	{
		return m_PopupQueue.Count > 0;
	}

	/// <summary>
	/// While a popup is shown only it is on top.
	/// </summary>
	internal bool IsOnTop(MenuLayer layer)
	{
		return m_ShownPopup == null || m_ShownPopup == layer;
	}

	public MenuVars GetMenuVars()
	{
		return m_MenuVars;
	}

	/// <summary>
	/// Hidden menus are not rendered and take no touches; they still run.
	/// </summary>
	public void SetVisible(bool visible)
	{
		m_Visible = visible;
	}

	/// <summary>
	/// Lays every document's text out again (after a change of language).
	/// </summary>
	public void TouchAllSVG()
	{
		foreach (MenuLayer layer in m_Layers)
		{
			layer.GetHierarchy().Touch();
		}
	}

	public DRABETROSpriteRenderer GetSpriteRenderer()
	{
		return m_SpriteRenderer;
	}

	public TexturePageLoader GetTexturePages()
	{
		return m_TexturePages;
	}

	void Update()
	{
		if (m_PendingEntries.Count > 0)
		{
			MakeNextLayer();
		}

		MenuControllers.Update();
		StepMenuChange();
		if (m_ShownPopup == null && m_PopupQueue.Count > 0)
		{
			string next = m_PopupQueue[0];
			m_PopupQueue.RemoveAt(0);
			ShowPopup(next);
		}

		MenuLayer[] layers = m_Layers.ToArray();
		foreach (MenuLayer layer in layers)
		{
			if (layer.m_Active)
			{
				layer.Process();
			}
		}
		m_MenuVars.MenuEvent = MenuLayer.EVENT_NONE;
		foreach (MenuLayer layer in layers)
		{
			if (layer.m_Active)
			{
				layer.Animate();
			}
		}

		ProcessTouch();
	}

	/// <summary>
	/// A touch going down on a touchable option of a layer with focus (top layer first) presses
	/// it; the press consumes the input while held, and its release over the option runs it.
	/// </summary>
	void ProcessTouch()
	{
		TouchData touch = MenuControllers.GetTouchData(0);
		if (touch.touchThisFrame && m_Visible && m_PressedLayer == null && !InputManager.Instance().IsInputConsumed())
		{
			for (int i = m_Layers.Count - 1; i >= 0 && m_PressedLayer == null; i--)
			{
				MenuLayer layer = m_Layers[i];
				if (!layer.HasFocus())
				{
					continue;
				}
				Vector2 pos = layer.GetSVGPos(0);
				for (int j = layer.m_Options.Count - 1; j >= 0; j--)
				{
					MenuOption option = layer.m_Options[j];
					if (option.IsTouchable() && option.HitTest(pos))
					{
						layer.m_PressedOption = option;
						m_PressedLayer = layer;
						break;
					}
				}
			}
		}

		if (m_PressedLayer == null)
		{
			return;
		}
		MenuOption pressed = m_PressedLayer.m_PressedOption;
		if (pressed == null)
		{
			// Its layer went off.
			m_PressedLayer = null;
			return;
		}
		InputManager.Instance().ConsumeInput();
		if (!touch.touchDown)
		{
			if (touch.releaseThisFrame && m_PressedLayer.HasFocus() && pressed.HitTest(m_PressedLayer.GetSVGPos(0)))
			{
				pressed.Run();
			}
			m_PressedLayer.m_PressedOption = null;
			m_PressedLayer = null;
		}
	}

	void LateUpdate()
	{
		MenuLayer[] layers = m_Layers.ToArray();
		foreach (MenuLayer layer in layers)
		{
			if (layer.m_Active)
			{
				layer.LateProcess();
			}
		}
		m_SpriteRenderer.ClearSprites();
		if (!m_Visible)
		{
			return;
		}
		foreach (MenuLayer layer in layers)
		{
			if (layer.m_Active)
			{
				layer.Render(Time.deltaTime);
			}
		}
	}
}
