using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// One component serves two roles: moveable items that are dragged, and fixed holders that hold at
/// most one item. Each side keeps a reference to the other, and the two must be changed together.
/// </summary>
public class DragNDrop : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    [Header("Mode")]
    [Tooltip("True = draggable item, False = static holder/slot")]
    public bool moveable;

    // Cached references
    private RectTransform rectTransform;
    private Canvas canvas;
    private CanvasGroup canvasGroup;
    // For items: reference to the holder they are attached to
    private DragNDrop currentHolder;
    // For holders: reference to the item they currently hold (null if empty)
    private DragNDrop heldItem;

    // Static registry of all instances
    private static List<DragNDrop> allInstances = new List<DragNDrop>();

    // Get the holder this item is attached to. Returns null if item is not held or if this is a holder.
    public DragNDrop CurrentHolder => moveable ? currentHolder : null;

    // Get the item this holder is holding. Returns null if holder is empty or if this is an item.
    public DragNDrop HeldItem => !moveable ? heldItem : null;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        canvas = GetComponentInParent<Canvas>();
        if (canvas == null)
        {
            Debug.LogError("DragNDrop requires a parent Canvas.");
            return;
        }
        if (moveable)
        {
            canvasGroup = GetComponent<CanvasGroup>();
            if (canvasGroup == null)
            {
                canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }
        }
        // Instances without a parent Canvas return early and are never registered, so holder
        // search and buff checks ignore them.
        allInstances.Add(this);
    }

    private void Start()
    {
        // Automatically snap items to the nearest holder at start
        if (moveable)
        {
            DragNDrop nearest = FindNearestHolder();
            if (nearest != null)
            {
                AttachToHolder(nearest);
            }
            else
            {
                Debug.LogWarning("No holder found for draggable object: " + gameObject.name);
            }
        }
    }

    private void OnDestroy()
    {
        allInstances.Remove(this);
        // If this item is destroyed while held, clear the holder
        if (moveable && currentHolder != null)
        {
            // Releasing the holder lets other items snap into it later.
            currentHolder.ClearHeldItem();
        }
        // If this holder is destroyed, clear any reference to its held item
        else if (!moveable && heldItem != null)
        {
            heldItem.currentHolder = null;
            heldItem = null;
        }
    }

    public static event Action OnDragChanged;

    public static void CheckPurchasedBuffs()
    {
        foreach (var drag in allInstances)
        {
            if (drag.moveable)
            {
                // Items are matched to purchases by GameObject name. Deactivated items stay
                // registered because only OnDestroy removes them.
                if (!drag.gameObject.activeSelf && Shop.purchasedItems.Contains(drag.gameObject.name))
                {
                    drag.gameObject.SetActive(true);
                }
                if (drag.gameObject.activeSelf && !Shop.purchasedItems.Contains(drag.gameObject.name))
                {
                    drag.gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Recovers items left without a holder after an interrupted drag: raycasts come back on and
    /// the item snaps to the nearest free holder, or stays loose.
    /// </summary>
    public static void CheckUnDoneDrag()
    {
        foreach (var drag in allInstances)
        {
            if (drag.moveable && drag.currentHolder == null)
            {
                // Assumes a moveable with a canvasGroup; one that failed Awake would not be in
                // allInstances.
                drag.canvasGroup.blocksRaycasts = true;
                DragNDrop nearest = drag.FindNearestHolder();
                if (nearest != null)
                {
                    drag.AttachToHolder(nearest);
                }
                else
                {
                    drag.currentHolder = null;
                }
            }
        }
    }

    // Finds the nearest valid and available holder
    private DragNDrop FindNearestHolder()
    {
        DragNDrop nearestHolder = null;
        // Distance is measured in world space between transform positions. Only empty holders
        // count, so a full inventory returns null.
        float smallestDistance = float.PositiveInfinity;
        Vector3 myPosition = transform.position;
        foreach (DragNDrop drag in allInstances)
        {
            // Only consider holders (not the same instance)
            if (drag == this || drag.moveable)
            {
                continue;
            }
            float distance = Vector3.Distance(myPosition, drag.transform.position);
            if (distance < smallestDistance && drag.heldItem == null)
            {
                smallestDistance = distance;
                nearestHolder = drag;
            }
        }
        return nearestHolder;
    }

    // Attach this item to the given holder's position
    private void AttachToHolder(DragNDrop holder)
    {
        if (!moveable)
        {
            Debug.LogError("Cannot attach a holder to another holder.");
            return;
        }
        // Avoid overriding an occupied holder
        if (holder.heldItem != null)
        {
            return;
        }
        // If the item is already attached to another holder, detach it first
        if (currentHolder != null)
        {
            currentHolder.ClearHeldItem();
            currentHolder = null;
        }
        currentHolder = holder;
        // Reparent the visual to match the holder's parent context (to avoid weird scaling)
        // This assumes holder and item share the same canvas/level. For drag events we reparent to Canvas transform first.
        transform.SetParent(holder.transform, false);
        // Reset position and scale
        rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
        rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
        rectTransform.pivot = new Vector2(0.5f, 0.5f);
        rectTransform.anchoredPosition = Vector2.zero;
        rectTransform.localScale = Vector3.one;
        // Inform the holder
        holder.SetHeldItem(this);
        OnDragChanged?.Invoke();
    }

    // Called on the holder when an item attaches
    private void SetHeldItem(DragNDrop item)
    {
        if (moveable)
        {
            Debug.LogError("Only holders can hold items.");
            return;
        }
        heldItem = item;
    }

    // Called on the holder when its held item is detached or destroyed
    private void ClearHeldItem()
    {
        if (moveable)
        {
            Debug.LogError("Only holders can clear held items.");
            return;
        }
        if (heldItem != null)
        {
            heldItem.currentHolder = null;
            heldItem = null;
            OnDragChanged?.Invoke();
        }
    }

    // --- Drag & Drop handling ---

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (!moveable)
        {
            return;
        }
        // The sound depends on the holder's tag, so it must be read before the item detaches.
        if (currentHolder != null && currentHolder.tag == "ActiveBuffs")
        {
            SoundController.Instance.PlaySound("disableBuff");
        }
        else
        {
            SoundController.Instance.PlaySound("SelectItem");
        }
        // Detach from current holder if any
        if (currentHolder != null)
        {
            currentHolder.ClearHeldItem();
            currentHolder = null;
        }
        // Allow dragging: move item to Canvas level for unconstrained dragging
        transform.SetParent(canvas.transform, true);
        // Ensure the dragged object is rendered above others
        transform.SetAsLastSibling();
        // Allow raycasts to pass through so that drops can be detected
        canvasGroup.blocksRaycasts = false;
        OnDragChanged?.Invoke();
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!moveable)
        {
            return;
        }
        // Convert screen point to canvas local position and move this item accordingly
        Vector2 localPoint;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas.GetComponent<RectTransform>(),
                                                                  eventData.position,
                                                                  eventData.pressEventCamera,
                                                                  out localPoint);
        // localPosition is set directly, so the canvas point is correct only while the item is a
        // direct child of the canvas.
        rectTransform.localPosition = localPoint;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!moveable)
        {
            return;
        }
        // Re-enable raycasts
        canvasGroup.blocksRaycasts = true;
        // Determine if pointer is over a valid holder
        DragNDrop dropTarget = GetDropTarget(eventData);
        if (dropTarget != null)
        {
            AttachToHolder(dropTarget);
            if (dropTarget.tag == "ActiveBuffs")
            {
                SoundController.Instance.PlaySound("activateBuff");
            }
            else
            {
                SoundController.Instance.PlaySound("dropBuff");
            }
        }
        else
        {
            // If no valid target, check if any free holder is within proximity and attach
            DragNDrop nearestHolder = FindNearestHolder();
            if (nearestHolder != null)
            {
                AttachToHolder(nearestHolder);
                if (nearestHolder.tag == "ActiveBuffs")
                {
                    SoundController.Instance.PlaySound("activateBuff");
                }
                else
                {
                    SoundController.Instance.PlaySound("dropBuff");
                }
            }
            else
            {
                // No holder available: leave it detached (it will no longer be attached to its previous holder)
                currentHolder = null;
            }
        }
        OnDragChanged?.Invoke();
    }

    // Returns a holder under the pointer that is empty
    private DragNDrop GetDropTarget(PointerEventData eventData)
    {
        var results = new List<RaycastResult>();
        // Hits come in EventSystem order, nearest first; GetComponentInParent lets child graphics
        // of a slot count as the slot.
        EventSystem.current.RaycastAll(eventData, results);
        foreach (RaycastResult result in results)
        {
            DragNDrop drag = result.gameObject.GetComponentInParent<DragNDrop>();
            if (drag != null && !drag.moveable && drag != this)
            {
                // It's a holder (not a draggable item, and not this item itself)
                if (drag.heldItem == null)
                {
                    // Found an empty holder
                    return drag;
                }
            }
        }
        return null;
    }

    // Public method to move this draggable item to a specific holder (place it at that holder's location).
    public bool TryMoveToHolder(DragNDrop dropTarget)
    {
        if (!moveable)
        {
            Debug.LogWarning("TryMoveToHolder failed: " + gameObject.name + " is not a draggable item (moveable = false).");
            return false; // Only draggable items can be moved
        }
        if (dropTarget == null)
        {
            Debug.LogWarning("TryMoveToHolder failed: dropTarget is null for " + gameObject.name + ".");
            return false;
        }
        if (dropTarget.moveable)
        {
            Debug.LogWarning("TryMoveToHolder failed: " + dropTarget.gameObject.name + " is not a holder (moveable = true).");
            return false; // dropTarget is not a valid holder
        }
        if (dropTarget == this)
        {
            Debug.LogWarning("TryMoveToHolder failed: Cannot attach " + gameObject.name + " to itself.");
            return false; // Cannot attach to itself
        }
        // Moving onto the holder that already holds this item is allowed and handled below.
        if (dropTarget.heldItem != null && dropTarget.heldItem != this)
        {
            Debug.LogWarning("TryMoveToHolder failed: " + dropTarget.gameObject.name + " already holds " + dropTarget.heldItem.gameObject.name + ".");
            return false; // Target holder already occupied
        }
        // If moving to the same holder it's already attached to, no change needed
        if (currentHolder == dropTarget && transform.parent == dropTarget.transform)
        {
            return true;
        }
        // If already attached to another holder, detach first
        if (currentHolder != null)
        {
            // ClearHeldItem also nulls currentHolder through the back reference before it is
            // reassigned.
            currentHolder.ClearHeldItem();
        }
        // Attach to the target holder
        currentHolder = dropTarget;
        transform.SetParent(dropTarget.transform, false);
        // Covers calls made before Awake has cached the RectTransform.
        if (rectTransform == null)
        {
            rectTransform = GetComponent<RectTransform>();
        }
        // Reset transform
        rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
        rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
        rectTransform.pivot = new Vector2(0.5f, 0.5f);
        rectTransform.anchoredPosition = Vector2.zero;
        rectTransform.localScale = Vector3.one;
        rectTransform.localRotation = Quaternion.identity;
        // Inform the holder
        dropTarget.SetHeldItem(this);
        // Ensure raycasts are blocking if needed (the item can be clicked again if it’s moved again)
        if (canvasGroup != null)
            canvasGroup.blocksRaycasts = true;
        OnDragChanged?.Invoke();
        return true;
    }
}
