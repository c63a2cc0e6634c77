using System.Collections.Generic;
using Jet;

/// <summary>
/// Named game events ("build_complete", "Task_Started", "WeatherChanged"...): listeners register a
/// callback for a name, and TriggerEvent calls every callback registered for that name with its
/// data. Created on first use, so listeners can register from Awake in any scene and deregister
/// from OnDestroy.
/// </summary>
public class EventManager : Singleton<EventManager>
{
    Dictionary<string, CallBackManager.CallBackDelegate> m_Events = new Dictionary<string, CallBackManager.CallBackDelegate>();

    private EventManager()
    {
    }

    public void RegisterForEvent(CallBackManager.CallBackDelegate callBack, string eventName)
    {
        CallBackManager.CallBackDelegate callBacks;
        m_Events.TryGetValue(eventName, out callBacks);
        m_Events[eventName] = callBacks + callBack;
    }

    /// <summary>
    /// A new delegate for the same method and object removes the registered one, as
    /// TutorialStateRails does.
    /// </summary>
    public void DeRegisterForEvent(CallBackManager.CallBackDelegate callBack, string eventName)
    {
        CallBackManager.CallBackDelegate callBacks;
        if (m_Events.TryGetValue(eventName, out callBacks))
        {
            m_Events[eventName] = callBacks - callBack;
        }
    }

    /// <summary>
    /// Calls the listeners registered when the trigger starts; one that registers or deregisters
    /// during the call takes effect from the next trigger.
    /// </summary>
    public void TriggerEvent(string eventName, object data)
    {
        CallBackManager.CallBackDelegate callBacks;
        if (m_Events.TryGetValue(eventName, out callBacks) && callBacks != null)
        {
            callBacks(data);
        }
    }
}
