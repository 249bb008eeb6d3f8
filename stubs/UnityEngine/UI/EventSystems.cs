// Stand-in for the Unity engine's UnityEngine.EventSystems: EventSystem, the pointer event data
// and the pointer/drag/drop handler interfaces. Nothing raycasts: EventSystem.current always
// exists and IsPointerOverGameObject answers the stand-in-only flag StandInPointerOverUI that the
// host or a test sets; the handlers are called by the host or a test.
using UnityEngine;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    public class EventSystem : UIBehaviour
    {
        static EventSystem s_current;
        static EventSystem s_fallback;

        // Stand-in-only: whether the pointer is over the UI, as the host or a test decides.
        public static bool StandInPointerOverUI { get; set; }

        // Never null: the last enabled EventSystem placed in a scene, else a plain one.
        public static EventSystem current
        {
            get
            {
                if (s_current != null)
                {
                    return s_current;
                }
                if (ReferenceEquals(s_fallback, null))
                {
                    s_fallback = new EventSystem();
                }
                return s_fallback;
            }
            set
            {
                s_current = value;
            }
        }

        public bool IsPointerOverGameObject(int pointerId)
        {
            return StandInPointerOverUI;
        }

        void OnEnable()
        {
            s_current = this;
        }

        void OnDisable()
        {
            if (ReferenceEquals(s_current, this))
            {
                s_current = null;
            }
        }
    }

    public abstract class AbstractEventData
    {
    }

    public class BaseEventData : AbstractEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    // A pointer event with the left button (the only one the host or a test sends).
    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public GameObject pointerEnter { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
    }

    public interface IEventSystemHandler
    {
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

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public interface IDropHandler : IEventSystemHandler
    {
        void OnDrop(PointerEventData eventData);
    }
}
