// Stand-in for the game engine's UI, text and camera packages (not the packages themselves):
// pointer events dispatched from the input state over sized RectTransforms, the few UI controls
// the scene uses, a text label and a virtual camera that only keep their values.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }

    public class PointerEventData
    {
        public Vector2 position;
        public Camera pressEventCamera;
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class EventSystem
    {
        /// <summary>
        /// Always holds an instance in this stub; in Unity current is null until an EventSystem
        /// exists in the scene.
        /// </summary>
        public static EventSystem current { get; } = new EventSystem();

        static GameObject hovered;
        static readonly GameObject[] pressed = new GameObject[2];
        static readonly GameObject[] dragged = new GameObject[2];
        static readonly bool[] dragStarted = new bool[2];
        static readonly Vector2[] pressPosition = new Vector2[2];
        static Vector2 lastPosition;

        /// <summary>
        /// Every active object on an active canvas with a size whose screen rectangle holds the
        /// point, topmost (latest in the hierarchy) first, skipping those under a CanvasGroup that
        /// does not block raycasts.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            var hits = new List<GameObject>();
            foreach (GameObject obj in Engine.objects.ToList())
            {
                if (obj.GetComponent<Canvas>() is Canvas canvas && canvas.isActiveAndEnabled && !obj.IsAsset)
                {
                    foreach (Transform child in obj.transform.children)
                    {
                        Collect(child, eventData.position, hits);
                    }
                }
            }
            hits.Reverse();
            raycastResults.AddRange(hits.Select(hit => new RaycastResult { gameObject = hit }));
        }

        static void Collect(Transform transform, Vector2 point, List<GameObject> hits)
        {
            if (!transform.gameObject.activeSelf || transform.GetComponent<CanvasGroup>() is CanvasGroup { blocksRaycasts: false })
            {
                return;
            }
            // Any sized RectTransform is hit here, taking position as the centre and sizeDelta as
            // the full size, with pivot, rotation and scale ignored; Unity's GraphicRaycaster hits
            // only Graphic components.
            if (transform is RectTransform rect && rect.sizeDelta != Vector2.zero)
            {
                Vector2 centre = rect.position;
                Vector2 half = rect.sizeDelta / 2;
                if (Math.Abs(point.x - centre.x) <= half.x && Math.Abs(point.y - centre.y) <= half.y)
                {
                    hits.Add(transform.gameObject);
                }
            }
            foreach (Transform child in transform.children)
            {
                Collect(child, point, hits);
            }
        }

        /// <summary>The nearest object, itself or a parent, with an active handler of that kind.</summary>
        static GameObject Handler<T>(GameObject obj)
        {
            for (Transform t = obj?.transform; t is not null; t = t.parent)
            {
                if (t.gameObject.components.Any(c => c is T && c is Behaviour { isActiveAndEnabled: true }))
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        static void Execute<T>(GameObject obj, PointerEventData data, Action<T, PointerEventData> call)
        {
            if (obj == null)
            {
                return;
            }
            foreach (Component component in obj.components.ToList())
            {
                if (component is T handler && component is Behaviour { isActiveAndEnabled: true })
                {
                    Engine.Guard(() => call(handler, data));
                }
            }
        }

        /// <summary>One frame of pointer events from the input state.</summary>
        internal static void Dispatch()
        {
            Vector2 position = Input.mousePosition;
            var hits = new List<RaycastResult>();
            current.RaycastAll(new PointerEventData { position = position }, hits);
            GameObject top = hits.Count > 0 ? hits[0].gameObject : null;

            GameObject enter = Handler<IPointerEnterHandler>(top);
            if (enter != hovered)
            {
                var data = new PointerEventData { position = position };
                Execute<IPointerExitHandler>(hovered, data, (h, d) => h.OnPointerExit(d));
                hovered = enter;
                Execute<IPointerEnterHandler>(enter, data, (h, d) => h.OnPointerEnter(d));
            }

            // Only the left and right buttons are dispatched here; Unity's input module also
            // handles the middle button.
            for (int button = 0; button < 2; button++)
            {
                var data = new PointerEventData { position = position };
                if (Input.GetMouseButtonDown(button))
                {
                    pressed[button] = top;
                    pressPosition[button] = position;
                    dragged[button] = null;
                    dragStarted[button] = false;
                    Execute<IPointerDownHandler>(Handler<IPointerDownHandler>(top), data, (h, d) => h.OnPointerDown(d));
                }
                // A drag starts on any movement in this stub, while Unity waits until the pointer
                // passes the event system's drag threshold.
                if (Input.GetMouseButton(button) && pressed[button] != null && position != lastPosition && position != pressPosition[button])
                {
                    if (!dragStarted[button])
                    {
                        dragStarted[button] = true;
                        dragged[button] = Handler<IDragHandler>(pressed[button]);
                        Execute<IBeginDragHandler>(dragged[button], data, (h, d) => h.OnBeginDrag(d));
                    }
                    Execute<IDragHandler>(dragged[button], data, (h, d) => h.OnDrag(d));
                }
                if (Input.GetMouseButtonUp(button))
                {
                    if (dragged[button] != null)
                    {
                        Execute<IEndDragHandler>(dragged[button], data, (h, d) => h.OnEndDrag(d));
                    }
                    else if (!dragStarted[button] && pressed[button] != null)
                    {
                        GameObject click = Handler<IPointerClickHandler>(pressed[button]);
                        if (click != null && click == Handler<IPointerClickHandler>(top))
                        {
                            Execute<IPointerClickHandler>(click, data, (h, d) => h.OnPointerClick(d));
                        }
                    }
                    pressed[button] = dragged[button] = null;
                    dragStarted[button] = false;
                }
            }
            lastPosition = position;
        }

        internal static void Reset()
        {
            hovered = null;
            Array.Clear(pressed);
            Array.Clear(dragged);
            Array.Clear(dragStarted);
            lastPosition = Vector2.zero;
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color = Color.white;
        public float fillAmount = 1;
    }

    public class Outline : Behaviour { }

    public class Button : Behaviour, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        /// <summary>
        /// Any button fires onClick here, with no interactable check; Unity's Button reacts only to
        /// left clicks and only while interactable.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData) => onClick.Invoke();
    }

    public class Toggle : Behaviour, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] bool on;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get => on;
            set
            {
                if (on != value)
                {
                    on = value;
                    onValueChanged.Invoke(value);
                }
            }
        }

        /// <summary>
        /// As with Button, any button toggles here; Unity's Toggle reacts only to left clicks.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData) => isOn = !isOn;
    }

    /// <summary>A press or drag sets the value from the pointer's x across its rectangle.</summary>
    public class Scrollbar : Behaviour, IPointerDownHandler, IDragHandler
    {
        public class ScrollEvent : UnityEvent<float> { }

        [SerializeField] float current;
        public ScrollEvent onValueChanged = new ScrollEvent();

        public float value
        {
            get => current;
            set
            {
                value = Mathf.Clamp01(value);
                if (current != value)
                {
                    current = value;
                    onValueChanged.Invoke(value);
                }
            }
        }

        public void OnPointerDown(PointerEventData eventData) => SetFromPointer(eventData);
        public void OnDrag(PointerEventData eventData) => SetFromPointer(eventData);

        /// <summary>
        /// Jumps straight to the pointer's place across the width; Unity's Scrollbar instead steps
        /// toward a pressed point on the track and drags relative to the handle.
        /// </summary>
        void SetFromPointer(PointerEventData eventData)
        {
            var rect = (RectTransform)transform;
            float width = rect.sizeDelta.x;
            value = (eventData.position.x - (rect.position.x - width / 2)) / width;
        }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.Behaviour
    {
        public string text = "";
        public UnityEngine.Color color = UnityEngine.Color.white;
    }
}

namespace Cinemachine
{
    public struct LensSettings
    {
        public float OrthographicSize;
    }

    public class CinemachineVirtualCamera : UnityEngine.Behaviour
    {
        public LensSettings m_Lens;
        public UnityEngine.Transform Follow;
    }
}
