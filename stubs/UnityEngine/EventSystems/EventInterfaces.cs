// Stand-in for UnityEngine.EventSystems' handler interfaces (Unity is not in this build).
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Marks a receiver of UI events.
    /// </summary>
    public interface IEventSystemHandler
    {
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }
}
