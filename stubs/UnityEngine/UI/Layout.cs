// Stand-in for the Unity engine's UnityEngine.UI ScrollRect and GridLayoutGroup. They hold their
// values; no layout is computed and nothing scrolls by itself.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        public RectTransform content { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public Vector2 velocity { get; set; }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set
            {
                horizontalNormalizedPosition = value.x;
                verticalNormalizedPosition = value.y;
            }
        }

        public float horizontalNormalizedPosition { get; set; }
        public float verticalNormalizedPosition { get; set; } = 1f;

        public void StopMovement()
        {
            velocity = Vector2.zero;
        }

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
        public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }

        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; }
        public Constraint constraint { get; set; } = Constraint.Flexible;
        public int constraintCount { get; set; } = 2;
    }
}
