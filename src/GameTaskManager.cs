using System.Collections.Generic;
using UnityEngine;


// <summary>
// A MonoBehaviour to manage Tasks
// Updates registered Tasks every frame without them needing to be a MonoBehaviour
// </summary>
public class GameTaskManager : MonoBehaviour {

	private List<GameTask> m_Tasks = new List<GameTask>();

	// Auto-creating singleton
	private static GameTaskManager s_Instance = null;
	public static GameTaskManager Instance {
		get {
			if (s_Instance == null) {
				var go = new GameObject("TaskManager");
				s_Instance = go.AddComponent<GameTaskManager>();
				// The manager survives scene loads, so tasks keep updating across scene changes.
				GameObject.DontDestroyOnLoad(go);
			}
			return s_Instance;
		}
	}

    public void Update()
    {
        // Iterates backwards so a task may remove itself during its Update without skipping the
        // next task.
        for(int i = m_Tasks.Count - 1; i >= 0; i--)
        {
            m_Tasks[i].Update();
        }
    }

    public void RegisterTask(GameTask task)
    {
        // Duplicates are ignored, so a task updates at most once per frame.
        if(!m_Tasks.Contains(task))
        {
            m_Tasks.Add(task);
        }
    }

    public void RemoveTask(GameTask task)
    {
        if(m_Tasks.Contains(task))
        {
            m_Tasks.Remove(task);
        }
    }
}
