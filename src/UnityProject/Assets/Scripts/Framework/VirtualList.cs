/*
 * Virtualizes a ScrollRect so only items near the viewport exist as objects. The content's layout
 * group gets three children: a Front spacer, an InnerList holding the live items, and a Behind
 * spacer. The spacers' preferred sizes stand in for items not created, using per-index sizes in
 * itemSizes; each starts as an estimate and is corrected once that item is measured. LateUpdate
 * watches the normalized scroll position and starts OnValueChanged. That coroutine releases items
 * that leave the padded visible rect and requests neighbours through requestItem until the rect is
 * covered. Nothing shows until Rebuild or AddItems sets a nonzero count.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class VirtualList : MonoBehaviour {

    /// <summary>
    /// Must return the item for an index as a RectTransform; otherwise the list logs an error and
    /// disables itself.
    /// </summary>
    public delegate Transform RequestItem(int index);
    /// <summary>
    /// Receives items handed back by Release and Rebuild. It must move each item out of InnerList,
    /// or the list destroys it.
    /// </summary>
    public delegate void ReleaseItem (Transform item, int index);
    public RequestItem requestItem;
    public ReleaseItem releaseItem;

    /// <summary>
    /// Seconds waited between successive requested items while filling; 0 fills in a single frame.
    /// </summary>
    public float gap = 0;

    private HorizontalOrVerticalLayoutGroup layoutGroup;
    private RectTransform view;
    private LayoutElement front;
    private LayoutElement list;
    private LayoutElement behind;
    /// <summary>
    /// Viewport rect captured once in OnAwake; it sets the spacers' cross-axis size, the default
    /// item size and the visible rect.
    /// </summary>
    private Rect viewRect;

    /// <summary>
    /// Live items in index order from first to last, matching their sibling order under InnerList.
    /// </summary>
    private List<VirtualListItem> items = new List<VirtualListItem>();
    /// <summary>
    /// Deactivated items kept for reuse by index while invisibleRelease is false.
    /// </summary>
    private List<VirtualListItem> invisibleItems = new List<VirtualListItem>();
    /// <summary>
    /// Size of each index along the scroll axis, spacing included; an estimate until that item is
    /// created and measured.
    /// </summary>
    private List<float> itemSizes = new List<float>();

    private float itemDefaultSize = 0;
    private int mItemCount = 0;
    /// <summary>
    /// Viewport widened by half a default item size at each end; items are kept or requested
    /// against this region.
    /// </summary>
    private Rect visibleRect = new Rect();
    private bool isVertical = true;
    /// <summary>
    /// Last handled normalized position, or one of the sentinels ItemChanged and Rebuilding.
    /// </summary>
    private float previousValue = 0;

    private float spacing = 0;

    private bool isAwaked = false;
    /// <summary>
    /// ItemChanged makes LateUpdate skip one frame and switch to Rebuilding. Rebuilding forces the
    /// next pass even if the position has not moved, and is replaced by the real position when that
    /// pass's coroutine ends.
    /// </summary>
    private const float ItemChanged = -2;
    private const float Rebuilding = -1;

    private Coroutine changedCoroutine;
	private ScrollRect mScrollRect;

	public ScrollRect scrollRect
	{
		get
		{
			return mScrollRect ?? (mScrollRect = GetComponent<ScrollRect>());
		}
	}

    public int itemCount
    {
        get
        {
            return mItemCount;
        }
    }

    void Awake()
    {
        OnAwake();
    }

    void OnAwake()
    {
        // Runs once; Rebuild and AddItems also call it, so they work before Awake has run.
        if (!isAwaked)
        {
            isAwaked = true;
            // Starting in ItemChanged makes the first LateUpdates run a full pass.
            previousValue = ItemChanged;
            view = scrollRect.viewport == null ? scrollRect.transform as RectTransform : scrollRect.viewport;
            viewRect = view.rect;

            // Without a VerticalLayoutGroup the list is treated as horizontal. One of the two must
            // exist, since its spacing and padding are read below.
            layoutGroup = scrollRect.content.GetComponent<VerticalLayoutGroup>();
            if(layoutGroup == null)
            {
                isVertical = false;
                layoutGroup = scrollRect.content.GetComponent<HorizontalLayoutGroup>();
            }
            front = CreatLayoutElement("Front");
            list = CreatLayoutElement("InnerList");
            behind = CreatLayoutElement("Behind");

            // Captured before TransformLayoutGroup zeroes the content's spacing; each item then
            // adds it to its own size.
            spacing = layoutGroup.spacing;
            TransformLayoutGroup();
            SetPovit();

            // Example: a viewport 800 high gives an estimated item size of 200.
            itemDefaultSize = GetSize(viewRect.size) * 0.25f;
        }
    }

    
    void LateUpdate()
    {
        // The first frame after a change only moves to Rebuilding, giving the layout a frame to
        // settle.
        if (previousValue == ItemChanged)
        {
            previousValue = Rebuilding;
            return;
        }

        // A rebuild with zero items has nothing to fill, so it keeps waiting.
        if(previousValue == Rebuilding && itemCount == 0)
        {
            return;
        }

        if (previousValue == Rebuilding && changedCoroutine != null)
        {
            return;
        }
    
        // Once settled, the scroll position is sampled only every fourth frame.
        if (previousValue >= 0 && Time.frameCount % 4 != 0)
        {
            return;
        }
    
        float value = FormatValue(scrollRect.normalizedPosition);
        // During Rebuilding, value lies in 0..1 and never equals -1, so that pass always goes
        // ahead.
        if (value == previousValue)
        {
            return;
        }

        if (visibleRect.size == Vector2.zero || view.rect != viewRect)
        {
            visibleRect = GetVisibleRect();
        }

        if (requestItem == null || releaseItem == null)
        {
            Debug.LogError("[VirtualList]requestItem or releaseItem is null. Path:" + Utils.GetTransformPath(transform, true));
            return;
        }

        if (scrollRect == null || layoutGroup == null || !scrollRect.content.gameObject.activeInHierarchy)
        {
            return;
        }

        // During a rebuild, previousValue stays Rebuilding until the coroutine finishes, which
        // lets the earlier guard block overlapping rebuild passes.
        if (previousValue != Rebuilding)
        {
            previousValue = value;
        }

        // A newer position replaces any fill still in progress.
        if(changedCoroutine != null)
        {
            StopCoroutine(changedCoroutine);
        }
        changedCoroutine = StartCoroutine(OnValueChanged(value));
    }

    public void OnDisable()
    {
        // Dropping the handle lets LateUpdate start a fresh pass after re-enabling, instead of
        // waiting on this one.
        changedCoroutine = null;
    }

    float FormatValue(Vector2 value)
    {
        float result = isVertical ? value.y : value.x;
        // Rounded to three decimals and clamped: 0.12345 becomes 0.123 and an overscrolled 1.02
        // becomes 1. Tiny jitter and elastic overshoot therefore do not trigger work.
        return Mathf.Clamp01(Mathf.Round(result * 1000) / 1000);
    }

    IEnumerator OnValueChanged(float value)
    {
        float frontSizeDelta = 0;
        float behindSizeDelta = 0;   
        if (items.Count > 0)
        {
            // A positive delta means the list reaches past the visible rect at that end, so items
            // there can go; a negative delta is a gap to fill.
            CalculateSizeDelta(out frontSizeDelta, out behindSizeDelta);
            while (frontSizeDelta > 0)
            {

                // Release returns null once the end item no longer fits wholly inside the excess,
                // which ends the loop.
                VirtualListItem item = Release(true, ref frontSizeDelta);

                if (item == null)
                {
                    break;
                }
            }
    
            while (behindSizeDelta > 0)
            {
                VirtualListItem item = Release(false, ref behindSizeDelta);

                if (item == null)
                {
                    break;
                }
            }
        }

        // Empty after releasing, or from the start: seed one item near the scroll position, then
        // measure again.
        if (items.Count == 0)
        {
            RequestFirstItem(value);
            CalculateSizeDelta(out frontSizeDelta, out behindSizeDelta);
        }

        while (frontSizeDelta < 0)
        {
            VirtualListItem item = Request(true, ref frontSizeDelta);
            if (item == null)
            {
                break;
            }
            // Waiting spreads creation over time. The deltas are not recomputed during the wait,
            // so a scroll in the meantime is handled by the next pass.
            if (gap > 0)
                yield return new WaitForSeconds(gap);
        }
    
        while (behindSizeDelta < 0)
        {
            VirtualListItem item = Request(false, ref behindSizeDelta);
            if (item == null)
            {
                break;
            }
            if (gap > 0)
                yield return new WaitForSeconds(gap);
        }

        // Only now does a rebuild record the real position, which lets LateUpdate return to its
        // throttled checks.
        if(previousValue == Rebuilding)
        {
            previousValue = value;
        }
        changedCoroutine = null;
    }

    /// <summary>
    /// Creates the neighbour just before the first live item or just after the last. That side's
    /// spacer shrinks and InnerList grows by the stored size for the index. OnItemSizeChanged then
    /// adds the gap to the measured size, so InnerList ends up grown by the real size. Returns null
    /// when nothing is live, at index 0 or itemCount - 1, or when creation fails.
    /// </summary>
    VirtualListItem Request(bool isFront, ref float sizeDelta)
    {
        VirtualListItem item = null;

        int length = items.Count;
        int requestIndex = -1;

        if(length > 0)
        {
            requestIndex = isFront ? items[0].index - 1 : items[length - 1].index + 1;
        }
    
        if (requestIndex >= 0 && requestIndex < itemCount)
        {
            item = RequestInternal(requestIndex);

            if (item != null)
            {
                sizeDelta += item.size;
                SetLayoutSize(list, GetLayoutSize(list) + itemSizes[requestIndex]);
                if (isFront)
                {
                    items.Insert(0, item);
                    // Sibling order under InnerList must follow index order, because its layout
                    // group places children by sibling order.
                    item.rectTransform.SetAsFirstSibling();
                    SetLayoutSize(front, GetLayoutSize(front) - itemSizes[requestIndex]);
                }
                else
                {
                    items.Add(item);
                    item.rectTransform.SetAsLastSibling();
                    SetLayoutSize(behind, GetLayoutSize(behind) - itemSizes[requestIndex]);
                }
                OnItemSizeChanged(requestIndex, item.size);
            }
        }

        return item;
    }

    /// <summary>
    /// Reuses a cached, deactivated item with the same index before asking requestItem; a reused
    /// item keeps its earlier measured size.
    /// </summary>
    VirtualListItem RequestInternal(int requestIndex)
    {
        VirtualListItem item = null;
        int length = invisibleItems.Count;
        for(int i = 0; i < length; i++ )
        {
            if(invisibleItems[i].index == requestIndex)
            {
                item = invisibleItems[i];
                item.rectTransform.gameObject.SetActive(true);
                invisibleItems.RemoveAt(i);

                break;
            }
        }

        if(item == null)
        {
            RectTransform rectItem = requestItem(requestIndex) as RectTransform;
            if(rectItem != null)
            {
                item = new VirtualListItem(rectItem, requestIndex, spacing, isVertical);
                item.rectTransform.SetParent(list.transform, false);
            }
            else
            {
                Debug.LogError("[VirtualList]RequestItem failed." + Utils.GetTransformPath(transform, false));
                // Disabling stops LateUpdate until Rebuild enables the component again.
                enabled = false;
            }
        }

        return item;
    }

    /// <summary>
    /// Removes the first or last live item only when its size is smaller than the excess. For
    /// example, an excess of 250 with 200-sized items releases one and leaves 50, and the next item
    /// stops the loop. The freed size moves from InnerList to the spacer on that side.
    /// </summary>
    VirtualListItem Release(bool isFront, ref float sizeDelta)
    {
        VirtualListItem item = null;

        int length = items.Count;
        if (length > 0)
        {
            int index = isFront ? 0 : length - 1;
            item = items[index];

            if (item.size < sizeDelta)
            {
                sizeDelta -= item.size;
                // Lists over the threshold hand items back; smaller ones keep them deactivated for
                // reuse.
                if(invisibleRelease)
                {
                    releaseItem(item.rectTransform, item.index);
                    CheckReleasedItem(item.rectTransform);
                }
                else
                {
                    item.rectTransform.gameObject.SetActive(false);
                    invisibleItems.Add(item);
                }
                items.RemoveAt(index);

                SetLayoutSize(list, GetLayoutSize(list) - item.size);
                if (isFront)
                {
                    SetLayoutSize(front, GetLayoutSize(front) + item.size);
                }
                else
                {
                    SetLayoutSize(behind, GetLayoutSize(behind) + item.size);
                }
            }
            else
            {
                item = null;
            }
        }

        return item;
    }

    /// <summary>
    /// An item still under InnerList after release was not taken by releaseItem. It is destroyed so
    /// it drops out of the layout, and false is returned.
    /// </summary>
    bool CheckReleasedItem(RectTransform rectTransform)
    {
        if(rectTransform != null && rectTransform.parent == list.transform)
        {
            GameObject.Destroy(rectTransform.gameObject);
            Debug.LogError("[VirtualList]ReleaseItem failed.");
            return false;
        }
        return true;
    }

    public void ClearList()
    {
        Rebuild(0);
    }

    /// <summary>
    /// Discards every live and cached item and resets all sizes to the estimate, putting the whole
    /// estimated length in Behind; negative counts become 0. The refill starts on the second
    /// LateUpdate after this call and seeds from the current scroll position.
    /// </summary>
    public void Rebuild(int itemCount)
    {
        mItemCount = Mathf.Max(0, itemCount);
        OnAwake();

        int length = items.Count;
        for (int i = 0; i < length; i++)
        {
            VirtualListItem item = items[i];
            if (releaseItem != null)
            {
                releaseItem(item.rectTransform, item.index);                
            }
            CheckReleasedItem(item.rectTransform);
        }
        items.Clear();

        length = invisibleItems.Count;
        for (int i = 0; i < length; i++)
        {
            VirtualListItem item = invisibleItems[i];
            if (releaseItem != null)
            {
                releaseItem(item.rectTransform, item.index);
            }
            CheckReleasedItem(item.rectTransform);
        }
        invisibleItems.Clear();

        itemSizes = new List<float>(this.itemCount);
        for (int i = 0; i < this.itemCount; i++)
        {
            itemSizes.Add(itemDefaultSize);
        }

        SetLayoutSize(front, 0);
        SetLayoutSize(list, 0);
        SetLayoutSize(behind, this.itemCount * itemDefaultSize);

        // Re-enables the component in case a failed requestItem had disabled it.
        enabled = true;
        if (changedCoroutine != null)
        {
            StopCoroutine(changedCoroutine);
        }
        changedCoroutine = null;
        previousValue = ItemChanged;
    }

    /// <summary>
    /// Appends items at the end with estimated sizes and grows Behind by count × estimate. Live
    /// items stay, and the following pass fills any new gap.
    /// </summary>
    public void AddItems(int count)
    {
        count = Mathf.Max(0, count);
        OnAwake();

        if (changedCoroutine != null)
        {
            StopCoroutine(changedCoroutine);
            changedCoroutine = null;
        }

        mItemCount += count;
        for (int i = 0; i < count; i++)
        {
            itemSizes.Add(itemDefaultSize);
        }
        SetLayoutSize(behind, GetLayoutSize(behind) + count * itemDefaultSize);

        previousValue = ItemChanged;
    }

    /// <summary>
    /// Creates a spacer or list container sized to the viewport minus padding across the scroll
    /// axis, and 0 along it. Each is parented to content as it is created, so Front, InnerList and
    /// Behind follow one another in that order.
    /// </summary>
    LayoutElement CreatLayoutElement(string name)
    {
        GameObject obj = new GameObject(name, typeof(RectTransform));
        LayoutElement layout = obj.AddComponent<LayoutElement>();
        layout.transform.localPosition = Vector3.zero;
        if(isVertical)
        {
            layout.preferredWidth = viewRect.width - layoutGroup.padding.horizontal;
            layout.preferredHeight = 0;
        }
        else
        {
            layout.preferredWidth = 0;
            layout.preferredHeight = viewRect.height - layoutGroup.padding.vertical;
        }
        
        layout.transform.SetParent(scrollRect.content, false);

        return layout;
    }

    /// <summary>
    /// Moves the spacing into InnerList's own layout group and zeroes it on content. The spacers
    /// then sit flush against InnerList, and only items are separated.
    /// </summary>
    void TransformLayoutGroup()
    {
        HorizontalOrVerticalLayoutGroup group;
        if (isVertical)
        {
            group = list.gameObject.AddComponent<VerticalLayoutGroup>();
        }
        else
        {
            group = list.gameObject.AddComponent<HorizontalLayoutGroup>();
        }

        group.spacing = layoutGroup.spacing;
        group.childAlignment = layoutGroup.childAlignment;
        group.childForceExpandWidth = layoutGroup.childForceExpandWidth;
        group.childForceExpandHeight = layoutGroup.childForceExpandHeight;
        layoutGroup.spacing = 0;
    }

    /// <summary>
    /// Places each spacer's pivot on the edge that touches InnerList.
    /// </summary>
    void SetPovit()
    {
        RectTransform frontRect = front.transform as RectTransform;
        RectTransform behindRect = behind.transform as RectTransform;
        if (isVertical)
        {
            frontRect.pivot = new Vector2(0.5f, 0);
            behindRect.pivot = new Vector2(0.5f, 1);
        }
        else
        {
            frontRect.pivot = new Vector2(1, 0.5f);
            behindRect.pivot = new Vector2(0, 0.5f);
        }
    }

    /// <summary>
    /// Forces the content layout, then finds InnerList's two edges along the axis. Its centre is
    /// the content position plus InnerList's local position, and each edge lies half its preferred
    /// size away. Each edge is measured against visibleRect. Vertical example: edges at 900 and
    /// 100, with visibleRect from -500 to 500, give frontSizeDelta 400 and behindSizeDelta -600,
    /// meaning release above and fill below.
    /// </summary>
    void CalculateSizeDelta(out float frontSizeDelta, out float behindSizeDelta)
    {
        SetLayout();

        float top = GetSize(scrollRect.content.localPosition) + GetSize(list.transform.localPosition);
        float frontBottom = top + (isVertical ? 1 : -1) * GetLayoutSize(list) * 0.5f;
        float behindTop = top + (isVertical ? -1 : 1) * GetLayoutSize(list) * 0.5f;

        frontSizeDelta = isVertical ? frontBottom - visibleRect.yMax : visibleRect.xMin - frontBottom;
        behindSizeDelta = isVertical ? visibleRect.yMin - behindTop : behindTop - visibleRect.xMax;
    }

    void SetLayout()
    {
        if (isVertical)
        {
            layoutGroup.SetLayoutVertical();
        }
        else
        {
            layoutGroup.SetLayoutHorizontal();
        }
    }

    public void ForceRebuildLayout()
    {
        LayoutRebuilder.ForceRebuildLayoutImmediate(scrollRect.content);
    }

    /// <summary>
    /// Seeds an empty list with one item near the scroll position. The remaining estimated length
    /// is split between Front and Behind so the item lands in view, and the loops in OnValueChanged
    /// then grow outward from it.
    /// </summary>
    void RequestFirstItem(float value)
    {
        float listSize = GetLayoutSize(list);
        float frontSize = GetLayoutSize(front);
        float behindSize = GetLayoutSize(behind);
        float itemSize = 0;
        float frontNewSize = 0;
        float behindNewSize = 0;
        int requestIndex = -1;

        if (isVertical)
        {
            // normalizedPosition.y is 1 at the top, so it is flipped to make 0 mean the front end
            // on both axes.
            value = 1 - value;
        }

        // At an end whose spacer is already empty, the end item is taken out of the other spacer.
        if (value == 0 && frontSize == 0)
        {
            requestIndex = 0;
            itemSize = itemSizes[requestIndex];
            frontNewSize = frontSize;
            behindNewSize = behindSize - itemSize;
        }
        else if (value == 1 && behindSize == 0)
        {
            requestIndex = itemCount - 1;
            itemSize = itemSizes[requestIndex];
            frontNewSize = frontSize - itemSize;
            behindNewSize = behindSize;
        }
        else if (value == 1 && frontSize == 0 && behindSize != 0)
        {
            // At the far end right after a Rebuild, Front is 0 and Behind holds everything. The
            // last item is requested and the rest of Behind moves into Front.
            requestIndex = itemCount - 1;
            itemSize = itemSizes[requestIndex];
            frontNewSize = behindSize - itemSize;
            behindNewSize = 0;
        }
        else if (value == 0 && frontSize != 0 && behindSize == 0)
        {
            requestIndex = 0;
            itemSize = itemSizes[requestIndex];
            frontNewSize = 0;
            behindNewSize = frontSize - itemSize;
        }
        else
        {
            float viewSize = GetSize(viewRect);
            // Scrollable distance: the whole length minus one viewport.
            float totalSize = frontSize + behindSize + listSize + spacing * 2 - viewSize;

            if(listSize != 0)
            {
                Debug.LogWarning("[VirtualList]List is not empty.");
            }

            float offset = viewSize * 0.5f;

            if(value < 0.5f)
            {
                float top = totalSize * value + offset;
                for(int i = 0; i < itemCount; i++)
                {
                    // Picks the first index whose start lies within half a viewport of the target
                    // centre; if none does, no item is requested.
                    if(Mathf.Abs(frontNewSize + spacing - top) < offset)
                    {
                        requestIndex = i;
                        break;
                    }
                    frontNewSize += itemSizes[i];
                }
                itemSize = requestIndex >= 0 ? itemSizes[requestIndex] : 0;
                behindNewSize = frontSize + behindSize - frontNewSize - itemSize;
            }
            else
            {
                // Example: 20 items of 200, spacing 0, viewport 800 and value 0.5 give totalSize
                // 3200 and bottom 2000. Walking back from index 19, the first start within 400 of
                // 2000 is 1800, at index 10. Behind becomes 1800 and Front 2000.
                float bottom = totalSize * (1 - value) + offset;
                for (int i = itemCount - 1; i >= 0; i--)
                {
                    if (Mathf.Abs(behindNewSize + spacing - bottom) < offset)
                    {
                        requestIndex = i;
                        break;
                    }
                    behindNewSize += itemSizes[i];
                }
                itemSize = requestIndex >= 0 ? itemSizes[requestIndex] : 0;
                frontNewSize = frontSize + behindSize - behindNewSize - itemSize;
            }

        }

        SetLayoutSize(front, frontNewSize);
        SetLayoutSize(behind, behindNewSize);
        SetLayoutSize(list, listSize + itemSize);

        if (requestIndex >= 0)
        {
            VirtualListItem item = RequestInternal(requestIndex);

            if (item != null)
            {
                items.Add(item);
                OnItemSizeChanged(requestIndex, item.size);
            }
        }
    }

    float GetLayoutSize(LayoutElement layout)
    {
        return isVertical ? layout.preferredHeight : layout.preferredWidth;
    }

    /// <summary>
    /// Negative sizes are clamped to 0, so a spacer never goes below zero when estimates overshoot.
    /// </summary>
    void SetLayoutSize(LayoutElement layout, float size)
    {
        size = size < 0 ? 0 : size;
        if (isVertical)
        {
            layout.preferredHeight = size;
        }
        else
        {
            layout.preferredWidth = size;
        }
    }

    float GetSize(Vector2 size)
    {
        return isVertical ? size.y : size.x;
    }

    float GetSize(Rect rect)
    {
        return isVertical ? rect.height : rect.width;
    }

    /// <summary>
    /// Example: a viewport with y from -400 to 400 and an estimate of 200 yields -500 to 500.
    /// </summary>
    Rect GetVisibleRect()
    {
        Rect rect = viewRect;
        if (isVertical)
        {
            rect.y -= itemDefaultSize * 0.5f;
            rect.height += itemDefaultSize;
        }
        else
        {
            rect.x -= itemDefaultSize * 0.5f;
            rect.width += itemDefaultSize;
        }

        // When content is not directly under the viewport, the rect's corner is mapped from this
        // object's space into content's parent space, the space CalculateSizeDelta's positions are
        // read in.
        if(scrollRect.content.parent != view)
        {
            Vector2 point = new Vector2(rect.x, rect.y);
            Vector2 local = scrollRect.content.parent.InverseTransformPoint(transform.TransformPoint(point));
            rect.x = local.x;
            rect.y = local.y;
        }

        return rect;
    }

    public const int ReleaseThreshold = 20;
    /// <summary>
    /// -1 means automatic: items go back through releaseItem once itemCount exceeds
    /// ReleaseThreshold, for example at 21 items. Assigning the property fixes the choice.
    /// </summary>
    private int mInvisibleRelease = -1;
    public bool invisibleRelease
    {
        get
        {
            return mInvisibleRelease < 0 ? itemCount > ReleaseThreshold : mInvisibleRelease != 0;
        }
        set
        {
            mInvisibleRelease = value ? 1 : 0;
        }
    }

    /// <summary>
    /// Forces a full pass on the second LateUpdate, even if the scroll position is unchanged.
    /// </summary>
    public void ResetView()
    {
        previousValue = ItemChanged;
    }

    /// <summary>
    /// Re-measures a live item after its content changed and feeds the difference into the layout;
    /// items that are not live are ignored.
    /// </summary>
    public void OnItemSizeChanged(Transform transform)
    {
        int length = items.Count;
        for (int i = 0; i < length; i++)
        {
            VirtualListItem item = items[i];
            if(item.rectTransform == transform)
            {
                item.CalculateSize();
                OnItemSizeChanged(item.index, item.size);
            }
        }
    }

    public void OnItemSizeChanged(int index)
    {
        int length = items.Count;
        for (int i = 0; i < length; i++)
        {
            VirtualListItem item = items[i];
            if (item.index == index)
            {
                item.CalculateSize();
                OnItemSizeChanged(index, item.size);
            }
        }
    }

    /// <summary>
    /// Applies a size change to whichever element covers the index: Front before the first live
    /// item, Behind after the last, otherwise InnerList. For example, index 5 recorded at 200 and
    /// measured at 260 while live adds 60 to InnerList. With no live items, nothing is changed, not
    /// even itemSizes.
    /// </summary>
    void OnItemSizeChanged(int index, float size)
    {
        int rangeMax = itemCount;
        int count = 0;
        if (index >= 0 && index < rangeMax)
        {
            float offset = size - itemSizes[index];
            if (offset != 0)
            {
                count = items.Count;
                if (count > 0)
                {
                    if (index < items[0].index)
                    {
                        SetLayoutSize(front, GetLayoutSize(front) + offset);
                    }
                    else if (index > items[count - 1].index)
                    {
                        SetLayoutSize(behind, GetLayoutSize(behind) + offset);    
                    }
                    else
                    {
                        SetLayoutSize(list, GetLayoutSize(list) + offset);
                    }
                    itemSizes[index] = size;
                }
            }
        }
    }

}

/// <summary>
/// Pairs a requested RectTransform with its index and its size along the scroll axis.
/// </summary>
class VirtualListItem
{
    public RectTransform rectTransform;
    public int index;
    public float size = 0;

    float spacing = 0;
    bool isVertical = true;

    public VirtualListItem(RectTransform rectTransform, int index, float spacing, bool isVertical)
    {
        this.rectTransform = rectTransform;
        this.index = index;
        this.spacing = spacing;
        this.isVertical = isVertical;
        CalculateSize();
    }

    /// <summary>
    /// Uses the LayoutElement's preferred size when positive, otherwise sizeDelta, then adds the
    /// list spacing. For example, no LayoutElement, a height of 120 and spacing 10 give 130.
    /// </summary>
    public void CalculateSize()
    {
        LayoutElement layout = rectTransform.GetComponent<LayoutElement>();
        size = 0;
        if(layout != null)
        {
            size = isVertical ? layout.preferredHeight : layout.preferredWidth;
        }

        if (size <= 0)
        {
            size = isVertical ? rectTransform.sizeDelta.y : rectTransform.sizeDelta.x;
        }
        size += spacing;
    }
}
