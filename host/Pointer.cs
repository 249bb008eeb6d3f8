// The engine's UI raycast, as the start plays it: a touch finds the topmost UI object under it
// (UI objects sit at screen pixels), which then gets the pointer events its inspector wires.
// A full-screen panel drawn on top of everything (the expired screen) takes every touch and click.
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    // The pointer events an object's inspector wires to its handlers (press, release, enter, exit).
    public class PointerEvents : MonoBehaviour
    {
        public UnityEvent m_down = new UnityEvent();
        public UnityEvent m_up = new UnityEvent();
        public UnityEvent m_enter = new UnityEvent();
        public UnityEvent m_exit = new UnityEvent();
    }

    public static class Pointer
    {
        // The topmost active UI image under a screen point: highest canvas order, then the
        // deepest object (children are drawn over their parents); null over the world.
        public static GameObject Hit(Vector2 screen)
        {
            GameObject blocker = Blocker();
            return Object.FindObjectsOfType<Image>()
                .Where(i => i.isActiveAndEnabled && Contains(i.gameObject, screen))
                .Where(i => blocker == null || i.transform.IsChildOf(blocker.transform))
                .OrderByDescending(i => SortingOrder(i.gameObject))
                .ThenByDescending(i => Depth(i.transform))
                .Select(i => i.gameObject)
                .FirstOrDefault();
        }

        // The full-screen panel drawn on top of every other canvas, if one shows: a canvas with an
        // image over the whole screen.
        public static GameObject Blocker()
        {
            Canvas[] canvases = Object.FindObjectsOfType<Canvas>().Where(c => c.isActiveAndEnabled).ToArray();
            if (canvases.Length == 0)
            {
                return null;
            }
            int top = canvases.Max(c => c.sortingOrder);
            Canvas blocker = canvases.FirstOrDefault(c => c.sortingOrder == top && c.GetComponent<Image>() != null
                && Contains(c.gameObject, Vector2.zero) && Contains(c.gameObject, new Vector2(Screen.width - 1, Screen.height - 1)));
            return blocker == null ? null : blocker.gameObject;
        }

        public static bool Blocks(GameObject target)
        {
            GameObject blocker = Blocker();
            return blocker != null && !target.transform.IsChildOf(blocker.transform);
        }

        static int SortingOrder(GameObject go)
        {
            Canvas canvas = go.GetComponentInParent<Canvas>();
            return canvas == null ? 0 : canvas.sortingOrder;
        }

        static int Depth(Transform t)
        {
            int depth = 0;
            for (; t.parent != null; t = t.parent)
            {
                depth++;
            }
            return depth;
        }

        static bool Contains(GameObject go, Vector2 screen)
        {
            RectTransform rect = go.GetComponent<RectTransform>();
            if (rect == null)
            {
                return false;
            }
            var corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            return screen.x >= corners[0].x && screen.x <= corners[2].x && screen.y >= corners[0].y && screen.y <= corners[2].y;
        }

        static T Handler<T>(GameObject go) where T : class
        {
            return go == null ? null : go.GetComponentInParent<T>();
        }

        public static void Down(GameObject go)
        {
            Handler<PointerEvents>(go)?.m_down?.Invoke();
        }

        public static void Enter(GameObject go)
        {
            Handler<PointerEvents>(go)?.m_enter?.Invoke();
            var data = new PointerEventData(EventSystem.current) { pointerEnter = go, pointerCurrentRaycast = new RaycastResult { gameObject = go } };
            Handler<IPointerEnterHandler>(go)?.OnPointerEnter(data);
        }

        public static void Exit(GameObject go)
        {
            Handler<PointerEvents>(go)?.m_exit?.Invoke();
            var data = new PointerEventData(EventSystem.current) { pointerEnter = go };
            Handler<IPointerExitHandler>(go)?.OnPointerExit(data);
        }

        // A release: the press's object gets its release, and a click when the finger is still
        // over it.
        public static void Up(GameObject pressed, GameObject over)
        {
            Handler<PointerEvents>(pressed)?.m_up?.Invoke();
            Button button = Handler<Button>(pressed);
            if (button != null && over != null && over.transform.IsChildOf(button.transform) && button.isActiveAndEnabled && button.interactable)
            {
                button.OnPointerClick(new PointerEventData(EventSystem.current));
            }
        }
    }
}
