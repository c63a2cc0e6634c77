// Stand-in for UnityEngine.AI's NavMeshAgent (Unity is not in this build): walks straight to its destination at its speed.
using System;

namespace UnityEngine.AI
{
    /// <summary>
    /// Kinematic agent: while enabled and with a path, each frame it moves its transform straight
    /// toward the destination by speed * deltaTime and turns to face the way it goes (at most
    /// angularSpeed degrees a second). Always on the nav mesh; paths are never pending.
    /// </summary>
    public sealed class NavMeshAgent : Behaviour
    {
        Vector3 m_Destination;
        bool m_HasPath;
        float m_Speed = 3.5f;
        float m_AngularSpeed = 120f;
        float m_Acceleration = 8f;
        float m_StoppingDistance;
        bool m_AutoBraking = true;
        float m_Radius = 0.5f;
        float m_Height = 2f;
        float m_BaseOffset;
        ObstacleAvoidanceType m_ObstacleAvoidanceType;

        internal NavMeshAgent()
        {
        }

        public Vector3 destination
        {
            get { return m_Destination; }
            set { SetDestination(value); }
        }

        public float speed
        {
            get { return m_Speed; }
            set { m_Speed = value; }
        }

        public float angularSpeed
        {
            get { return m_AngularSpeed; }
            set { m_AngularSpeed = value; }
        }

        public float acceleration
        {
            get { return m_Acceleration; }
            set { m_Acceleration = value; }
        }

        public float stoppingDistance
        {
            get { return m_StoppingDistance; }
            set { m_StoppingDistance = value; }
        }

        public bool autoBraking
        {
            get { return m_AutoBraking; }
            set { m_AutoBraking = value; }
        }

        public float radius
        {
            get { return m_Radius; }
            set { m_Radius = value; }
        }

        public float height
        {
            get { return m_Height; }
            set { m_Height = value; }
        }

        public float baseOffset
        {
            get { return m_BaseOffset; }
            set { m_BaseOffset = value; }
        }

        public ObstacleAvoidanceType obstacleAvoidanceType
        {
            get { return m_ObstacleAvoidanceType; }
            set { m_ObstacleAvoidanceType = value; }
        }

        /// <summary>Paths are found at once.</summary>
        public bool pathPending
        {
            get { return false; }
        }

        /// <summary>Every point is on the nav mesh; false while the agent is disabled or inactive, as in Unity.</summary>
        public bool isOnNavMesh
        {
            get { return enabled && gameObject.activeInHierarchy; }
        }

        public bool SetDestination(Vector3 target)
        {
            m_Destination = target;
            m_HasPath = true;
            return true;
        }

        /// <summary>Moves the agent there at once and drops its path.</summary>
        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            m_HasPath = false;
            return true;
        }

        void Update()
        {
            if (!m_HasPath)
            {
                return;
            }
            Vector3 position = transform.position;
            Vector3 toTarget = m_Destination - position;
            float remaining = toTarget.magnitude;
            float step = m_Speed * Time.deltaTime;
            if (remaining <= m_StoppingDistance || remaining <= step)
            {
                if (remaining > m_StoppingDistance)
                {
                    transform.position = m_Destination;
                }
                m_HasPath = false;
            }
            else
            {
                transform.position = position + toTarget * (step / remaining);
            }
            Vector3 flat = new Vector3(toTarget.x, 0f, toTarget.z);
            if (flat.sqrMagnitude > 0.000001f)
            {
                Quaternion current = transform.rotation;
                Quaternion target = Quaternion.LookRotation(flat);
                float angle = Quaternion.Angle(current, target);
                float turn = m_AngularSpeed * Time.deltaTime;
                transform.rotation = angle <= turn ? target : Quaternion.Slerp(current, target, turn / angle);
            }
        }
    }
}
