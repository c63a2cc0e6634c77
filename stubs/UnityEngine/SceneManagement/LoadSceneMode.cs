// Stand-in for UnityEngine.SceneManagement's LoadSceneMode (Unity is not in this build).
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }
}
