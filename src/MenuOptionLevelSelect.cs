/*
 * Draws one entry of the level-select list. SetMenuData binds the preview image, title and
 * description under the root named by the element's "name" attribute, and sets the title to fit
 * its box. Refresh looks up the level scene at its index, shows that level's ID, description and
 * preview, and hides the entry when there is no level at that index.
 */
using System;
using System.Xml;
using UnityEngine;

using Jet;
using SyraDex;
using Jet.Menus;

public class MenuOptionLevelSelect : MenuOption {
	public SVGEntity m_Root;

	private SVGImage m_PreviewImage;
	private SVGText m_Description;
	private SVGText m_Title;

	private int m_Index = -1;

	public override void SetMenuData(MenuLayer layer, SVGResource svg, XmlElement element) {

		base.SetMenuData(layer, svg, element);

		string name = element.GetAttribute("name");
		SVGEntity root = m_SVGEntity.Find(m_SVGEntity, name, typeof(SVGEntity));

		m_Root			= root;
		m_PreviewImage	= root.Find(root, "PreviewImage", typeof(SVGImage)) as SVGImage;
		m_Title			= root.Find(root, "Title", typeof(SVGText)) as SVGText;
		m_Title.SetTextBoxType(SVGTextBoxType.SVGTextBox_Fit);
		m_Description	= root.Find(root, "Description", typeof(SVGText)) as SVGText;

	}

	public override void Refresh(int index) {
		base.Refresh(index);

		string levelSceneName = MenuLayerLevelSelect.GetLevelAtIndex(index);

		// A null or empty scene name marks a slot past the last level, so the entry is hidden
		// instead of filled.
		if (!String.IsNullOrEmpty(levelSceneName)) {

			m_Root.SetVisible(true);

			var levelData = LevelDatabase.Instance().GetLevelData(levelSceneName);

			m_Title.SetText(levelData.m_LevelID);
			m_Description.SetText(levelData.m_Description);
			// The preview is shown only when the load call reports success. A level with no file
			// under "LevelPreviews/" therefore shows no image rather than a stale one.
			m_PreviewImage.SetVisible(m_PreviewImage.SetTextureFromPathOutsideAssetManager("LevelPreviews/" + levelData.m_LevelID));
	   	}
	   	else {
	   		m_Root.SetVisible(false);
	   	}
	}

	public void HideItem() {
		m_Root.SetVisible(false);
	}

	public void SetItem(string resourceType, int quanitiy) {
		// Only shows the root. The resource type and quantity are not read.
		m_Root.SetVisible(true);
	}

	public override void Process() {
		base.Process();
	}

}
