/*
 * Holds one instance of each tutorial state, keyed by type, and exposes itself as a singleton set
 * in Awake. Transitions are deferred: ChangeState only records the next state, and Process exits
 * the old state, enters the new one and then runs it each call. TriggerTutorial offers an event to
 * each state in turn and switches to the first one that accepts it, or else runs the callback at
 * once. The class also builds chained popup sequences and gathers each state's save progress.
 */
using System;
using System.Collections.Generic;
using Jet;
using UnityEngine;
using UnityEngine.Events;

public class TutorialStateMachine : MonoBehaviour
{
	protected Dictionary<Type, TutorialStateBase> states = new Dictionary<Type, TutorialStateBase>();

	private static TutorialStateMachine instance;

	private TutorialStateBase current;

	private TutorialStateBase next;

	/// <summary>
	/// A shared list that each BuildPopups call rebuilds; popupProgress indexes the popup that was
	/// queued last.
	/// </summary>
	private List<MenuLayerGenericPopup.PopupData> popups = new List<MenuLayerGenericPopup.PopupData>();

	private int popupProgress;

	public static TutorialStateMachine Instance()
	{
		return instance;
	}

	private void Awake()
	{
		instance = this;
	}

	private void OnDestroy()
	{
		foreach (Type key in states.Keys)
		{
			states[key].OnDestroy();
		}
	}

	public void AddState(TutorialStateBase state)
	{
		if (states.ContainsKey(state.GetType()))
		{
			Jet.Debug.LogError("State already exists");
		}
		else
		{
			states.Add(state.GetType(), state);
			state.OnAdd();
		}
	}

	public void Process()
	{
		// A pending state takes over only here, so the effect of ChangeState appears on the next
		// Process call.
		if (next != null)
		{
			if (current != null)
			{
				current.OnExit();
			}
			current = next;
			current.OnEnter();
			next = null;
		}
		if (current != null)
		{
			current.Process();
		}
	}

	public void Reset()
	{
		if (current != null)
		{
			current.OnExit();
		}
		current = null;
		next = null;
	}

	public TutorialStateBase GetState(Type state)
	{
		if (!states.ContainsKey(state))
		{
			return null;
		}
		TutorialStateBase result = states[state];
		return result;
	}

	public TutorialStateBase GetState()
	{
		return current;
	}

	public Type GetCurrentState()
	{
		// With no current state, the base type is returned as a placeholder.
		return (!(current != null)) ? typeof(TutorialStateBase) : current.GetType();
	}

	public bool ChangeState(Type newState, bool CanCreateState = true)
	{
		if (current == null || current.CanLeaveState(newState))
		{
			next = GetState(newState);
			if (next == null)
			{
				if (CanCreateState)
				{
					// A missing state is created through its parameterless constructor and
					// registered, which also runs its OnAdd.
					TutorialStateBase state = (TutorialStateBase)Activator.CreateInstance(newState);
					AddState(state);
					next = GetState(newState);
				}
				else
				{
					Jet.Debug.LogError("Broken state change!");
					return false;
				}
			}
			return true;
		}
		return false;
	}

	public bool CanSelectBuilding(string databaseID)
	{
		if (current != null)
		{
			return current.CanSelectBuilding(databaseID);
		}
		return true;
	}

	public void LoadProgress()
	{
		foreach (KeyValuePair<Type, TutorialStateBase> state in states)
		{
			state.Value.LoadProgress(PlayerProfile.Instance().m_TutorialProgress);
		}
	}

	public Dictionary<string, int> GetProgress()
	{
		Dictionary<string, int> dictionary = new Dictionary<string, int>();
		foreach (KeyValuePair<Type, TutorialStateBase> state in states)
		{
			state.Value.AddProgress(dictionary);
		}
		return dictionary;
	}

	public void TriggerTutorial(string key, UnityAction action = null, params object[] args)
	{
		bool flag = false;
		// Only the first state in dictionary enumeration order that accepts the key takes effect.
		foreach (KeyValuePair<Type, TutorialStateBase> state in states)
		{
			if (state.Value.TriggerTutorial(key, action, args))
			{
				flag = ChangeState(state.Value.GetType());
				break;
			}
		}
		// If no state accepted the key, or the switch was refused, the action runs now; an
		// accepted state runs it later when it completes.
		if (!flag && action != null)
		{
			action();
		}
	}

	public void ShowPopups(string title, UnityAction action, params string[] messages)
	{
		List<MenuLayerGenericPopup.PopupData> popups = BuildPopups(title, action, messages);
		// Only the first popup is queued here; each following one is queued by the previous
		// popup's Next option.
		ChallengePopup.QueueTutorialPopup(popups[0]);
	}

	/// <summary>
	/// With three messages this builds three popups: the first two get Next and the last gets OK,
	/// which runs the action. With no messages it builds a single popup that has only a title and
	/// an OK option.
	/// </summary>
	public List<MenuLayerGenericPopup.PopupData> BuildPopups(string title, UnityAction action, params string[] messages)
	{
		MenuLayerGenericPopup.PopupData item = new MenuLayerGenericPopup.PopupData();
		popups.Clear();
		popups.Add(item);
		popupProgress = 0;
		for (int i = 0; i < messages.Length - 1; i++)
		{
			popups.Add(new MenuLayerGenericPopup.PopupData());
		}
		for (int j = 0; j < messages.Length; j++)
		{
			popups[j].m_Title = title;
			popups[j].m_Message = messages[j];
			if (j < messages.Length - 1)
			{
				popups[j].AddOption("Next", delegate(MenuLayerGenericPopup.PopupData result)
				{
					popupProgress++;
					ChallengePopup.QueueTutorialPopup(popups[popupProgress]);
				}, "SVG/PNG/Lozenge_Button.png");
			}
		}
		popups[popups.Count - 1].AddOption("OK", delegate(MenuLayerGenericPopup.PopupData result)
		{
			if (action != null)
			{
				action();
			}
		}, "SVG/PNG/Lozenge_Button.png");
		return popups;
	}
}
