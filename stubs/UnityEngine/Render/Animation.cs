// Stand-in for UnityEngine's Animation, AnimationClip, AnimationState, Animator and PlayMode (Unity is not in this build): clips and speeds kept, nothing plays.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Legacy animation player. Clips are kept by name with their states; nothing plays, so
    /// isPlaying is always false (a requested clip counts as finished at once).
    /// </summary>
    public sealed class Animation : Behaviour, IEnumerable
    {
        // Made on first use, so a clone never shares its prefab's table.
        Dictionary<string, AnimationState> m_States;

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
            get { return false; }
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
        /// True if a clip has this name; it is not actually played.
        /// </summary>
        public bool Play(string animation, PlayMode mode)
        {
            return this[animation] != null;
        }

        public IEnumerator GetEnumerator()
        {
            return States().Values.GetEnumerator();
        }
    }

    /// <summary>
    /// An animation's keyframes (none here).
    /// </summary>
    public sealed class AnimationClip : Object
    {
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
