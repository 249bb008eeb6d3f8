// Stand-in for the Unity engine's UnityEngine.UI ScrollRect and GridLayoutGroup: no layout is
// computed and nothing scrolls.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        internal override void ResetEngineState(GameObject owner)
        {
            base.ResetEngineState(owner);
            Graphic.EnsureRectTransform(owner);
        }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        internal override void ResetEngineState(GameObject owner)
        {
            base.ResetEngineState(owner);
            Graphic.EnsureRectTransform(owner);
        }
    }

    public class GridLayoutGroup : LayoutGroup
    {
    }
}
