// Stand-in for UnityEngine.EventSystems' event data (Unity is not in this build): plain stored values handed to the handlers.
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Data of a UI event.
    /// </summary>
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    /// <summary>
    /// Data of a pointer (touch or mouse) event: where it is, how far it moved, what it hit.
    /// </summary>
    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public bool dragging { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
    }

    /// <summary>
    /// What a UI raycast hit.
    /// </summary>
    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }
}
