// Stand-in for UnityEngine's Animation, AnimationClip, AnimationState, Animator and PlayMode (Unity is not in this build): clips and speeds kept; a played clip runs for its length, nothing is drawn.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Legacy animation player. Clips are kept by name with their states; Play runs one clip once
    /// (Unity's default wrap mode) from its start, at its state's speed, until its length has
    /// passed; isPlaying holds meanwhile.
    /// </summary>
    public sealed class Animation : Behaviour, IEnumerable
    {
        // Made on first use, so a clone never shares its prefab's table.
        Dictionary<string, AnimationState> m_States;
        AnimationState m_Playing;
        float m_Time;

        Dictionary<string, AnimationState> States()
        {
            if (m_States == null)
            {
                m_States = new Dictionary<string, AnimationState>();
            }
            return m_States;
        }

        public AnimationClip clip { get; set; }

        public bool isPlaying
        {
            get { return m_Playing != null; }
        }

        /// <summary>
        /// The state of the clip with this name, or null.
        /// </summary>
        public AnimationState this[string name]
        {
            get
            {
                AnimationState state;
                return States().TryGetValue(name, out state) ? state : null;
            }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            States()[newName] = new AnimationState(clip);
        }

        public AnimationClip GetClip(string name)
        {
            AnimationState state = this[name];
            return state != null ? state.m_Clip : null;
        }

        /// <summary>
        /// Stops the others and plays the clip with this name; one already playing goes on without
        /// a rewind, as in Unity. False if no clip has this name.
        /// </summary>
        public bool Play(string animation, PlayMode mode)
        {
            AnimationState state = this[animation];
            if (state != null && state != m_Playing)
            {
                m_Playing = state;
                m_Time = 0f;
            }
            return state != null;
        }

        void Update()
        {
            if (m_Playing != null)
            {
                m_Time += Time.deltaTime * m_Playing.speed;
                if (m_Time >= m_Playing.m_Clip.m_Length)
                {
                    m_Playing = null;
                }
            }
        }

        public IEnumerator GetEnumerator()
        {
            return States().Values.GetEnumerator();
        }
    }

    /// <summary>
    /// An animation's keyframes (none here); a blank clip lasts a second.
    /// </summary>
    public sealed class AnimationClip : Object
    {
        internal float m_Length = 1f;

        public AnimationClip()
        {
        }
    }

    /// <summary>
    /// Playback settings of one clip in an Animation.
    /// </summary>
    public sealed class AnimationState
    {
        internal AnimationClip m_Clip;

        internal AnimationState(AnimationClip clip)
        {
            m_Clip = clip;
            speed = 1f;
        }

        public float speed { get; set; }
    }

    /// <summary>
    /// How Play treats the clips already playing (value as in Unity).
    /// </summary>
    public enum PlayMode
    {
        StopAll = 4,
    }

    /// <summary>
    /// Mecanim animator; triggers are accepted and nothing plays.
    /// </summary>
    public class Animator : Behaviour
    {
        public void SetTrigger(string name)
        {
        }
    }
}
