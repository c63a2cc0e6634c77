// Stand-in for UnityEngine's MonoBehaviour (Unity is not in this build): the game's scripts, with coroutines.
using System.Collections;
using StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Base of the game's scripts. Coroutines run on the frame loop and stop when the behaviour is
    /// destroyed or its GameObject deactivated.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine at once up to its first yield, then on the frame loop.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Scheduler.Start(this, routine, null);
        }

        /// <summary>Starts the parameterless IEnumerator method of that name (private ones too).</summary>
        public Coroutine StartCoroutine(string methodName)
        {
            return Scheduler.StartByName(this, methodName);
        }

        public void StopCoroutine(Coroutine routine)
        {
            Scheduler.Stop(this, routine);
        }

        /// <summary>Stops the routine started with this very IEnumerator (matched by reference).</summary>
        public void StopCoroutine(IEnumerator routine)
        {
            Scheduler.Stop(this, routine);
        }

        /// <summary>Stops every routine started by this name.</summary>
        public void StopCoroutine(string methodName)
        {
            Scheduler.Stop(this, methodName);
        }
    }
}
