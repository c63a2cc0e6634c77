/*
 * Lets a UI item be pressed and dragged, showing a copy of its sprite under the pointer on a
 * single shared "ItemSelect" object. Pointer down shows the copy, drag moves it and asks the owner
 * through OnItemDrag whether the drag is finished, and pointer up hides it and reports to
 * OnItemDragEnd.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DraggableItem : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
{
	private bool selected = false;
	/// <summary>
	/// Static so every draggable shares one preview object, looked up by tag only by the first
	/// instance that finds it missing.
	/// </summary>
	private static GameObject itemSelect = null;
	private Image srcImage;

	public DraggableItemEvent OnItemDrag;
	public DraggableItemEvent OnItemDragEnd;

	private void Awake()
	{
		if (!itemSelect)
			itemSelect = GameObject.FindGameObjectWithTag("ItemSelect");
		srcImage = GetComponentInChildren<Image>();
	}

	private void HideItemSelect()
	{
		// Hide item select
		var image = itemSelect.GetComponentInChildren<Image>();
		image.enabled = false;
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		selected = true;

		if (itemSelect)
		{
			// Show item select
			var image = itemSelect.GetComponentInChildren<Image>();
			image.sprite = srcImage.sprite;
			image.enabled = true;
			itemSelect.transform.localPosition = TransformPoint(eventData.position);
		}
	}

	private Vector3 TransformPoint(Vector2 point)
	{
		// Converts a screen position to one relative to the screen centre: on a 1920x1080 screen,
		// (960, 540) becomes (0, 0). The halving is integer division.
		return new Vector3(-Screen.width / 2 + point.x, -Screen.height / 2 + point.y, 0);
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		selected = false;

		// Hide item select
		HideItemSelect();

		// Check with parent
		if (OnItemDragEnd != null && OnItemDragEnd(eventData))
		{
		}
	}

	public void OnDrag(PointerEventData eventData)
	{
		if (selected)
		{
			itemSelect.transform.localPosition = TransformPoint(eventData.position);

			// A true result means the owner has taken the drag, so the preview is hidden and later
			// drag events are ignored until the next press.
			if (OnItemDrag != null && OnItemDrag(eventData))
			{
				selected = false;
				HideItemSelect();
			}
		}
	}
}
