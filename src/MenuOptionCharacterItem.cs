/*
 * Draws one row of the task-assignment character list. SetMenuData builds a CharacterMenuItem from
 * the root named by the element's "name" attribute. Refresh takes the person at its index in the
 * task-assignment people pool and draws them against the required skill and minimum skill level.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

using Jet;
using SyraDex;
using Jet.Menus;

public class MenuOptionCharacterItem : MenuOption {
	private CharacterMenuItem m_SVGItem = new CharacterMenuItem();

	public override void SetMenuData(MenuLayer layer, SVGResource svg, XmlElement element) {

		base.SetMenuData(layer, svg, element);

		string name = element.GetAttribute("name");
		SVGEntity root = m_SVGEntity.Find(m_SVGEntity, name, typeof(SVGEntity));
		
		m_SVGItem.Init(root);

	}

	public override void Refresh(int index) {
		base.Refresh(index);

		List<Person> pool = MenuLayerTaskAssignment.GetInstance().GetPeoplePool();
		// An out-of-range index or a null person skips the redraw, so the item keeps its previous
		// contents.
		if(pool != null && pool.Count > index) {
			Person person = pool[index];
			if(person != null) {
				m_SVGItem.Refresh(person, MenuLayerTaskAssignment.GetInstance().GetRequiredSkill(), MenuLayerTaskAssignment.GetInstance().GetMinimumSkillLevel());
			}
		}

	}

	public override void Process() {
		base.Process();
	}
}
