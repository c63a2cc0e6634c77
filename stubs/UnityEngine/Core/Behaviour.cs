// Stand-in for UnityEngine's Behaviour (Unity is not in this build): a component that can be enabled; gets the frame messages.
using StandIn;

namespace UnityEngine
{
    /// <summary>
    /// A component that can be switched on and off. Turning it on or off on an active GameObject
    /// sends OnEnable or OnDisable; only enabled behaviours get Start, Update and the rest.
    /// </summary>
    public class Behaviour : Component
    {
        internal bool m_Enabled = true;
        // OnEnable was sent and OnDisable not yet.
        internal bool m_OnEnableSent;
        internal bool m_Started;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                World.EnabledChanged(this);
            }
        }
    }
}
