// Stand-in for Unity's UI and event system: canvases and images keep what is set on them (nothing is
// drawn), aspect fitters size their rect each frame, and ExecuteEvents delivers pointer events.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public float scaleFactor { get; set; } = 1f;
        public float referencePixelsPerUnit { get; set; } = 100f;
        public RenderMode renderMode { get; set; }

        // The outermost canvas above this one, or this one.
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                    root = t.gameObject.GetComponent<Canvas>() ?? root;
                return root;
            }
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public Canvas canvas => GetComponentInParent<Canvas>();
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced }

        public Sprite sprite { get; set; }
        public bool preserveAspect { get; set; }
        public Type type { get; set; }
        public bool fillCenter { get; set; } = true;
        public float pixelsPerUnitMultiplier { get; set; } = 1f;
    }

    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth }

        public AspectMode aspectMode { get; set; }
        public float aspectRatio { get; set; } = 1f;

        // Each frame, as there is no layout pass: the other side is grown or shrunk about the pivot.
        private void Update()
        {
            var rect = (RectTransform)transform;
            Rect size = rect.rect;
            if (aspectMode == AspectMode.HeightControlsWidth)
            {
                float grow = size.height * aspectRatio - size.width;
                rect.offsetMin = new Vector2(rect.offsetMin.x - grow * rect.pivot.x, rect.offsetMin.y);
                rect.offsetMax = new Vector2(rect.offsetMax.x + grow * (1f - rect.pivot.x), rect.offsetMax.y);
            }
            else if (aspectMode == AspectMode.WidthControlsHeight)
            {
                float grow = size.width / aspectRatio - size.height;
                rect.offsetMin = new Vector2(rect.offsetMin.x, rect.offsetMin.y - grow * rect.pivot.y);
                rect.offsetMax = new Vector2(rect.offsetMax.x, rect.offsetMax.y + grow * (1f - rect.pivot.y));
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
    }

    public class BaseEventData
    {
        /// <summary>
        /// The event system passed in is not kept, unlike Unity, which stores it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public InputButton button { get; set; }
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerDownHandler> pointerDownHandler => (h, e) => h.OnPointerDown((PointerEventData)e);
        public static EventFunction<IPointerClickHandler> pointerClickHandler => (h, e) => h.OnPointerClick((PointerEventData)e);
        public static EventFunction<IPointerEnterHandler> pointerEnterHandler => (h, e) => h.OnPointerEnter((PointerEventData)e);
        public static EventFunction<IPointerExitHandler> pointerExitHandler => (h, e) => h.OnPointerExit((PointerEventData)e);

        // Calls the handler on each component of the target that implements it.
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            // Every component implementing T is called, whether or not it is active and enabled;
            // Unity skips handlers that are not active and enabled.
            T[] handlers = target.GetComponents<T>();
            foreach (T handler in handlers) functor(handler, eventData);
            return handlers.Length > 0;
        }
    }
}
