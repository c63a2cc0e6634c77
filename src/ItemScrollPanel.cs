/*
 * Manages a vertical list of scroll menu items: adding and removing them, a staggered reveal
 * animation, sending one item off-screen and back to the end of the list, saving and restoring the
 * scroll position, and a whoosh sound on long drags. A single blank spacer fills the gap a moving
 * item leaves and then shrinks to zero. Animate and MoveToBottom set Animating while their
 * coroutines run. HoldLocation must be called before the next Animate for the saved scroll value
 * to be restored.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ItemScrollPanel : MonoBehaviour {

    /// <summary>
    /// Scrollbar value applied by Reset and restored into currentScroll after each reset or
    /// restore.
    /// </summary>
    public int scrollDefaultValue = 1;
    public int revealCount = 6;
    public GameObject blankSpacePrefab;
    public GameObject scrollGroup;
    public GameObject group;
    public float animDuration;
    public float animDelay;
    public Vector3 moveFrom;
    public List<ScrollMenuItem> items = new List<ScrollMenuItem>();
    
    public bool Animating { get; private set; }
    
    private float currentScroll;
    private bool resetPos;
    private Scrollbar scrollBar;
    private GameObject blankSpace;
    private Coroutine moveupRoutine;
    
    private Vector2 travel = Vector2.zero;
    private bool dragsfx = true;

    void Awake()
    {
        scrollBar = GetComponentInChildren<Scrollbar>();
        if (blankSpacePrefab)
            blankSpace = Instantiate(blankSpacePrefab, group.transform, false);
    }

    public void OnDrag(BaseEventData data)
    {
        travel = Vector2.zero;
        dragsfx = true;
    }
    
    public void Dragging(BaseEventData data)
    {
        var ped = (PointerEventData) data;
        // Completes the reveal tweens, which share the "items" id, so dragging never fights a
        // half-finished slide-in.
        DOTween.Complete("items");
        
        if (ped.dragging && dragsfx)
        {
            travel += ped.delta;

            // Accumulated vertical travel past 200 plays the whoosh once; OnDrag re-arms it for
            // the next drag.
            if (Mathf.Abs(travel.y) > 200)
            {
                dragsfx = false;
                AudioManager.Instance().PlaySFX("GUI_ScrollWhoosh");            
            }
        }
    }
    
    public void HoldLocation()
    {
        // hold location
        currentScroll = scrollBar.value;
        Debug.Log("SAVED: " + currentScroll);
        // Read by the next Anim run, which restores currentScroll after the reveal.
        resetPos = true;
    }
    public void CancelReset()
    {
        currentScroll = scrollDefaultValue;
        resetPos = false;

    }
    
    public void Reset(bool clearItems = true)
    {
        if (scrollBar)
            scrollBar.value = scrollDefaultValue;
        if (clearItems)
        {
            for (var i = 0; i < items.Count; ++i)
                Destroy(items[i].gameObject);
            items.Clear();
        }
    }
    
    public void AddItem(ScrollMenuItem item)
    {
        // Parenting without keeping world position lets the layout group place the item.
        item.gameObject.transform.SetParent(group.transform, false);
        items.Add(item);
    }

    public void MoveToBottom(ScrollMenuItem item)
    {
        if (items.Contains(item))
        {
            // Only list order changes here; the item reaches the end of the hierarchy when
            // MoveAnim reparents it.
            items.Remove(item);
            items.Add(item);
            Animating = true;
            StartCoroutine(MoveAnim(item.gameObject));
        }
    }

    private IEnumerator MoveUp(int index, float height, float speed)
    {
        // The spacer takes the moving item's old slot at its full height, so the items below do
        // not jump when the item leaves the layout.
        blankSpace.transform.SetSiblingIndex(index);
        var rect = blankSpace.GetComponent<RectTransform>();
        var sd = rect.sizeDelta;

        sd.y = height;
        rect.sizeDelta = sd;

        // At speed 5 the collapse lasts 0.2 seconds; with a height of 100, halfway through the
        // spacer is 50 tall.
        for (var t = 0f; t < 1f; t += Time.deltaTime * speed)
        {
            var h = Mathf.Lerp(height, 0, t);
            sd.y = h;
            rect.sizeDelta = sd;
            yield return null;
        }

        sd.y = 0;
        rect.sizeDelta = sd;
    }
    
    private IEnumerator MoveAnim(GameObject item)
    {
        var duration = 0.5f;
        var parent = item.transform.parent;
        // Read before reparenting, because it is the slot the spacer must occupy.
        var siblingIndex = item.transform.GetSiblingIndex();
        var rect = item.GetComponent<RectTransform>();
        var halfHeight = rect.sizeDelta.y * 0.5f;
        var destY = -Screen.height - halfHeight;
        
        // There is one spacer, so an unfinished collapse is stopped before it is reused.
        if (moveupRoutine != null)
        {
            StopCoroutine(moveupRoutine);
            moveupRoutine = null;
        }
        
        if (blankSpace)
            moveupRoutine = StartCoroutine(MoveUp(siblingIndex, rect.sizeDelta.y, 5));

        // Moving to the grandparent while keeping world position takes the item out of the layout
        // without a visible jump.
        item.transform.SetParent(parent.parent, true);
        
        yield return null;
        
        // The target is a full screen height plus half the item below its parent's origin, in that
        // parent's local space.
        item.transform.DOLocalMoveY(destY, duration).SetEase(Ease.InQuad);
        
        yield return new WaitForSeconds(0.2f);
        // Animating clears after 0.2 seconds, before the 0.5-second slide has finished.
        Animating = false;

        yield return new WaitForSeconds(duration - 0.2f);
        // Reparenting appends the item as the last child, placing it at the bottom of the list.
        item.transform.SetParent(parent, false);
    }
    
    public void RemoveItem(ScrollMenuItem item)
    {
        if (items.Contains(item))
        {
            items.Remove(item);
            Destroy(item.gameObject);
        }
    }

    IEnumerator Anim()
    {
        // Waits one frame so the layout has positioned the items before their positions are
        // animated.
        yield return null;
        var vlg = GetComponentInChildren<VerticalLayoutGroup>();
        // The layout group is disabled so it does not overwrite the tweened positions during the
        // reveal.
        if (vlg)
            vlg.enabled = false;
        
        for (var i = 0; i < items.Count; ++i)
        {   
            if (i < revealCount)
            {
                var cg = items[i].GetComponent<CanvasGroup>();
                if (cg)
                {
                    cg.DOKill(true);
                    
                    cg.transform.DOKill(true);
                    // Staggered by 0.1 seconds each, so with revealCount 6 the last of the first
                    // six starts at 0.5 seconds and ends at 0.6.
                    cg.transform.DOLocalMoveX(-207.22f, 0.1f).From().SetEase(Ease.OutQuad).SetDelay(i * 0.1f).SetId("items");
                    cg.DOFade(0, 0.01f).From().SetEase(Ease.OutQuad).SetDelay(i * 0.1f).SetId("items");
                }

            }
        }
        
        // Matches the stagger: with revealCount 6 the layout returns after 0.6 seconds.
        yield return new WaitForSeconds(revealCount*0.1f);
        if (vlg)
            vlg.enabled = true;
            
        // A saved value of 1 is not restored.
        if (currentScroll == 1)
            resetPos = false;
        
        if (resetPos)
        {
            yield return new WaitForEndOfFrame();
            Debug.Log("Scroll: " + scrollBar.value + " to " + currentScroll);

            // A saved value of 0 is applied as 0.01.
            if (currentScroll == 0)
                currentScroll = 0.01f;

            scrollBar.value = currentScroll;
            currentScroll = scrollDefaultValue;
            resetPos = false;
        }

        Animating = false;
    }
    
    public void Animate()
    {
        Animating = true;
        StartCoroutine(Anim());
    }



}
