// Stand-in for UnityEngine.Events' UnityAction delegates (Unity is not in this build).
namespace UnityEngine.Events
{
    /// <summary>
    /// Callback with no arguments, as held by UnityEvent.
    /// </summary>
    public delegate void UnityAction();

    /// <summary>
    /// Callback with one argument, as held by UnityEvent&lt;T0&gt;.
    /// </summary>
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// Callback with two arguments (SceneManager.sceneLoaded).
    /// </summary>
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}
