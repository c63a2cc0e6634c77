/*
 * Declares a delegate that takes pointer event data and returns a bool.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public delegate bool DraggableItemEvent( PointerEventData eventData );
