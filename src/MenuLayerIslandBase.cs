/*
 * Base layer for island menus. It dims its whole SVG root while a popup is shown, keeps a
 * back-and-forth pulse scale that other code can read, and plays queued scale-pop animations on
 * entities. Instance caches the root. Process runs the popup fade every frame but advances the
 * pulse only while the layer has focus. Animate runs the scale-pop queue, which subclasses can
 * pause by overriding ScalePopBlocked.
 */
using System.Collections.Generic;
using UnityEngine;
using SyraDex;
using Jet.Menus;

/// <summary>
/// MenuLayerIslandBase class
/// - Base class for layers drawn on all island scenes
/// - Handles popup processing/fading
/// - Handles pulse and scale pop animations
/// </summary>
public class MenuLayerIslandBase : MenuLayer
{
	protected SVGEntity m_Root;
	protected float m_PopupShownTime = 0.0f;
	protected float m_PopupHiddenTime = 0.0f;

	/// <summary>
	/// When false, the popup fade is skipped and root opacity is left alone.
	/// </summary>
	protected bool m_PopupsModifyOpacity = true;

	/// <summary>
	/// Partial hiding fades the root to 0.3 opacity instead of 0.
	/// </summary>
	protected bool m_PartialHideUnderPopups = true;

	float m_PulseRatio = 0.0f;
	float m_PulseDirection = 1.0f;
	float m_PulseMax = 1.15f;
	float m_PulseMin = 0.95f;
	const float m_PulseScalePerSec = 0.75f;

	class ScalePopItem
	{
		public SVGEntity m_Entity;

		public UnityEngine.Vector2 m_StartScale = new UnityEngine.Vector2();
		public UnityEngine.Vector2 m_EndScale = new UnityEngine.Vector2();
		
		public float m_DelayLeft;
		public float m_TotalTime = 0.2f;
		public float m_ElapsedTime;
		/// <summary>
		/// A blocking item holds back every item after it in the queue until it is removed.
		/// </summary>
		public bool m_BlockQueue;
		public bool m_Done;
	}
	List<ScalePopItem> m_ScalePopItems = new List<ScalePopItem>();
	
	
	
	public MenuLayerIslandBase()
	{
	
	}	
	
	//Called once at the start - instancing objects handled by menu system
	public override bool Instance()
	{
		bool bInstance = base.Instance();
		m_Root = GetSVGResource().GetHierarchy().GetRoot();
		return bInstance;
	}
	
	//Called every call when entering this menu
	public override void EnterPage()
	{
		base.EnterPage();

		// Starting at the full 0.25 s fade time makes the root fully opaque on entry instead of
		// fading in.
		m_PopupHiddenTime = 0.25f;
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

		//Animate scale pops
		ProcessScalePops();

		return bAnimated;
	}

	void ProcessPulse()
	{
		//Pulse
		if(m_PulseRatio >= 1.0f)
		{
			m_PulseDirection = -1.0f;
		}
		else if(m_PulseRatio <= 0f)
		{
			m_PulseDirection = 1.0f;
		}
		
		// The ratio moves 0.75 per second and reverses at each end, so one sweep between 0 and 1
		// takes about 1.33 s.
		m_PulseRatio += m_PulseScalePerSec * UnityEngine.Time.deltaTime * m_PulseDirection;
		m_PulseRatio = UnityEngine.Mathf.Clamp(m_PulseRatio, 0f, 1f);
	}

	public float GetPulseScale()
	{
		float pulse = MathUtils.Easing.EaseInOut(m_PulseRatio, MathUtils.EasingType.Quadratic);
		// The scale blends between 0.95 and 1.15 by the eased pulse ratio.
		float scale = m_PulseMin + (m_PulseMax - m_PulseMin) * pulse;
		return scale;
	}

	//Called every frame
	public override void Process()
	{
		base.Process();

		if (m_PopupsModifyOpacity)
		{
			//A popup is shown, fade out
			if (MenuRoot.Instance().IsPopupShown())
			{
				m_PopupShownTime += UnityEngine.Time.deltaTime;
				
				// Both fades last 0.25 s. For example, 0.1 s into a popup, fade is 1 - 0.4 = 0.6
				// and the partial root opacity is Lerp(0.3, 1, 0.6) = 0.72.
				float fade = 1.0f - (m_PopupShownTime / 0.25f);
				
				if (m_PartialHideUnderPopups)
				{
					m_Root.SetOpacity(UnityEngine.Mathf.Lerp(0.3f, 1.0f, fade));
				}
				else
				{
					m_Root.SetOpacity(fade);
				}
				
				// Resetting the opposite timer makes each fade start from the beginning when the
				// popup state flips.
				m_PopupHiddenTime = 0;
			}
			else
			{
				m_PopupHiddenTime += UnityEngine.Time.deltaTime;
				
				float show = m_PopupHiddenTime / 0.25f;
				
				if (show > 1.0f)
					show = 1.0f;
				
				if (m_PartialHideUnderPopups)
				{
					m_Root.SetOpacity(UnityEngine.Mathf.Lerp(0.3f, 1.0f, show));
				}
				else
				{
					m_Root.SetOpacity(show);
				}
				
				m_PopupShownTime = 0;
			}
		}

		if (!HasFocus())
		{
			return;
		}

		ProcessPulse();

		if (HasAMenuOptionGotFocus())
		{
			CameraController.GetInstance().SetMenusHasTouch();
		}
	}

	public void QueueScalePopEntry(SVGEntity entity, UnityEngine.Vector2 startScale, UnityEngine.Vector2 endScale, float delay, bool blockQueue, float duration = 0.3f)
	{
		if (entity == null)
			return;

		ScalePopItem item = new ScalePopItem();
		item.m_Entity = entity;
		item.m_StartScale = startScale;
		item.m_EndScale = endScale;
		item.m_DelayLeft = delay;
		item.m_TotalTime = duration;
		item.m_ElapsedTime = 0.0f;
		item.m_BlockQueue = blockQueue;
		item.m_Done = false;

		// Applies the start scale at once so the entity does not keep its old scale during the
		// delay.
		item.m_Entity.SetScale(startScale);

		m_ScalePopItems.Add(item);
	}

	public void ClearScalePopEntryQueue()
	{
		foreach (ScalePopItem item in m_ScalePopItems)
		{
			// Snaps every pending item to its end scale before dropping them.
			item.m_Entity.SetScale(item.m_EndScale);
		}
		m_ScalePopItems.Clear();
	}

	protected virtual bool ScalePopBlocked()
	{
		return false;
	}

	void ProcessScalePops()
	{
		bool bBlocked = ScalePopBlocked();

		for (int i = 0; i < m_ScalePopItems.Count ; i++)
		{
			ScalePopItem item = m_ScalePopItems[i];
			
			// Once blocked, an item's delay and elapsed time are frozen, but its scale is still
			// reapplied from its current progress.
			if (!bBlocked)
			{
				//Delay first
				if (item.m_DelayLeft > 0f)
				{
					item.m_DelayLeft -= UnityEngine.Time.deltaTime;
				}
				else
				{
					item.m_ElapsedTime += UnityEngine.Time.deltaTime;
					if (item.m_ElapsedTime > item.m_TotalTime)
					{
						item.m_ElapsedTime = item.m_TotalTime;
						item.m_Done = true;
					}
				}
			}

			// For example, 0.15 s into a 0.3 s pop gives t = 0.5 before easing.
			float t = item.m_ElapsedTime / item.m_TotalTime;

			t = MathUtils.Easing.EaseInOut(t, MathUtils.EasingType.Cubic);

			item.m_Entity.SetScale(UnityEngine.Vector2.Lerp(item.m_StartScale, item.m_EndScale, t));	

			// A blocking item still blocks later items on the frame it finishes, because done
			// items are removed only after this loop.
			if (item.m_BlockQueue)
			{
				bBlocked = true;
			}	
		}
		

		for (int i = m_ScalePopItems.Count - 1; i >= 0 ; i--)
		{
			if (m_ScalePopItems[i].m_Done)
			{
				m_ScalePopItems.RemoveAt(i);
			}
		}		
	}
	
	//Called (9 x per sec) when this menu is entered
	public override void Render(float Delta)
	{
		base.Render(Delta);
	}
}
