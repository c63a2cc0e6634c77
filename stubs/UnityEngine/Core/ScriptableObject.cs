// Stand-in for UnityEngine's ScriptableObject (Unity is not in this build): a data asset class.
namespace UnityEngine
{
    /// <summary>Base of data assets; gets no messages here.</summary>
    public class ScriptableObject : Object
    {
    }
}
