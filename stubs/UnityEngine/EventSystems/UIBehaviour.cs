// Stand-in for UnityEngine.EventSystems' UIBehaviour (Unity is not in this build): base of the uGUI components.
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Base class of every uGUI component.
    /// </summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    /// <summary>
    /// The scene's event system; here only what the event data is made with.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
    }
}
