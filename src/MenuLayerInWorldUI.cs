using System;
using System.Collections.Generic;
using SyraDex;
using Jet.Menus;
using Jet;

/// <summary>
/// MenuLayerInWorldUI class
/// - Displays temporary and persistent SVG entities at locations in the world
/// - e.g. Damage Indicators
/// </summary>
public class MenuLayerInWorldUI : MenuLayer
{
	/// <summary>
	/// Pooled elements are reused, so OnRemove and Instance must leave an element ready for another
	/// user.
	/// </summary>
	public interface IInWorldUIElement
	{
		void Animate(UnityEngine.Vector2 svgWorldPos, float scaleMod, float pulse);
		bool IsFinished();
		string GetTemplateName();
		void Instance(SVGEntity root);
		void OnRemove();

		UnityEngine.Vector3 GetWorldPos();
	}

	private Dictionary<Type, List<IInWorldUIElement>> m_UIElementPool = new Dictionary<Type, List<IInWorldUIElement>>();
	private List<IInWorldUIElement> m_ActiveUIElements = new List<IInWorldUIElement>();
	
	static private MenuLayerInWorldUI s_Instance = null;
	
	public MenuLayerInWorldUI()
	{	
	}
	
	public static MenuLayerInWorldUI GetInstance()
	{
		return s_Instance;
	}
	
	//Called once at the start - instancing objects handled by menu system
	public override bool Instance()
	{
		bool bInstance = base.Instance();

		SVGEntity templates = GetSVGResource().Find("Templates");
		// Templates are hidden; instances are copies of their children added under the root.
		templates.SetVisible(false);
		
		return bInstance;
	}
	
	//Called once at the start after all layers are instanced
	public override bool Initialize()
	{
		s_Instance = this;
		return base.Initialize();
	}
	
	//Called every frame to position and animate the active elements
	public override void LateProcess()
	{
		base.LateProcess();

		if (CameraController.GetInstance() == null)
			return;

		UnityEngine.Camera worldCamera = CameraController.GetInstance().GetCamera();
		if (worldCamera == null)
		{
			Jet.Debug.LogError("Null camera?");
			return;
		}

		float scaleRatio = CameraController.GetInstance().GetZoomRatio();
		// Zoom ratio 0 keeps scale 1 and ratio 1 shrinks to 0.45.
		scaleRatio = UnityEngine.Mathf.Lerp(1f,0.45f,scaleRatio);

		// Pulse ranges from 0.85 to 1.0, since the absolute sine is between 0 and 1.
		float pulseRatio = 0.85f + (UnityEngine.Mathf.Abs(UnityEngine.Mathf.Sin(UnityEngine.Time.timeSinceLevelLoad)) * 0.15f); 

		// Iterates backwards because a finished element is removed from the list inside the loop.
		for (int i = m_ActiveUIElements.Count - 1; i >= 0 ; i--)
		{
			IInWorldUIElement element = m_ActiveUIElements[i];
			UnityEngine.Vector2 svgPos = WorldSpaceToSVGSpace(element.GetWorldPos(), worldCamera);

			element.Animate(svgPos, scaleRatio, pulseRatio);

			if(element.IsFinished())
				ReturnElementToPool(element);
		}
	}

	//Called every call when entering this menu
	public override void EnterPage()
	{
		base.EnterPage();
	}
	
	//Called every time the menu is exited
	public override bool ExitPage(eMenuAction action = eMenuAction.eAction_Select)
	{
		//Update Every time the menu is exited
		if(!base.ExitPage(action))		
			return false;	
				
		return true;
	}	
	
	//Called every frame
	public override bool Animate()
	{
		bool bAnimated = base.Animate();

		return bAnimated;
	}

	//Called every frame
	public override void Process()
	{
		base.Process();
	}
	
	public void ReturnElementToPool(IInWorldUIElement element)
	{
		if (element == null)
			return;

		element.OnRemove();

		m_ActiveUIElements.Remove(element);

		// Pools are keyed by the element's runtime type, matching the type later passed to
		// CreateUIElement.
		Type type = element.GetType();

		List<IInWorldUIElement> pool = null;
		if (m_UIElementPool.ContainsKey(type))
		{
			pool = m_UIElementPool[type];
		}
		else
		{
			pool = new List<IInWorldUIElement>();
			m_UIElementPool[type] = pool;
		}

		pool.Add(element);
	}

	public IInWorldUIElement CreateUIElement(Type type)
	{
		if (type == null)
			return null;

		IInWorldUIElement newEntry = null;
		// A type that does not implement the interface logs an error and returns null.
		if (typeof(IInWorldUIElement).IsAssignableFrom(type)) 
		{
			List<IInWorldUIElement> pool = null;
			if (m_UIElementPool.ContainsKey(type))
			{
				pool = m_UIElementPool[type];
			}

			if (pool != null && pool.Count > 0)
			{
				// A pooled element is reused without calling Instance again, so it keeps the SVG
				// entity it was first given.
				newEntry = pool[0];
				pool.RemoveAt(0);
			}
			else
			{
				// Needs a public parameterless constructor; the template is found by the name the
				// element reports.
				newEntry = (IInWorldUIElement)Activator.CreateInstance(type);

				SVGEntity templateElement = GetSVGResource().Find(newEntry.GetTemplateName());
				SVGEntity newElemnt = new SVGEntity();
				newElemnt.CopyChildren(templateElement);
				GetSVGResource().GetHierarchy().GetRoot().AddChild(newElemnt);

				newEntry.Instance(newElemnt);
			}

			m_ActiveUIElements.Add(newEntry);
		}
		else 
		{
			Jet.Debug.LogError("All InWorldUIElements must implement the InWorldUIElement interface");
		}

		return newEntry;
	}

	//Called (9 x per sec) when this menu is entered
	public override void Render(float Delta)
	{
		base.Render(Delta);
	}
}
