/*
 * Draws one row of the build menu for a building ID and reports whether that building is locked.
 * SetMenuData must run first: it finds the row's root by the element's "name" attribute and binds
 * the named image, text and cost children under it. Refresh takes the ID at its index in the build
 * menu's current category and passes it to RefreshInternal. RefreshInternal stores the ID, then
 * fills the name, description, render and cost display. IsLocked and GetCurrentObjectID then read
 * that stored ID. GetBuildingRender is static and also falls back to shorter forms of the ID when
 * no render matches the full one.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

using Newtonsoft.Json.Linq;

using Jet;
using SyraDex;
using Jet.Menus;

public class MenuOptionBuildMenuItem : MenuOption {
	public SVGEntity m_Root;

	public SVGImage m_Image;
	public SVGText m_Label;
	public SVGText m_Description;

	public SVGEntity m_CostsBG;
	public SVGText m_Cost1Text;
	public SVGText m_Cost2Text;
	public SVGImage m_Cost1Icon;
	public SVGImage m_Cost2Icon;

	public string m_CurrentObjectID = string.Empty;

	public override void SetMenuData(MenuLayer layer, SVGResource svg, XmlElement element) {

		base.SetMenuData(layer, svg, element);

		string name = element.GetAttribute("name");
		SVGEntity root = m_SVGEntity.Find(m_SVGEntity, name, typeof(SVGEntity));
		
		m_Root = root;
		m_Image			= m_SVGEntity.Find(root, "ItemImage",	typeof(SVGImage)) as SVGImage;
		m_Label			= m_SVGEntity.Find(root, "ItemName",	typeof(SVGText)) as SVGText;
		m_Description	= m_SVGEntity.Find(root, "ItemDescription",	typeof(SVGText)) as SVGText;

		m_CostsBG		= m_SVGEntity.Find(root, "CostBG",		typeof(SVGEntity));
		m_Cost1Text		= m_SVGEntity.Find(root, "Cost1",		typeof(SVGText)) as SVGText;
		m_Cost2Text		= m_SVGEntity.Find(root, "Cost2",		typeof(SVGText)) as SVGText;
		m_Cost1Icon		= m_SVGEntity.Find(root, "CostIcon1",	typeof(SVGImage)) as SVGImage;
		m_Cost2Icon		= m_SVGEntity.Find(root, "CostIcon2",	typeof(SVGImage)) as SVGImage;

	}

	/// <summary>
	/// An index beyond the category list leaves the row showing whatever it last displayed.
	/// </summary>
	public override void Refresh(int index) {

		base.Refresh(index);
		List<string> categoryContent = MenuLayerBuildMenu.GetInstance().GetCurrentCategoryData();
		if(categoryContent != null && categoryContent.Count > index) {
			RefreshInternal(categoryContent[index]);
		}

	}

	public override void Process() {
		base.Process();
	}
	
	/// <summary>
	/// Locked by the rule of the uGUI BuildMenuItem: before its unlock day or at its hard build cap,
	/// unless anything may be built.
	/// </summary>
	public bool IsLocked() {
		// Only the level-1 economy entry is read, so the unlock day and the build cap both come
		// from it.
		EconomyLevelData entry = EconomyDatabase.Instance().GetEntry(m_CurrentObjectID, 1);
		// A building with no economy entry is never locked.
		if(GameConfig.GameCheats.CAN_BUILD_ANYTHING || entry == null) {
			return false;
		}
		ChallengeProgressData challenge = PlayerProfile.Instance().GetCurrentChallengeData();
		// With no current challenge the day counts as 1, so any building with a prerequisite level
		// above 1 stays locked. For example, a prerequisite of 3 locks the building on days 1 and
		// 2, and it is also locked once its building count reaches the max count.
		int currentDay = challenge != null ? challenge.GetCurrentDay() : 1;
		return currentDay < entry.m_PreReqLevel || Singleton<WorldObjectManager>.Instance().GetBuildingCount(m_CurrentObjectID) >= entry.m_MaxCount;
	}

	public void RefreshInternal(string databaseID) {

		// The ID is stored before anything else because SetRender and IsLocked read
		// m_CurrentObjectID rather than taking an argument.
		m_CurrentObjectID = databaseID;

		// An empty ID means an empty slot, so the whole row is hidden.
		if(databaseID.Length > 0) {

			m_Label.SetText(Building.GetLocalisedName(databaseID));
			SetDescription(Building.GetLocalisedDescription(databaseID));

			JToken data = ObjectDatabase.Instance().GetBuildingData(databaseID);
			// Only the object database entry decides whether the row is visible. The name,
			// description and cost parts are still filled in either way.
			if(data != null) {
				m_Root.SetVisible(true);
				SetRender(m_Image);
				Texture2D render = GetBuildingRender(databaseID);
			} else {
				m_Root.SetVisible(false);
			}

			// Every cost part is hidden first, so a missing economy entry, or zero coin and
			// premium costs, shows no cost at all.
			m_CostsBG.SetVisible(false);
			m_Cost1Text.SetVisible(false);
			m_Cost1Icon.SetVisible(false);
			m_Cost2Text.SetVisible(false);
			m_Cost2Icon.SetVisible(false);

			EconomyLevelData data2 = EconomyDatabase.Instance().GetEntry(databaseID, 1);
			if(data2 != null) {
				int cost1 = data2.BuildCostCoins;
				int cost2 = data2.BuildCostPremium;

				// With both costs positive, coins go in slot 1 and premium currency in slot 2,
				// both on the shared background.
				if(cost1 > 0 && cost2 > 0) {
					m_CostsBG.SetVisible(true);
					m_Cost1Text.SetVisible(true);
					m_Cost2Text.SetVisible(true);
					m_Cost1Icon.SetVisible(true);
					m_Cost2Icon.SetVisible(true);

					m_Cost1Text.SetText(cost1.ToString());
					m_Cost2Text.SetText(cost2.ToString());

					m_Cost1Icon.SetTexture("SVG/PNG/HUD_Coin.png");
					m_Cost2Icon.SetTexture("SVG/PNG/HUD_PremiumCurrency.png");
				} else if(cost1 > 0) {
					m_CostsBG.SetVisible(true);
					m_Cost1Icon.SetVisible(true);
					m_Cost1Text.SetVisible(true);

					m_Cost1Text.SetText(cost1.ToString());
					m_Cost1Icon.SetTexture("SVG/PNG/HUD_Coin.png");
				} else if(cost2 > 0) {
					m_CostsBG.SetVisible(true);
					m_Cost1Icon.SetVisible(true);
					m_Cost1Text.SetVisible(true);

					m_Cost1Text.SetText(cost2.ToString());
					m_Cost1Icon.SetTexture("SVG/PNG/HUD_PremiumCurrency.png");
				}
			}

		} else {
			m_Root.SetVisible(false);
		}

	}

	/// <summary>
	/// Reads m_CurrentObjectID, so it must be called after that field is set. When no render is
	/// found, it falls back to the generic build-menu icon.
	/// </summary>
	public void SetRender(SVGImage target) {
		Texture2D render = GetBuildingRender(m_CurrentObjectID);
		if(render != null) {
			target.SetTexture(render, "Custom/SpriteShader");
		} else {
			target.SetTextureFromPath("SVG/PNG/HUD_Icon_BuildMenu.png");
		}
	}

	/// <summary>
	/// First tries "BuildingRenders/" plus the full ID. If that fails, it tries shorter forms of
	/// the ID, dropping one more trailing character each time. For example, "Hut03" is tried as
	/// "Hut03", "Hut0", "Hut", then "Hu". Returns null if none of them load.
	/// </summary>
	public static Texture2D GetBuildingRender(string databaseID) {

		Texture2D render = PlatformUtils.LoadResource("BuildingRenders/" + databaseID, typeof(Texture2D)) as Texture2D;
		if(render == null) {
			string id2 = databaseID.Substring(0, databaseID.Length - 1);
			render = PlatformUtils.LoadResource("BuildingRenders/" + id2, typeof(Texture2D)) as Texture2D;

			if(render == null) {
				id2 = databaseID.Substring(0, id2.Length - 1);
				render = PlatformUtils.LoadResource("BuildingRenders/" + id2, typeof(Texture2D)) as Texture2D;
			}

			if(render == null) {
				id2 = databaseID.Substring(0, id2.Length - 1);
				render = PlatformUtils.LoadResource("BuildingRenders/" + id2, typeof(Texture2D)) as Texture2D;
			}

			if(render == null) {
				render = PlatformUtils.LoadResource("BuildingRenders/" + id2, typeof(Texture2D)) as Texture2D;
			}

		}
		return render;
	}

	/// <summary>
	/// The description text is always made visible, even when the string is empty.
	/// </summary>
	private void SetDescription(string description) {

		m_Description.SetVisible(true);
		m_Description.SetText(description);

	}

	public string GetCurrentObjectID() {
		return m_CurrentObjectID;
	}

}
