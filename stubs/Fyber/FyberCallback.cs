// Stand-in for the Fyber SDK's callbacks (Fyber is not in this build): the events, raised on a later frame as the SDK's native messages are.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FyberPlugin
{
    /// <summary>
    /// The SDK's events. The stand-in queues each one and raises it on the next frame, from a hidden
    /// "[Fyber]" object (DontDestroyOnLoad), as the SDK delivers its answers after the call that
    /// asked for them.
    /// </summary>
    public static class FyberCallback
    {
        public static event Action<string> NativeError;
        public static event Action<Ad> AdAvailable;
        public static event Action<AdFormat> AdNotAvailable;
        public static event Action<RequestError> RequestFail;
        public static event Action<Ad> AdStarted;
        public static event Action<AdResult> AdFinished;
        public static event Action<VirtualCurrencyResponse> VirtualCurrencySuccess;
        public static event Action<VirtualCurrencyErrorResponse> VirtualCurrencyError;

        static readonly List<Action> s_Pending = new List<Action>();
        static FyberCallbackDriver s_Driver;

        internal static void PostAdAvailable(Ad ad)
        {
            Post(() => AdAvailable?.Invoke(ad));
        }

        internal static void PostAdStarted(Ad ad)
        {
            Post(() => AdStarted?.Invoke(ad));
        }

        internal static void PostAdFinished(AdResult result)
        {
            Post(() => AdFinished?.Invoke(result));
        }

        static void Post(Action callback)
        {
            if (s_Driver == null)
            {
                // A new driver means a new run of the engine: answers queued in the old one are gone.
                s_Pending.Clear();
                GameObject driver = new GameObject("[Fyber]");
                UnityEngine.Object.DontDestroyOnLoad(driver);
                s_Driver = driver.AddComponent<FyberCallbackDriver>();
            }
            s_Pending.Add(callback);
        }

        /// <summary>
        /// Raises what was queued before this frame; what they queue waits for the next frame.
        /// </summary>
        internal static void Dispatch()
        {
            Action[] callbacks = s_Pending.ToArray();
            s_Pending.Clear();
            foreach (Action callback in callbacks)
            {
                callback();
            }
        }
    }

    /// <summary>
    /// The hidden behaviour that delivers the queued callbacks each frame.
    /// </summary>
    internal sealed class FyberCallbackDriver : MonoBehaviour
    {
        void Update()
        {
            FyberCallback.Dispatch();
        }
    }
}
