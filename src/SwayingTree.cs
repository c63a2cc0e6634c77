using System.Collections.Generic;
using UnityEngine;

public class SwayingTree : MonoBehaviour
{
    // variables relating to the nodes of the tree
    public List<Transform> m_TrunkNodes = new List<Transform>();
    public List<Transform> m_BranchNodes = new List<Transform>();

    // random time offset for branch swaying
    [HideInInspector] public float m_TimeOffset;

    // random per-tree sway offset
    [HideInInspector] public float m_InstanceSwayOffeset;

    // private manager variable
    private SwayingTreeManager m_SwayingTreeManager;

    // for visibility culling
    [HideInInspector] public bool m_CanBeSeen = true;

    // default value for each branch
    [HideInInspector] public List<Vector3> m_BranchDefaultOrientation = new List<Vector3>();

    /// <summary>
    /// Null entries are removed back to front so RemoveAt does not skip the element after a removed
    /// one.
    /// </summary>
    private void Start()
    {
        for (int i = m_TrunkNodes.Count - 1; i >= 0; i--)
        {
            if (m_TrunkNodes[i] == null)
            {
                m_TrunkNodes.RemoveAt(i);
            }
        }
        
        for (int i = m_BranchNodes.Count - 1; i >= 0; i--)
        {
            if ( m_BranchNodes[i] == null )
            {
                m_BranchNodes.RemoveAt(i);
            }
        }


        m_InstanceSwayOffeset = Random.Range(0f, 1f);
        m_TimeOffset = Random.Range(0f, 1f);

        // preset the branch defaults based on the current orientation incase they're tilted
        for ( int i = 0; i < m_BranchNodes.Count; i++ )
        {
            // Captured after null removal, so entry i matches m_BranchNodes[i] as the manager
            // reads them.
            m_BranchDefaultOrientation.Add(m_BranchNodes[i].transform.localEulerAngles);
        }

        m_SwayingTreeManager = SwayingTreeManager.Instance;
        // Registering at Start means the manager object is created on the first tree's Start if
        // none exists.
        m_SwayingTreeManager.RegisterTree(this);
    }

    private void OnDestroy()
    {
        if ( m_SwayingTreeManager != null )
        {
            m_SwayingTreeManager.DeRegisterTree(this);
        }
    }

    private void OnBecameInvisible()
    {
        // Driven by renderer visibility on this object; without a renderer here the flag stays
        // true.
        m_CanBeSeen = false;
    }

    private void OnBecameVisible()
    {
        m_CanBeSeen = true;
    }

}
