/*
 * Base for scroll panel rows: it records the row's index on Refresh and routes drag events from a
 * child DraggableItem to overridable handlers that do nothing by default.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ScrollMenuItem : MonoBehaviour
{
  public Image icon;
  public bool canDrag = true;

  protected int index = -1;

  private DraggableItem draggableItem;

  protected virtual void Awake()
  {
    if(icon)
    {
      // Read once here, so changing canDrag later does not change whether the icon takes pointer
      // hits.
      icon.raycastTarget = canDrag;
    }

    draggableItem = GetComponentInChildren<DraggableItem>();
    if (draggableItem)
    {
      draggableItem.OnItemDrag = new DraggableItemEvent(OnItemDrag);
      draggableItem.OnItemDragEnd = new DraggableItemEvent(OnItemDragEnd);
    }
  }

public virtual void OnClick() {}

  public virtual bool OnItemDrag(PointerEventData eventData) { return false; }
  public virtual bool OnItemDragEnd(PointerEventData eventData) { return false; }

  public virtual void Refresh(int index)
  {
    this.index = index;
  }
}
