/*
 * Base for tutorial states, whose virtual hooks do nothing, whose checks allow everything and
 * whose TriggerTutorial returns false until overridden. Progress is saved to and restored from a
 * shared dictionary under ProgressKey.
 */
using UnityEngine.Events;
using System;
using System.Collections.Generic;

public class TutorialStateBase
{
    protected UnityAction completeAction;

    public virtual int Progress { get; set; }

    /// <summary>
    /// Returns null here, and Dictionary throws on a null key, so any state that saves progress
    /// must override this.
    /// </summary>
    public virtual string ProgressKey {
        get { return null; }
    }

    public virtual void OnEnter()
    {

    }

    public virtual void OnExit()
    {

    }

    public virtual void Process()
    {

    }

    public virtual void OnDestroy()
    {

    }

    public virtual void OnAdd()
    {

    }
    public virtual bool CanSelectBuilding(string databaseID)
    {
        return true;
    }

	public virtual bool CanLeaveState(Type newState)
	{
		return true;
	}

    public void AddProgress(Dictionary<string, int> dict)
    {
        if (!dict.ContainsKey(ProgressKey)) {
            dict.Add(ProgressKey, 0);
        }
        dict[ProgressKey] = Progress;
    }

    public void LoadProgress(Dictionary<string, int> dict)
    {
        // A missing key leaves Progress unchanged.
        if (dict.ContainsKey(ProgressKey)) {
            Progress = dict[ProgressKey];
        }
    }
	public virtual bool TriggerTutorial(string key, UnityAction action = null, params object[] args) {
		return false;
	}
}
